using ParametersManager.Architecture;

namespace RENLAVO.SysDev.Scope.ScopeInterface
{
    /// <summary>
    /// Root of the scope interface: gives access to the attributes of every top-level configuration
    /// of the scope model (ScopeConfig, ScopeAcquisition, ScopeServices, ScopeTraces, ScopeTraceChannelLinks).
    /// Built once on the system device's extra-data parameters manager and handed to the device scope services.
    /// </summary>
    public class ScopeInterfaceAttributes : ScopeAttributes
    {
        #region Attributes

        private readonly ScopeConfigAttributes scopeConfig;
        /// <summary>
        /// Getter property on the ScopeConfig attributes (top attributes and Slow/Fast sub-configurations)
        /// </summary>
        public ScopeConfigAttributes ScopeConfig
        {
            get
            {
                return scopeConfig;
            }
        }

        private readonly ScopeAcquisitionAttributes scopeAcquisition;
        /// <summary>
        /// Getter property on the ScopeAcquisition attributes (run, states, errors)
        /// </summary>
        public ScopeAcquisitionAttributes ScopeAcquisition
        {
            get
            {
                return scopeAcquisition;
            }
        }

        private readonly ScopeServicesAttributes scopeServices;
        /// <summary>
        /// Getter property on the ScopeServices attributes (requests of the scope GUI)
        /// </summary>
        public ScopeServicesAttributes ScopeServices
        {
            get
            {
                return scopeServices;
            }
        }

        private readonly ScopeTracesAttributes scopeTraces;
        /// <summary>
        /// Getter property on the ScopeTraces attributes (TraceDatas1..TraceDatas40)
        /// </summary>
        public ScopeTracesAttributes ScopeTraces
        {
            get
            {
                return scopeTraces;
            }
        }

        private readonly ScopeTraceChannelLinksAttributes scopeTraceChannelLinks;
        /// <summary>
        /// Getter property on the ScopeTraceChannelLinks attributes (ChannelLink1..ChannelLink10)
        /// </summary>
        public ScopeTraceChannelLinksAttributes ScopeTraceChannelLinks
        {
            get
            {
                return scopeTraceChannelLinks;
            }
        }

        /// <summary>
        /// Getter property on the sub-configuration of the selected scope type (SlowScope / FastScope), null if unknown
        /// </summary>
        public ScopeSubConfigAttributes SelectedSubConfig
        {
            get
            {
                ScopeSubConfigAttributes subConfig = null;
                // Evaluated on every get, so it follows the current SelectedScopeType value. A
                // value other than "SlowScope" or "FastScope" gives null, because TryGetValue
                // leaves the out value at null.
                if (scopeConfig.SelectedScopeAttr != null)
                {
                    scopeConfig.ScopeSubConfigDic.TryGetValue(scopeConfig.SelectedScopeAttr.AsString(), out subConfig);
                }
                return subConfig;
            }
        }

        /// <summary>
        /// Getter property on the triggers sub-configuration (Expert / Standard) selected for the selected scope type, null if unknown
        /// </summary>
        public ScopeTriggersSubConfigAttributes SelectedTriggersSubConfig
        {
            get
            {
                ScopeTriggersSubConfigAttributes triggersSubConfig = null;
                ScopeSubConfigAttributes subConfig = SelectedSubConfig;
                // Null when no known scope type is selected or no display is selected. An unknown
                // display name also gives null.
                if (subConfig != null && subConfig.TriggersConfig.SelectedDisplayAttr != null)
                {
                    subConfig.TriggersConfig.TriggersSubConfigDic.TryGetValue(
                        subConfig.TriggersConfig.SelectedDisplayAttr.AsString(), out triggersSubConfig);
                }
                return triggersSubConfig;
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Constructor of link between Attributes' and IParametersManagerPort
        /// </summary>
        /// <param name="scopeIntPM">IParametersManagerPort holding the scope model (the system device's extra-data PM)</param>
        public ScopeInterfaceAttributes(IParametersManagerPort scopeIntPM)
            : base(scopeIntPM)
        {
            // All children share the same port, so they read the same scope model.
            this.scopeConfig = new ScopeConfigAttributes(scopeIntPM);
            this.scopeAcquisition = new ScopeAcquisitionAttributes(scopeIntPM);
            this.scopeServices = new ScopeServicesAttributes(scopeIntPM);
            this.scopeTraces = new ScopeTracesAttributes(scopeIntPM);
            this.scopeTraceChannelLinks = new ScopeTraceChannelLinksAttributes(scopeIntPM);
        }

        #endregion

        #region public method

        /// <summary>
        /// Recuperation method to link Generic Attributes and IParametersManagerPort (to be called once: the children can not be filled twice)
        /// </summary>
        /// <returns> True if all is connected </returns>
        public override bool GetAttributes()
        {
            // The non-short-circuit "&=" makes every child run its lookup even after an earlier
            // failure, so partial results stay available. A second call makes the config child add
            // its dictionary keys again, which throws.
            bool found = scopeConfig.GetAttributes(ScopeModel.GetConfiguration(ScopeConstants.CONFIG_NAME_CONFIGURATION));
            found &= scopeAcquisition.GetAttributes();
            found &= scopeServices.GetAttributes();
            found &= scopeTraces.GetAttributes();
            found &= scopeTraceChannelLinks.GetAttributes();
            return found;
        }

        #endregion
    }
}
