using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// System service that stops the scope acquisition: runs DeviceStopAcquisition on each device of the topology,
    /// then ends the acquisition (Run = false, state STOPPED) even when a device failed.
    /// </summary>
    [DefaultServiceAttribute(true)]
    public class SystemStopAcquisition : SystemScopeService
    {
        #region Attributes

        protected const string SERVICE_ID = ScopeConstants.SERVICE_ID_SYSTEM_STOP_ACQUISITION;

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
            object[] retour = ExecuteOnDevices(ScopeConstants.SERVICE_ID_DEVICE_STOP_ACQUISITION);
            // Run is lowered and STOPPED is asked whatever the devices answered, so the scope
            // interface ends stopped even when a device failed. The device results are still
            // returned unchanged.
            GetScopeInterface().ScopeAcquisition.RunAttr.ChangeFrom(this, false);
            SystemScopeTools.AskState(this, GetScopeInterface(), ScopeConstants.STATE_STOPPED);
            return retour;
        }

        #endregion
    }
}
