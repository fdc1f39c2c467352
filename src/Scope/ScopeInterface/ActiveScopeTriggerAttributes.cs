/*
 * Resolves, from the ScopeConfig configuration of the model held by the base class, the trigger
 * attributes of whichever scope type is currently selected, and keeps references to them for
 * callers. GetAttributes walks a chain of sub-configurations whose names are built from the values
 * of earlier attributes. The selected scope type picks a Slow or Fast branch, and the selected
 * display picks the trigger group. The start and stop trigger sub-configurations then supply a
 * delay, a filter and up to TRIGGER_CONDITION_NUMBER conditions each, with every condition copied
 * into a TriggerConditionAttributes holder in one of two arrays created in the constructor. The
 * boolean result reports whether the pieces checked along the way were found, and the properties
 * hold only what the last GetAttributes call stored.
 */
using System;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace RENLAVO.SysDev.Scope.ScopeInterface
{
    /// <summary>
    /// Class containing all SelectedIdem attributes and TriggerConditions attributes of the current scope
    /// </summary>
    public class ActiveScopeTriggerAttributes : ScopeAttributes
    {
        /// <summary>
        /// Read from ScopeConfig; its string value both names the scope sub-configuration and
        /// decides the Slow or Fast prefix used in every later lookup.
        /// </summary>
        private StringAttribute selectedScopeTypeAttr;
        /// <summary>
        /// Its string value is spliced into the names of the trigger group and of the start and
        /// stop trigger sub-configurations.
        /// </summary>
        private StringAttribute selectedDisplayModeAttr;
        /// <summary>
        /// Read from the display trigger group; its null state matters only through the check made
        /// when start Condition1 exists.
        /// </summary>
        private StringAttribute selectedModeAttr;
        /// <summary>
        /// Delay and filter of the start and stop triggers; each is replaced on every call that
        /// reaches its trigger sub-configuration, and an attribute stored with another type than
        /// DoubleAttribute ends up null because of the as cast.
        /// </summary>
        private DoubleAttribute startSelectedDelayAttr;
        private DoubleAttribute stopSelectedDelayAttr;
        private DoubleAttribute startSelectedFilterAttr;
        private DoubleAttribute stopSelectedFilterAttr;
        /// <summary>
        /// Fixed-length arrays with one slot per condition index; a slot stays null until its
        /// ConditionN parameter is found.
        /// </summary>
        private TriggerConditionAttributes[] startTriggerConditionsAttrs;
        private TriggerConditionAttributes[] stopTriggerConditionsAttrs;

        /// <summary>
        /// SelectedScopeType attribute of the current active configuration (Slow or Fast)
        /// </summary>
        public StringAttribute SelectedScopeTypeAttr
        {
            get { return selectedScopeTypeAttr; }
        }

        /// <summary>
        /// SelectedDisplayMode attribute of the selected scope
        /// </summary>
        public StringAttribute SelectedDisplayModeAttr
        {
            get { return selectedDisplayModeAttr; }
        }

        /// <summary>
        /// SelectedMode attribute of the selected scope
        /// </summary>
        public StringAttribute SelectedModeAttr
        {
            get { return selectedModeAttr; }
        }

        /// <summary>
        /// Selected Delay attribute of the start trigger of the selected scope
        /// </summary>
        public DoubleAttribute StartSelectedDelayAttr
        { 
            get { return startSelectedDelayAttr; }
        }

        /// <summary>
        /// Selected Delay attribute of the stop trigger of the selected scope
        /// </summary>
        public DoubleAttribute StopSelectedDelayAttr
        {
            get { return stopSelectedDelayAttr; }
        }

        /// <summary>
        /// Selected Filter attribute of the start trigger of the selected scope
        /// </summary>
        public DoubleAttribute StartSelectedFilterAttr
        {
            get { return startSelectedFilterAttr; }
        }

        /// <summary>
        /// Selected Filter attribute of the stop trigger of the selected scope
        /// </summary>
        public DoubleAttribute StopSelectedFilterAttr
        {
            get { return stopSelectedFilterAttr; }
        }

        /// <summary>
        /// TriggerConditions attributes of the stop trigger of the selected scope
        /// </summary>
        public TriggerConditionAttributes[] StopTriggerConditionsAttrs
        {
            // Returns the array itself, not a copy, so a caller holding it sees slots updated by
            // later GetAttributes calls.
            get { return stopTriggerConditionsAttrs; }
        }

        /// <summary>
        /// TriggerConditions attributes of the start trigger of the selected scope
        /// </summary>
        public TriggerConditionAttributes[] StartTriggerConditionsAttrs
        {
            get { return startTriggerConditionsAttrs; }
        }
        #region Constructor

        /// <summary>
        /// The base constructor fetches the model from the port; if the port is null, ScopeModel
        /// stays null and GetAttributes returns false without touching any field.
        /// </summary>
        public ActiveScopeTriggerAttributes(ParametersManager.Architecture.IParametersManagerPort scopeIntPM) : base(scopeIntPM) 
        {
            // The arrays are sized once here and never reallocated, so a later GetAttributes only
            // overwrites slots whose condition exists, and a slot whose condition is no longer
            // found keeps what an earlier call stored.
            this.startTriggerConditionsAttrs = new TriggerConditionAttributes[ScopeConstants.TRIGGER_CONDITION_NUMBER];
            this.stopTriggerConditionsAttrs = new TriggerConditionAttributes[ScopeConstants.TRIGGER_CONDITION_NUMBER];
        }

        #endregion

        /// <summary>
        /// Retrieves all the attributes from the model
        /// </summary>
        /// <returns>True if no attribute not found, false otherwise</returns>
        public override bool GetAttributes()
        {
            // Starts false and can only become true inside the start-trigger loop when Condition1
            // exists; every missing link in the chain above returns false, leaving the fields
            // assigned so far as they are.
            bool bRes = false;
            if (base.ScopeModel != null)
            {
                // Looks up through ScopeModel, not through the RootConfig that
                // GetAttributes(IConfiguration) stores.
                IConfiguration scopeConfig = base.ScopeModel.GetConfiguration("ScopeConfig");
                if (scopeConfig!=null)
                {
                    this.selectedScopeTypeAttr = scopeConfig.GetAttribute("SelectedScopeType") as StringAttribute;
                    if(this.selectedScopeTypeAttr != null)
                    {
                        // The selected type's string value is used directly as the
                        // sub-configuration name, so it must match a sub-configuration of
                        // ScopeConfig.
                        IConfiguration selectedScope = scopeConfig.GetSubConfiguration(this.selectedScopeTypeAttr.AsString());
                        if (selectedScope!=null)
                        {
                            string mode = null;
                            // Only the exact value "SlowScope" selects Slow; the comparison is
                            // ordinal, so any other value, including one differing only in case,
                            // selects Fast.
                            if (this.selectedScopeTypeAttr.AsString().Equals("SlowScope"))
                            {
                                mode = "Slow";
                            }
                            else
                            {
                                mode = "Fast";
                            }

                            // For a SelectedScopeType of "SlowScope" this looks for
                            // "SlowTriggers"; the same prefix is reused in the lookups below.
                            IConfiguration selectedTriggers = selectedScope.GetSubConfiguration(mode + "Triggers");
                            if (selectedTriggers!=null)
                            {
                                this.selectedDisplayModeAttr = selectedTriggers.GetAttribute("SelectedDisplay") as StringAttribute;
                                if (this.selectedDisplayModeAttr != null)
                                {
                                    // The group name is prefix, display value and "Triggers": a
                                    // display value X under Slow gives "SlowXTriggers".
                                    IConfiguration selectedDataDisplay = selectedTriggers.GetSubConfiguration(mode + this.selectedDisplayModeAttr.AsString() + "Triggers");
                                    if (selectedDataDisplay != null)
                                    {
                                        // Read without a null check here; a null mode lowers the
                                        // result only through the Condition1 test below.
                                        this.selectedModeAttr = selectedDataDisplay.GetAttribute("SelectedMode") as StringAttribute;
                                        // Start and stop trigger names differ only by the id
                                        // constant appended: with display X under Fast and an id
                                        // of 1, the name would be "FastXTrigger1".
                                        IConfiguration startTriggers = selectedDataDisplay.GetSubConfiguration(mode + this.selectedDisplayModeAttr.AsString() + "Trigger" + ScopeConstants.TRIGGER_START_ID.ToString());
                                        IConfiguration stopTriggers = selectedDataDisplay.GetSubConfiguration(mode + this.selectedDisplayModeAttr.AsString() + "Trigger" + ScopeConstants.TRIGGER_STOP_ID.ToString());
                                        // The start and stop blocks run independently; a missing
                                        // start trigger skips only this block, but bRes then stays
                                        // false, and the stop block can only lower it.
                                        if (startTriggers != null)
                                        {
                                            // Delay and filter are stored even if no condition
                                            // follows, but they count toward the result only when
                                            // Condition1 exists.
                                            this.startSelectedDelayAttr = startTriggers.GetAttribute("SelectedDelay") as DoubleAttribute;
                                            this.startSelectedFilterAttr = startTriggers.GetAttribute("SelectedFilter") as DoubleAttribute;
                                            // Conditions are looked up by one-based names mapped
                                            // onto zero-based slots: i = 0 reads "Condition1" into
                                            // slot 0.
                                            for (int i = 0; i < ScopeConstants.TRIGGER_CONDITION_NUMBER; i++)
                                            {
                                                IParameter condition = startTriggers.GetParameter("Condition" + (i + 1).ToString());
                                                if (condition != null)
                                                {
                                                    #region condition exists
                                                    // Condition1 is the only place bRes can turn true,
                                                    // and only if selected mode, start delay and start
                                                    // filter were all found; without Condition1 the
                                                    // method returns false however complete the rest is.
                                                    if (i == 0)
                                                    {
                                                        //saves the fact the start triggers have been found with the selected mode, delay and filter
                                                        bRes = this.selectedModeAttr != null && this.startSelectedDelayAttr != null && this.startSelectedFilterAttr != null;
                                                    }
                                                    // A new holder is created each time the condition is
                                                    // found, replacing the one from any earlier call.
                                                    this.startTriggerConditionsAttrs[i] = new TriggerConditionAttributes();
                                                    // Each attribute is cast with as, so one stored with
                                                    // the wrong attribute type is null just like a
                                                    // missing one.
                                                    this.startTriggerConditionsAttrs[i].ParameterDeviceName = condition.GetAttribute("ParameterDeviceName") as StringAttribute;
                                                    this.startTriggerConditionsAttrs[i].ParameterPath = condition.GetAttribute("ParameterPath") as StringAttribute;
                                                    this.startTriggerConditionsAttrs[i].SelectedAttr = condition.GetAttribute("Selected") as BooleanAttribute;
                                                    this.startTriggerConditionsAttrs[i].TypeAttr = condition.GetAttribute("Type") as StringAttribute;
                                                    this.startTriggerConditionsAttrs[i].LinkWithNextConditionAttr = condition.GetAttribute("LinkWithNextCondition") as StringAttribute;
                                                    this.startTriggerConditionsAttrs[i].Value1Attr = condition.GetAttribute("Value1") as StringAttribute;
                                                    this.startTriggerConditionsAttrs[i].Value2Attr = condition.GetAttribute("Value2") as StringAttribute;
                                                    this.startTriggerConditionsAttrs[i].Value3Attr = condition.GetAttribute("Value3") as StringAttribute;
                                                    this.startTriggerConditionsAttrs[i].Value4Attr = condition.GetAttribute("Value4") as StringAttribute;
                                                    this.startTriggerConditionsAttrs[i].Value5Attr = condition.GetAttribute("Value5") as StringAttribute;
                                                    this.startTriggerConditionsAttrs[i].TriggeredAttr = condition.GetAttribute("Triggered") as BooleanAttribute;
                                                    //checks all attr are valid
                                                    if (this.startTriggerConditionsAttrs[i].ParameterDeviceName != null &&
                                                        this.startTriggerConditionsAttrs[i].ParameterPath != null &&
                                                        this.startTriggerConditionsAttrs[i].SelectedAttr != null &&
                                                        this.startTriggerConditionsAttrs[i].TypeAttr != null &&
                                                        this.startTriggerConditionsAttrs[i].LinkWithNextConditionAttr != null &&
                                                        this.startTriggerConditionsAttrs[i].Value1Attr != null &&
                                                        this.startTriggerConditionsAttrs[i].Value2Attr != null &&
                                                        this.startTriggerConditionsAttrs[i].Value3Attr != null  &&
                                                        this.startTriggerConditionsAttrs[i].Value4Attr != null &&
                                                        this.startTriggerConditionsAttrs[i].Value5Attr != null &&
                                                        this.startTriggerConditionsAttrs[i].TriggeredAttr != null)
                                                    {
                                                        // A condition with all eleven attributes leaves bRes
                                                        // unchanged, so a true set at Condition1 survives
                                                        // only while every later condition that exists is
                                                        // complete.
                                                        bRes = bRes;
                                                    }
                                                    else
                                                    {
                                                        // One incomplete condition, start or stop, makes the
                                                        // final result false; later complete conditions
                                                        // never restore it.
                                                        bRes = false;                                                        
                                                    }
                                                    #endregion
                                                }
                                            }
                                        }
                                        // Stop conditions are copied whether or not the start
                                        // block succeeded, and a missing stop trigger
                                        // sub-configuration leaves bRes as the start block set it.
                                        if (stopTriggers != null)
                                        {
                                            this.stopSelectedDelayAttr = stopTriggers.GetAttribute("SelectedDelay") as DoubleAttribute;
                                            this.stopSelectedFilterAttr = stopTriggers.GetAttribute("SelectedFilter") as DoubleAttribute;
                                            // With bRes already false the &= keeps it false, so
                                            // the stop delay and filter can only lower the result.
                                            bRes &= this.stopSelectedDelayAttr != null && this.stopSelectedFilterAttr != null;
                                            for (int i = 0; i < ScopeConstants.TRIGGER_CONDITION_NUMBER; i++)
                                            {
                                                // Uses the same one-based naming as the start loop;
                                                // no stop condition is required, so a stop trigger
                                                // with no conditions leaves bRes unchanged.
                                                IParameter condition = stopTriggers.GetParameter("Condition" + (i + 1).ToString());
                                                if (condition != null)
                                                {
                                                    #region
                                                    // Filled field by field exactly like the start
                                                    // holders, with the same completeness check.
                                                    this.stopTriggerConditionsAttrs[i] = new TriggerConditionAttributes();
                                                    this.stopTriggerConditionsAttrs[i].ParameterDeviceName = condition.GetAttribute("ParameterDeviceName") as StringAttribute;
                                                    this.stopTriggerConditionsAttrs[i].ParameterPath = condition.GetAttribute("ParameterPath") as StringAttribute;
                                                    this.stopTriggerConditionsAttrs[i].SelectedAttr = condition.GetAttribute("Selected") as BooleanAttribute;
                                                    this.stopTriggerConditionsAttrs[i].TypeAttr = condition.GetAttribute("Type") as StringAttribute;
                                                    this.stopTriggerConditionsAttrs[i].LinkWithNextConditionAttr = condition.GetAttribute("LinkWithNextCondition") as StringAttribute;
                                                    this.stopTriggerConditionsAttrs[i].Value1Attr = condition.GetAttribute("Value1") as StringAttribute;
                                                    this.stopTriggerConditionsAttrs[i].Value2Attr = condition.GetAttribute("Value2") as StringAttribute;
                                                    this.stopTriggerConditionsAttrs[i].Value3Attr = condition.GetAttribute("Value3") as StringAttribute;
                                                    this.stopTriggerConditionsAttrs[i].Value4Attr = condition.GetAttribute("Value4") as StringAttribute;
                                                    this.stopTriggerConditionsAttrs[i].Value5Attr = condition.GetAttribute("Value5") as StringAttribute;
                                                    this.stopTriggerConditionsAttrs[i].TriggeredAttr = condition.GetAttribute("Triggered") as BooleanAttribute;
                                                    //checks all attr are valid
                                                    if (this.stopTriggerConditionsAttrs[i].ParameterDeviceName != null &&
                                                        this.stopTriggerConditionsAttrs[i].ParameterPath != null &&
                                                        this.stopTriggerConditionsAttrs[i].SelectedAttr != null &&
                                                        this.stopTriggerConditionsAttrs[i].TypeAttr != null &&
                                                        this.stopTriggerConditionsAttrs[i].LinkWithNextConditionAttr != null &&
                                                        this.stopTriggerConditionsAttrs[i].Value1Attr != null &&
                                                        this.stopTriggerConditionsAttrs[i].Value2Attr != null &&
                                                        this.stopTriggerConditionsAttrs[i].Value3Attr != null &&
                                                        this.stopTriggerConditionsAttrs[i].Value4Attr != null &&
                                                        this.stopTriggerConditionsAttrs[i].Value5Attr != null &&
                                                        this.stopTriggerConditionsAttrs[i].TriggeredAttr != null)
                                                    {
                                                        bRes = bRes;
                                                    }
                                                    else
                                                    {
                                                        bRes = false;
                                                    }
                                                    #endregion
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // True requires the whole path to resolve, start Condition1 to exist with mode, start
            // delay and filter found, an existing stop trigger to have its delay and filter, and
            // every condition found to be complete.
            return bRes;
        }
    }
}
