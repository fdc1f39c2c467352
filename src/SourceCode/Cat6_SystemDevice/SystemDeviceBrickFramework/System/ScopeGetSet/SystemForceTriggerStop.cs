using System;
using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Scope.ScopeInterface;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// System service that forces the stop trigger: runs DeviceForceTriggerStop on each device of the topology,
    /// marks the selected stop trigger conditions as triggered and ends the recording (Run = false, state STOPPED);
    /// the recorded traces are kept. Refused when no acquisition is recording.
    /// </summary>
    [DefaultServiceAttribute(true)]
    public class SystemForceTriggerStop : SystemScopeService
    {
        #region Attributes

        protected const string SERVICE_ID = ScopeConstants.SERVICE_ID_SYSTEM_FORCE_TRIGGER_STOP;

        private const string STATUS_FORCED = "Stop trigger forced";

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
            ScopeInterfaceAttributes scopeInterfaceAttrs = GetScopeInterface();
            if (scopeInterfaceAttrs == null)
            {
                return ScopeNotAvailable();
            }

            lock (scopeInterfaceAttrs)
            {
                ScopeAcquisitionAttributes acquisition = scopeInterfaceAttrs.ScopeAcquisition;

                if (!SystemScopeTools.IsTrue(acquisition.RunAttr) ||
                    SystemScopeTools.GetNewState(scopeInterfaceAttrs) != ScopeConstants.STATE_READY)
                {
                    return Failure(scopeInterfaceAttrs, SERVICE_ID + ": no acquisition is recording");
                }

                object[] retour = ExecuteOnDevices(ScopeConstants.SERVICE_ID_DEVICE_FORCE_TRIGGER_STOP, scopeInterfaceAttrs);
                if (!Succeeded(retour))
                {
                    return Failure(scopeInterfaceAttrs, MessageOf(retour));
                }

                ScopeTriggerEvaluator.MarkSelectedConditionsTriggered(this,
                    ScopeTriggerEvaluator.GetTrigger(scopeInterfaceAttrs, ScopeConstants.TRIGGER_STOP_ID));
                SystemScopeTools.SetBoolean(this, acquisition.RunAttr, false);
                SystemScopeTools.SetString(this, acquisition.StatusAttr, STATUS_FORCED);
                SystemScopeTools.SetString(this, acquisition.ScopeStateNewAttr, ScopeConstants.STATE_STOPPED);
                return retour;
            }
        }

        #endregion
    }
}
