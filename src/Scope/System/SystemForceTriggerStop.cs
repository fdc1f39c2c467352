using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// System service that forces the stop trigger: runs DeviceForceTriggerStop on each device of the topology,
    /// then ends the acquisition (Run = false, state STOPPED).
    /// </summary>
    [DefaultServiceAttribute(true)]
    public class SystemForceTriggerStop : SystemScopeService
    {
        #region Attributes

        protected const string SERVICE_ID = ScopeConstants.SERVICE_ID_SYSTEM_FORCE_TRIGGER_STOP;

        #endregion

        #region constructor

        public SystemForceTriggerStop(SystemDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
        }

        #endregion

        #region service execution method

        protected override object[] DoExecute(params object[] arguments)
        {
            object[] retour = ExecuteOnDevices(ScopeConstants.SERVICE_ID_DEVICE_FORCE_TRIGGER_STOP);
            if ((bool)retour[0])
            {
                // Run is cleared before STOPPED is asked, and both happen only when every device
                // succeeded.
                GetScopeInterface().ScopeAcquisition.RunAttr.ChangeFrom(this, false);
                SystemScopeTools.AskState(this, GetScopeInterface(), ScopeConstants.STATE_STOPPED);
            }
            return retour;
        }

        #endregion
    }
}
