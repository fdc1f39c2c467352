using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// System service that forces the start trigger: runs DeviceForceTriggerStart on each device of the topology,
    /// then asks the READY state (the recording starts at once).
    /// </summary>
    [DefaultServiceAttribute(true)]
    public class SystemForceTriggerStart : SystemScopeService
    {
        #region Attributes

        protected const string SERVICE_ID = ScopeConstants.SERVICE_ID_SYSTEM_FORCE_TRIGGER_START;

        #endregion

        #region constructor

        public SystemForceTriggerStart(SystemDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
        }

        #endregion

        #region service execution method

        protected override object[] DoExecute(params object[] arguments)
        {
            object[] retour = ExecuteOnDevices(ScopeConstants.SERVICE_ID_DEVICE_FORCE_TRIGGER_START);
            if ((bool)retour[0])
            {
                // READY is asked even when the scope is not in TRIGGERING. The synchro service
                // restarts the recording clock when it applies a state that differs from the
                // current one.
                SystemScopeTools.AskState(this, GetScopeInterface(), ScopeConstants.STATE_READY);
            }
            return retour;
        }

        #endregion
    }
}
