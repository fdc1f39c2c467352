using System;
using System.Collections.Generic;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Configurations;

namespace RENLAVO.SysDev.Scope.ScopeInterface
{
    /// <summary> 
    /// Provide access to attributes of the Generic Interface
    /// </summary> 
    public class ScopeConfigAttributes : ScopeAttributes
    {
        #region Attributes

        private StringAttribute dtmIdAttr;
        /// <summary>
        /// Getter property on the Driver Type Master Id Attribute
        /// </summary>
        public StringAttribute DtmIdAttr
        {
            get
            {
                return dtmIdAttr;
            }
        }

        private StringAttribute usedDevicesAttr;
        /// <summary>
        /// Getter property on the Devices Used Dictionnary Attribute
        /// </summary>
        public StringAttribute UsedDevicesAttr
        {
            get
            {
                return usedDevicesAttr;
            }
        }

        private StringAttribute selectedScopeAttr;
        /// <summary>
        /// Getter property on the Selected Scope Attribute
        /// </summary>
        public StringAttribute SelectedScopeAttr
        {
            get
            {
                return selectedScopeAttr;
            }
        }

        private readonly Dictionary<string, ScopeSubConfigAttributes> scopeSubConfigDic = 
            new Dictionary<string, ScopeSubConfigAttributes>();
        /// <summary>
        /// Getter property on the Scope Sub Configurations Attributes
        /// </summary>
        public Dictionary<string, ScopeSubConfigAttributes> ScopeSubConfigDic
        {
            get
            {
                return scopeSubConfigDic;
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Constructor of link between Attributes' and IParametersManagerPort
        /// </summary>
        /// <param name="scopeIntPM">IParametersManagerPort to map with Generic ScopeAttributes </param>
        public ScopeConfigAttributes(IParametersManagerPort scopeIntPM)
            : base(scopeIntPM)
        {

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

            if (ScopeModel != null)
            {
                found = GetOwnAttributes();

                // Both sub-configurations are always built and stored, even when the own
                // attributes or the other sub-configuration fail.
                ScopeSubConfigAttributes slowScConfigAttr = 
                    new ScopeSubConfigAttributes(ScopeInterfacePM, "Slow");
                ScopeSubConfigAttributes fastScConfigAttr = 
                    new ScopeSubConfigAttributes(ScopeInterfacePM, "Fast");

                // "&=" on bool does not short-circuit, so the fast sub-configuration is read even
                // after the slow one fails.
                found &= slowScConfigAttr.GetAttributes();
                found &= fastScConfigAttr.GetAttributes();

                // ScopeInterfaceAttributes.SelectedSubConfig looks these keys up by the
                // SelectedScopeType value. Dictionary.Add throws on an existing key, so this
                // method can run only once per instance.
                scopeSubConfigDic.Add("SlowScope", slowScConfigAttr);
                scopeSubConfigDic.Add("FastScope", fastScConfigAttr);
            }

            return found;
        }

        #endregion

        #region private method

        /// <summary>
        /// Recuperation method concerning only Config 
        /// </summary>
        /// <returns> True if all is connected </returns>
        private bool GetOwnAttributes()
        {
            bool found = false;

            // The root configuration is fetched only when not already set, so one assigned earlier
            // is kept.
            if (RootConfig == null)
            {
                this.RootConfig =
                    ScopeModel.GetConfiguration("ScopeConfig");
            }

            if (RootConfig != null)
            {
                // Mandatory configurations are present
                this.dtmIdAttr =
                    this.RootConfig.GetAttribute("DtmId") as
                    StringAttribute;

                this.usedDevicesAttr =
                    this.RootConfig.GetAttribute("UsedDevices") as
                    StringAttribute;

                this.selectedScopeAttr =
                    this.RootConfig.GetAttribute("SelectedScopeType") as
                    StringAttribute;

                // True only when all three attributes are present.
                if ((dtmIdAttr != null) && (usedDevicesAttr != null) && (SelectedScopeAttr != null))
                {
                    found = true;
                }
            }

            return found;
        }

        #endregion

    }
}
