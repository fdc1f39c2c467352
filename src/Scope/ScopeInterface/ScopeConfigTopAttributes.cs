using ParametersManager.Valorizations;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Globals;

namespace RENLAVO.SysDev.Scope.ScopeInterface
{
    /// <summary>
    /// Class containing all attributes of the ScopeConfig (top configuration)
    /// </summary>
    public class ScopeConfigTopAttributes: ScopeAttributes
    {
        private StringAttribute dtmIdAttr;
        private StringAttribute usedDevicesAttr;
        private StringAttribute selectedScopeAttr;

        /// <summary>
        /// Gets the DtmIdAttr
        /// </summary>
        public StringAttribute DtmIdAttr
        {
            get { return dtmIdAttr; }
        }

        /// <summary>
        /// Gets the UsedDevices attribute
        /// </summary>
        public StringAttribute UsedDevicesAttr
        {
            get { return usedDevicesAttr; }
        }

        /// <summary>
        /// Gets the SelectedScopeType attribute
        /// </summary>
        public StringAttribute SelectedScopeAttr
        {
            get { return selectedScopeAttr; }
        }
        public ScopeConfigTopAttributes(ParametersManager.Architecture.IParametersManagerPort scopeIntPM) : base(scopeIntPM) { }

        /// <summary>
        /// Overriden from base class
        /// </summary>
        /// <returns>True if all attributes were found, false if not nor model is null</returns>
        public override bool GetAttributes()
        {
            // Starts false so that every early exit reports failure.
            bool result = false;
            if (base.ScopeModel != null)
            {
                // If the model or "ScopeConfig" is missing, the three fields keep whatever an
                // earlier call stored.
                IConfiguration scopeConfig = base.ScopeModel.GetConfiguration("ScopeConfig");
                if (scopeConfig != null)
                {
                    // 'as' gives null both when an attribute is absent and when it has another
                    // type, so either case makes the call return false.
                    this.dtmIdAttr = scopeConfig.GetAttribute("DtmId") as StringAttribute;
                    this.usedDevicesAttr = scopeConfig.GetAttribute("UsedDevices") as StringAttribute;
                    this.selectedScopeAttr = scopeConfig.GetAttribute("SelectedScopeType") as StringAttribute;

                    // All three must resolve, but a partial lookup still stores the attributes it
                    // did find.
                    if (this.dtmIdAttr != null && this.usedDevicesAttr != null && this.selectedScopeAttr != null)
                    {
                        result = true;
                    }
                }
            }
            return result;
        }        
    }
}
