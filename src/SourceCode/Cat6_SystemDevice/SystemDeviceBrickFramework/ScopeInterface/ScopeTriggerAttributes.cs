using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;

namespace RENLAVO.SysDev.Scope.ScopeInterface
{
    /// <summary>
    /// Provide access to the attributes of one scope trigger:
    /// ScopeConfig / {T}Scope / {T}Triggers / {T}{D}Triggers / {T}{D}Trigger{n}
    /// ({T} = Slow | Fast, {D} = Expert | Standard, n = 1 for the start trigger, 2 for the stop trigger).
    /// </summary>
    public class ScopeTriggerAttributes : ScopeAttributes
    {
        #region Attributes

        private readonly string scopeTypeName;

        private readonly string scopeDisplayName;

        private readonly int triggerNumber;

        /// <summary>
        /// Number of the trigger (ScopeConstants.TRIGGER_START_ID or ScopeConstants.TRIGGER_STOP_ID)
        /// </summary>
        public int TriggerNumber
        {
            get
            {
                return triggerNumber;
            }
        }

        private DoubleAttribute selectedDelayAttr;
        /// <summary>
        /// Getter property on the Selected Delay Attribute of the trigger
        /// </summary>
        public DoubleAttribute SelectedDelayAttr
        {
            get
            {
                return selectedDelayAttr;
            }
        }

        private DoubleAttribute selectedFilterAttr;
        /// <summary>
        /// Getter property on the Selected Filter Attribute of the trigger (global to all its conditions)
        /// </summary>
        public DoubleAttribute SelectedFilterAttr
        {
            get
            {
                return selectedFilterAttr;
            }
        }

        private readonly TriggerConditionAttributes[] triggerConditionsAttrs =
            new TriggerConditionAttributes[ScopeConstants.TRIGGER_CONDITION_NUMBER];
        /// <summary>
        /// Getter property on the attributes of the conditions Condition1..Condition10 of the trigger
        /// (an entry stays null when its condition is not in the model)
        /// </summary>
        public TriggerConditionAttributes[] TriggerConditionsAttrs
        {
            get
            {
                return triggerConditionsAttrs;
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Constructor of link between Attributes' and IParametersManagerPort
        /// </summary>
        /// <param name="scopeIntPM">IParametersManagerPort to map with Generic ScopeAttributes </param>
        /// <param name="scTypeName">the scope type name (Slow or Fast)</param>
        /// <param name="scDisplayName">the display name (Expert or Standard)</param>
        /// <param name="trgNumber">the trigger number (1 = start, 2 = stop)</param>
        public ScopeTriggerAttributes(IParametersManagerPort scopeIntPM, string scTypeName,
                                      string scDisplayName, int trgNumber)
            : base(scopeIntPM)
        {
            this.scopeTypeName = scTypeName;
            this.scopeDisplayName = scDisplayName;
            this.triggerNumber = trgNumber;
        }

        #endregion

        #region public method

        /// <summary>
        /// Recuperation method to link Generic Attributes and IParametersManagerPort
        /// </summary>
        /// <returns> True if the trigger configuration, its attributes and all its conditions' attributes were found </returns>
        public override bool GetAttributes()
        {
            bool found = false;

            IConfiguration triggerConfig = GetTriggerConfiguration();
            if (triggerConfig != null)
            {
                this.selectedDelayAttr =
                    triggerConfig.GetAttribute(ScopeConstants.ATTR_NAME_TRIGGERS_SELECTED_DELAY) as DoubleAttribute;
                this.selectedFilterAttr =
                    triggerConfig.GetAttribute(ScopeConstants.ATTR_NAME_TRIGGERS_SELECTED_FILTER) as DoubleAttribute;

                found = (selectedDelayAttr != null) && (selectedFilterAttr != null);

                for (int i = 0; i < ScopeConstants.TRIGGER_CONDITION_NUMBER; i++)
                {
                    IParameter condition =
                        triggerConfig.GetParameter(ScopeConstants.PRM_NAME_TRIGGERS_CONDITION + (i + 1).ToString());
                    if (condition != null)
                    {
                        this.triggerConditionsAttrs[i] = GetConditionAttributes(condition);
                        found &= IsComplete(this.triggerConditionsAttrs[i]);
                    }
                    else
                    {
                        this.triggerConditionsAttrs[i] = null;
                        found = false;
                    }
                }
            }

            return found;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Gets the configuration {T}{D}Trigger{n} in the model
        /// </summary>
        /// <returns>The configuration, null if not found</returns>
        private IConfiguration GetTriggerConfiguration()
        {
            IConfiguration config = null;

            if (ScopeModel != null && scopeTypeName != null && scopeDisplayName != null)
            {
                config = ScopeModel.GetConfiguration(ScopeConstants.CONFIG_NAME_CONFIGURATION);
                string[] path = new string[]
                {
                    scopeTypeName + ScopeConstants.SCOPE_NAME,
                    scopeTypeName + ScopeConstants.TRIGGERS_NAME,
                    scopeTypeName + scopeDisplayName + ScopeConstants.TRIGGERS_NAME,
                    scopeTypeName + scopeDisplayName + ScopeConstants.TRIGGER_NAME + triggerNumber.ToString()
                };

                for (int i = 0; i < path.Length && config != null; i++)
                {
                    config = config.GetSubConfiguration(path[i]);
                }
            }

            return config;
        }

        /// <summary>
        /// Reads the attributes of one condition parameter
        /// </summary>
        private static TriggerConditionAttributes GetConditionAttributes(IParameter condition)
        {
            TriggerConditionAttributes attrs = new TriggerConditionAttributes();
            attrs.ParameterDeviceName =
                condition.GetAttribute(ScopeConstants.ATTR_NAME_TRIGGERS_CONDITION_PARAMETER_DEVICE_NAME) as StringAttribute;
            attrs.ParameterPath =
                condition.GetAttribute(ScopeConstants.ATTR_NAME_TRIGGERS_CONDITION_PARAMETER_PATH) as StringAttribute;
            attrs.SelectedAttr =
                condition.GetAttribute(ScopeConstants.ATTR_NAME_TRIGGERS_CONDITION_SELECTED) as BooleanAttribute;
            attrs.TypeAttr =
                condition.GetAttribute(ScopeConstants.ATTR_NAME_TRIGGERS_CONDITION_TYPE) as StringAttribute;
            attrs.LinkWithNextConditionAttr =
                condition.GetAttribute(ScopeConstants.ATTR_NAME_TRIGGERS_CONDITION_LINK_WITH_NEXT_COND) as StringAttribute;
            attrs.Value1Attr = condition.GetAttribute(ScopeConstants.ATTR_NAME_TRIGGERS_CONDITION_VALUE1) as StringAttribute;
            attrs.Value2Attr = condition.GetAttribute(ScopeConstants.ATTR_NAME_TRIGGERS_CONDITION_VALUE2) as StringAttribute;
            attrs.Value3Attr = condition.GetAttribute(ScopeConstants.ATTR_NAME_TRIGGERS_CONDITION_VALUE3) as StringAttribute;
            attrs.Value4Attr = condition.GetAttribute(ScopeConstants.ATTR_NAME_TRIGGERS_CONDITION_VALUE4) as StringAttribute;
            attrs.Value5Attr = condition.GetAttribute(ScopeConstants.ATTR_NAME_TRIGGERS_CONDITION_VALUE5) as StringAttribute;
            attrs.TriggeredAttr =
                condition.GetAttribute(ScopeConstants.ATTR_NAME_TRIGGERS_CONDITION_TRIGGERED) as BooleanAttribute;
            return attrs;
        }

        /// <summary>
        /// Checks that every attribute of a condition was found
        /// </summary>
        private static bool IsComplete(TriggerConditionAttributes attrs)
        {
            return attrs.ParameterDeviceName != null &&
                   attrs.ParameterPath != null &&
                   attrs.SelectedAttr != null &&
                   attrs.TypeAttr != null &&
                   attrs.LinkWithNextConditionAttr != null &&
                   attrs.Value1Attr != null &&
                   attrs.Value2Attr != null &&
                   attrs.Value3Attr != null &&
                   attrs.Value4Attr != null &&
                   attrs.Value5Attr != null &&
                   attrs.TriggeredAttr != null;
        }

        #endregion
    }
}
