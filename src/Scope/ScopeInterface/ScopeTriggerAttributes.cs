using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;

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
        /// Null until GetAttributes finds the trigger configuration, and null after it if the
        /// attribute is missing or is not a DoubleAttribute.
        /// </summary>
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
            // Names are not checked here; a null name makes GetTriggerConfiguration return null,
            // so GetAttributes returns false.
            this.scopeTypeName = scTypeName;
            this.scopeDisplayName = scDisplayName;
            this.triggerNumber = trgNumber;
        }

        #endregion

        #region public method

        /// <summary>
        /// Recuperation method to link Generic Attributes and IParametersManagerPort
        /// </summary>
        /// <returns> True if the trigger configuration and its attributes were found </returns>
        public override bool GetAttributes()
        {
            bool found = false;

            // Null when the model, a name or any level of the path is missing.
            IConfiguration triggerConfig = GetTriggerConfiguration();
            if (triggerConfig != null)
            {
                // The 'as' cast gives null for a missing attribute and for one of another type
                // alike.
                this.selectedDelayAttr =
                    triggerConfig.GetAttribute(ScopeConstants.ATTR_NAME_TRIGGERS_SELECTED_DELAY) as DoubleAttribute;
                this.selectedFilterAttr =
                    triggerConfig.GetAttribute(ScopeConstants.ATTR_NAME_TRIGGERS_SELECTED_FILTER) as DoubleAttribute;

                // Both attributes must be present; one alone still reports failure, although it
                // stays stored.
                found = (selectedDelayAttr != null) && (selectedFilterAttr != null);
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
                // Root of the walk; every element of path below is looked up in the configuration
                // found by the previous one.
                config = ScopeModel.GetConfiguration(ScopeConstants.CONFIG_NAME_CONFIGURATION);
                // Order follows the nesting and must not change. The last level appends the
                // trigger number, for example ...Trigger2 for the stop trigger.
                string[] path = new string[]
                {
                    scopeTypeName + ScopeConstants.SCOPE_NAME,
                    scopeTypeName + ScopeConstants.TRIGGERS_NAME,
                    scopeTypeName + scopeDisplayName + ScopeConstants.TRIGGERS_NAME,
                    scopeTypeName + scopeDisplayName + ScopeConstants.TRIGGER_NAME + triggerNumber.ToString()
                };

                // Stops at the first missing level and leaves config null, so a partial path never
                // returns an inner configuration.
                for (int i = 0; i < path.Length && config != null; i++)
                {
                    config = config.GetSubConfiguration(path[i]);
                }
            }

            return config;
        }

        #endregion
    }
}
