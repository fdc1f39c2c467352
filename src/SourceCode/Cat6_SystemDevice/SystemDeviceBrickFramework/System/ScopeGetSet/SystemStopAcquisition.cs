using System;
using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Scope.ScopeInterface;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// System service that stops the scope acquisition: runs DeviceStopAcquisition on each device of the topology,
    /// then ends the acquisition in the scope model (Run = false, state STOPPED) even when a device failed,
    /// the failure being reported (LastErrorService / LastErrorMessage and the answer).
    /// </summary>
    [DefaultServiceAttribute(true)]
    public class SystemStopAcquisition : SystemScopeService
    {
        #region Attributes

        protected const string SERVICE_ID = ScopeConstants.SERVICE_ID_SYSTEM_STOP_ACQUISITION;

        private const string STATUS_STOPPED = "Stopped";

        #endregion

        #region constructor

        public SystemStopAcquisition(SystemDeviceBrick serviceOwner)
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

                object[] retour = ExecuteOnDevices(ScopeConstants.SERVICE_ID_DEVICE_STOP_ACQUISITION, scopeInterfaceAttrs);

                SystemScopeTools.SetBoolean(this, acquisition.RunAttr, false);
                SystemScopeTools.SetString(this, acquisition.StatusAttr, STATUS_STOPPED);
                if (SystemScopeTools.GetCurrentState(scopeInterfaceAttrs) != ScopeConstants.STATE_NONE)
                {
                    SystemScopeTools.SetString(this, acquisition.ScopeStateNewAttr, ScopeConstants.STATE_STOPPED);
                }

                if (!Succeeded(retour))
                {
                    retour = Failure(scopeInterfaceAttrs, MessageOf(retour));
                }
                return retour;
            }
        }

        #endregion
    }
}
