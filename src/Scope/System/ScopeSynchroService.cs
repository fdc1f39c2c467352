using System.Diagnostics;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Scope.ScopeInterface;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// Loop service driving the scope while the system device is connected (started by Connect with the synchronization
    /// frequency, stopped by Disconnect). At each step, while the Synchronized parameter is 'YES':
    /// 1) carries out the requests of the scope GUI: a ScopeServices attribute set to "ExecuteServiceAsked" runs the
    ///    System* service of the same name and receives "ExecutionSucceeded" or "ExecutionFailed";
    /// 2) makes the state asked by the services (ScopeStateNew) the current one (ScopeStateCurrent, the former one
    ///    ScopeStateLast); an acquisition asked (WAITING) records at once in trigger mode "Auto" (READY), else waits
    ///    for its start trigger (TRIGGERING) until SystemForceTriggerStart;
    /// 3) while READY, every selected sampling period (ms) SystemGetScopeData lands the channel values in the traces at
    ///    the time (s) since the recording start, and SystemStopAcquisition ends the recording once its duration has elapsed.
    /// </summary>
    [DefaultServiceAttribute(true)]
    public class ScopeSynchroService : AsynchronousServiceLoop
    {
        #region Attributes

        protected const string SERVICE_ID = ScopeConstants.SERVICE_ID_SCOPE_SYNCHRONIZATION;

        /// <summary>
        /// Read from the extra-data parameters manager; only the exact, case-sensitive value "YES"
        /// lets a step run.
        /// </summary>
        private const string SYNCHRONIZED_PARAM_PATH = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value";
        private const string SYNCHRO_ON = "YES";

        private readonly SystemDeviceBrick systemDevice;

        /// <summary>
        /// Clock of the current recording, started when the READY state is entered
        /// </summary>
        private readonly Stopwatch recordingClock = new Stopwatch();

        private IAttribute synchronizedAtt;
        private ScopeInterfaceAttributes scopeInterfaceAttrs;

        /// <summary>
        /// Time waited between two steps out of a recording (ms)
        /// </summary>
        private int idleWaitTime;

        #endregion

        #region constructor

        public ScopeSynchroService(SystemDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            this.systemDevice = serviceOwner;
        }

        #endregion

        #region service execution methods

        /// <summary>
        /// Invoked at the start of the loop: arguments[0] is the synchronization frequency (steps per second).
        /// </summary>
        public override bool BeforeRun(params object[] arguments)
        {
            // arguments[0] must be a boxed int other than 0, or the cast or division throws.
            // Integer division truncates: 3 steps/s gives 333 ms, and more than 1000 gives 0 ms.
            idleWaitTime = 1000 / (int)arguments[0];
            // Both are resolved once per run; the scope interface is the shared instance built on
            // first use.
            synchronizedAtt = systemDevice.ExtraDataParametersManager.GetAttribute(SYNCHRONIZED_PARAM_PATH);
            scopeInterfaceAttrs = SystemScopeTools.GetScopeInterface(systemDevice);
            return true;
        }

        /// <summary>
        /// One step: GUI requests, scope state, recording (only while synchronized)
        /// </summary>
        protected override void DoOneStep()
        {
            // Out of synchronization the step does nothing, and the wait time keeps its last
            // value.
            if (synchronizedAtt.AsString() != SYNCHRO_ON)
            {
                return;
            }

            // Order matters: each service may write ScopeStateNew, so when several are asked in
            // the same step, the state asked last wins, and stop comes after start.
            ScopeServicesAttributes services = scopeInterfaceAttrs.ScopeServices;
            ProcessRequest(services.SystemConfigureScopeAttr, ScopeConstants.SERVICE_ID_SYSTEM_CONFIGURE);
            ProcessRequest(services.SystemStartAcquisitionAttr, ScopeConstants.SERVICE_ID_SYSTEM_START_ACQUISITION);
            ProcessRequest(services.SystemForceTriggerStartAttr, ScopeConstants.SERVICE_ID_SYSTEM_FORCE_TRIGGER_START);
            ProcessRequest(services.SystemForceTriggerStopAttr, ScopeConstants.SERVICE_ID_SYSTEM_FORCE_TRIGGER_STOP);
            ProcessRequest(services.SystemStopAcquisitionAttr, ScopeConstants.SERVICE_ID_SYSTEM_STOP_ACQUISITION);

            ScopeAcquisitionAttributes acquisition = scopeInterfaceAttrs.ScopeAcquisition;
            string state = acquisition.ScopeStateNewAttr.AsString();
            // WAITING is resolved once and written back, so later steps see READY or TRIGGERING,
            // not WAITING.
            if (state == ScopeConstants.STATE_WAITING)
            {
                bool auto = scopeInterfaceAttrs.SelectedTriggersSubConfig.SelectedModeAttr.AsString() == ScopeConstants.TRIGGER_MODE_AUTO;
                state = auto ? ScopeConstants.STATE_READY : ScopeConstants.STATE_TRIGGERING;
                acquisition.ScopeStateNewAttr.ChangeFromString(this, state);
            }
            // Any state change restarts the clock, so in READY the time counts from entering
            // READY. Leaving and re-entering READY starts a new time base.
            if (state != acquisition.ScopeStateCurrentAttr.AsString())
            {
                acquisition.ScopeStateLastAttr.ChangeFromString(this, acquisition.ScopeStateCurrentAttr.AsString());
                acquisition.ScopeStateCurrentAttr.ChangeFromString(this, state);
                recordingClock.Restart();
            }

            ScopeSubConfigAttributes subConfig = scopeInterfaceAttrs.SelectedSubConfig;
            // The selected rate is truncated to whole milliseconds, for example 2.7 gives 2 ms.
            // Set before recording so the next wait follows the current state.
            ChangeWaitTime((state == ScopeConstants.STATE_READY) ? (int)subConfig.SelectedRateAttr.Value : idleWaitTime);
            if (state == ScopeConstants.STATE_READY)
            {
                // Read once, so the sample is stamped and checked against the duration with the
                // same time.
                double time = recordingClock.Elapsed.TotalSeconds;
                systemDevice.ExecuteSynchronousDeviceService(ScopeConstants.SERVICE_ID_SYSTEM_GET_SCOPE_DATA, time);
                // The sample taken at or after the duration is still recorded before the stop.
                if (time >= subConfig.SelectedDurationAttr.Value)
                {
                    systemDevice.ExecuteSynchronousDeviceService(ScopeConstants.SERVICE_ID_SYSTEM_STOP_ACQUISITION);
                }
            }
        }

        #endregion

        #region GUI requests

        /// <summary>
        /// Runs one asked service and writes its outcome in its request attribute
        /// </summary>
        private void ProcessRequest(UInt32EnumAttribute request, string serviceId)
        {
            // Only an asked request runs. Writing the outcome replaces the ask, so each request
            // runs once per ask.
            if (request.AsString() == ScopeConstants.HMI_SERVICE_STATE_EXECUTE_SERVICE_ASKED)
            {
                object[] answer = systemDevice.ExecuteSynchronousDeviceService(serviceId);
                // A null answer counts as a failure; otherwise answer[0] must be a bool.
                bool ok = answer != null && (bool)answer[0];
                request.ChangeFromString(this, ok ?
                    ScopeConstants.HMI_SERVICE_STATE_EXECUTION_HAS_SUCCEEDED : ScopeConstants.HMI_SERVICE_STATE_EXECUTION_HAS_FAILED);
            }
        }

        #endregion
    }
}
