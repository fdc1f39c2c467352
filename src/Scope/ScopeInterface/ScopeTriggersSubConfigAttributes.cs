/*
 * Binds one display's trigger settings for one scope type. The walk goes through ScopeConfig, the
 * type's scope sub-configuration and its triggers sub-configuration, then a sub-configuration
 * named from type plus display. There it reads SelectedMode and creates the start and stop trigger
 * attributes. ScopeTriggersConfigAttributes creates one instance per display name, passing
 * "Expert" or "Standard". The result is true only if SelectedMode and both triggers are bound.
 */
using System;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Configurations;

namespace RENLAVO.SysDev.Scope.ScopeInterface
{
    /// <summary> 
    /// Provide access to attributes of the Generic Interface
    /// </summary> 
    public class ScopeTriggersSubConfigAttributes : ScopeAttributes
    {
        #region Attributes

        /// <summary>
        /// Prefixes every sub-configuration name on the path, as in "SlowScope" and "SlowTriggers".
        /// </summary>
        private readonly string scopeTypeName;

        /// <summary>
        /// Inserted between type and "Triggers" for the last lookup; type "Slow" with display
        /// "Expert" looks up "SlowExpertTriggers".
        /// </summary>
        private readonly string scopeDisplayName;

        private StringAttribute selectedModeAttr;
        /// <summary>
        /// Getter property on the Selected Mode Attribute
        /// </summary>
        public StringAttribute SelectedModeAttr
        {
            get
            {
                return selectedModeAttr;
            }
        }

        /// <summary>
        /// Slot 0 holds the start trigger and slot 1 the stop trigger, so TRIGGER_NUMBER must be at
        /// least 2; any further slots stay null.
        /// </summary>
        private readonly ScopeTriggerAttributes[] scopeTriggersArray = new ScopeTriggerAttributes[ScopeConstants.TRIGGER_NUMBER];
        /// <summary>
        /// Getter property on the ScopeTriggers Attribute
        /// </summary>
        public ScopeTriggerAttributes[] ScopeTriggersArray
        {
            get
            {
                return scopeTriggersArray;
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Constructor of link between Attributes' and IParametersManagerPort
        /// </summary>
        /// <param name="scopeIntPM">IParametersManagerPort to map with Generic ScopeAttributes </param>
        public ScopeTriggersSubConfigAttributes(IParametersManagerPort scopeIntPM, string scTypeName, 
                                                string scDisplayName)
            : base(scopeIntPM)
        {
            this.scopeTypeName = scTypeName;
            this.scopeDisplayName = scDisplayName;
        }

        #endregion

        #region public method

        /// <summary>
        /// Recuperation method to link Generic Attributes and IParametersManagerPort
        /// </summary>
        /// <returns> True if all is connected </returns>
        public override bool GetAttributes()
        {
            bool found = false;

            // This is the same walk the parent performs. A missing level returns false and leaves
            // every field as it was.
            if (ScopeModel != null)
            {
                IConfiguration ScopeConfig =
                    ScopeModel.GetConfiguration("ScopeConfig");

                if (ScopeConfig != null)
                {
                    IConfiguration ScopeTypeConfig =
                    ScopeConfig.GetSubConfiguration(scopeTypeName + "Scope");

                    if (ScopeTypeConfig != null)
                    {
                        IConfiguration ScopeTriggersConfig =
                            ScopeTypeConfig.GetSubConfiguration(scopeTypeName + "Triggers");

                        if (ScopeTriggersConfig != null)
                        {
                            IConfiguration ScopeTriggerSubConfig =
                                ScopeTriggersConfig.GetSubConfiguration(scopeTypeName + 
                                                                        scopeDisplayName + "Triggers");

                            if (ScopeTriggerSubConfig != null)
                            {
                                this.selectedModeAttr =
                                    ScopeTriggerSubConfig.GetAttribute("SelectedMode") as
                                    StringAttribute;

                                // A missing SelectedMode leaves found false, yet both triggers are
                                // still created, bound and stored.
                                if (selectedModeAttr != null)
                                {
                                    found = true;
                                }

                                ScopeTriggerAttributes scTrigger1 = 
                                    new ScopeTriggerAttributes(ScopeInterfacePM, scopeTypeName, 
                                                               scopeDisplayName, ScopeConstants.TRIGGER_START_ID);

                                ScopeTriggerAttributes scTrigger2 =
                                    new ScopeTriggerAttributes(ScopeInterfacePM, scopeTypeName,
                                                               scopeDisplayName, ScopeConstants.TRIGGER_STOP_ID);

                                // &= does not short-circuit, so the stop trigger is bound even
                                // when the start trigger fails.
                                found &= scTrigger1.GetAttributes();
                                found &= scTrigger2.GetAttributes();

                                // Array slots are overwritten, so repeating GetAttributes replaces
                                // the triggers instead of throwing, unlike the parent's
                                // dictionary.
                                this.scopeTriggersArray[0] = scTrigger1;
                                this.scopeTriggersArray[1] = scTrigger2;
                            }
                        }
                    }
                }
            }

            return found;
        }

        #endregion

    }
}
