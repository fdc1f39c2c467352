using System;
using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Scope.ScopeInterface;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// System service that configures the scope: runs DeviceConfigureScope on each device of the topology with the
    /// scope interface attributes, then marks the scope configured (ScopeConfigChanged = false, state STOPPED).
    /// Refused during an acquisition.
    /// </summary>
    [DefaultServiceAttribute(true)]
    public class SystemConfigureScope : SystemScopeService
    {
        #region Attributes

        protected const string SERVICE_ID = ScopeConstants.SERVICE_ID_SYSTEM_CONFIGURE;

        private const string STATUS_CONFIGURED = "Configured";

        #endregion

        #region constructor

        public SystemConfigureScope(SystemDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
        }

        #endregion

        #region service execution method

        protected override object[] DoExecute(params object[] arguments)
        {
            ScopeInterfaceAttributes scopeInterfaceAttrs = GetScopeInterface();
            if (scopeInterfaceAttrs == null)
            {
                return ScopeNotAvailable();
            }

            lock (scopeInterfaceAttrs)
            {
                ScopeAcquisitionAttributes acquisition = scopeInterfaceAttrs.ScopeAcquisition;

                if (SystemScopeTools.IsTrue(acquisition.RunAttr))
                {
                    return Failure(scopeInterfaceAttrs, SERVICE_ID + ": not allowed during an acquisition");
                }
                if (scopeInterfaceAttrs.SelectedSubConfig == null)
                {
                    return Failure(scopeInterfaceAttrs, SERVICE_ID + ": Unknown Scope Type '" +
                                   SystemScopeTools.GetString(scopeInterfaceAttrs.ScopeConfig.SelectedScopeAttr) + "'");
                }

                object[] retour = ExecuteOnDevices(ScopeConstants.SERVICE_ID_DEVICE_CONFIGURE, scopeInterfaceAttrs);
                if (!Succeeded(retour))
                {
                    return Failure(scopeInterfaceAttrs, MessageOf(retour));
                }

                SystemScopeTools.SetBoolean(this, acquisition.ScopeConfigChangedAttr, false);
                SystemScopeTools.SetString(this, acquisition.StatusAttr, STATUS_CONFIGURED);
                SystemScopeTools.SetString(this, acquisition.ScopeStateNewAttr, ScopeConstants.STATE_STOPPED);
                return retour;
            }
        }

        #endregion
    }
}
