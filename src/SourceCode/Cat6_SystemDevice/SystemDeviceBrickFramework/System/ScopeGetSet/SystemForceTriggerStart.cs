using System;
using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Scope.ScopeInterface;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// System service that forces the start trigger: runs DeviceForceTriggerStart on each device of the topology,
    /// marks the selected start trigger conditions as triggered and asks the READY state (recording starts at once).
    /// Refused when no acquisition waits for its start trigger.
    /// </summary>
    [DefaultServiceAttribute(true)]
    public class SystemForceTriggerStart : SystemScopeService
    {
        #region Attributes

        protected const string SERVICE_ID = ScopeConstants.SERVICE_ID_SYSTEM_FORCE_TRIGGER_START;

        private const string STATUS_FORCED = "Start trigger forced";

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
            ScopeInterfaceAttributes scopeInterfaceAttrs = GetScopeInterface();
            if (scopeInterfaceAttrs == null)
            {
                return ScopeNotAvailable();
            }

            lock (scopeInterfaceAttrs)
            {
                ScopeAcquisitionAttributes acquisition = scopeInterfaceAttrs.ScopeAcquisition;
                string state = SystemScopeTools.GetNewState(scopeInterfaceAttrs);

                if (!SystemScopeTools.IsTrue(acquisition.RunAttr) ||
                    (state != ScopeConstants.STATE_WAITING && state != ScopeConstants.STATE_TRIGGERING))
                {
                    return Failure(scopeInterfaceAttrs, SERVICE_ID + ": no acquisition waits for its start trigger");
                }

                object[] retour = ExecuteOnDevices(ScopeConstants.SERVICE_ID_DEVICE_FORCE_TRIGGER_START, scopeInterfaceAttrs);
                if (!Succeeded(retour))
                {
                    return Failure(scopeInterfaceAttrs, MessageOf(retour));
                }

                ScopeTriggerEvaluator.MarkSelectedConditionsTriggered(this,
                    ScopeTriggerEvaluator.GetTrigger(scopeInterfaceAttrs, ScopeConstants.TRIGGER_START_ID));
                SystemScopeTools.SetString(this, acquisition.StatusAttr, STATUS_FORCED);
                SystemScopeTools.SetString(this, acquisition.ScopeStateNewAttr, ScopeConstants.STATE_READY);
                return retour;
            }
        }

        #endregion
    }
}
