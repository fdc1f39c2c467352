using System;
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
    /// 2) keeps the scope state: the state asked by the services (ScopeStateNew) becomes ScopeStateCurrent
    ///    (the former one ScopeStateLast), and the GUI enable flags follow it;
    /// 3) runs the acquisition: NONE (not configured) -> STOPPED (configured) -> WAITING (start asked) -> TRIGGERING
    ///    (waiting for the start trigger, then its delay) -> READY (recording: every step SystemGetScopeData lands the
    ///    channel values as (time in s since the recording start, value) pairs in the active TraceDatasN of
    ///    each channel) -> STOPPED when the duration has elapsed, the stop trigger fired (mode StartStop) or a stop came.
    /// Trigger modes: "Auto" records at once; "Single" and "StartStop" wait for the start trigger conditions.
    /// The sampling period is the selected rate, read as milliseconds.
    /// </summary>
    [DefaultServiceAttribute(true)]
    public class ScopeSynchroService : AsynchronousServiceLoop
    {
        #region Attributes

        protected const string SERVICE_ID = ScopeConstants.SERVICE_ID_SCOPE_SYNCHRONIZATION;

        private const string SYNCHRONIZED_PARAM_PATH = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value";
        private const string SYNCHRO_ON = "YES";

        /// <summary>
        /// Synchronization frequency (steps per second) when none is given
        /// </summary>
        private const int DEFAULT_SYNCHRO_FREQUENCY = 2;

        /// <summary>
        /// Shortest sampling period (ms)
        /// </summary>
        private const int MIN_SAMPLING_PERIOD = 10;

        private const string STATUS_WAITING_TRIGGER = "Waiting for the start trigger";
        private const string STATUS_RECORDING = "Recording";
        private const string STATUS_RECORDING_ENDED = "Stopped: recording ended";
        private const string STATUS_SYNCHRO_ENDED = "Stopped: scope synchronization ended";

        private readonly SystemDeviceBrick systemDevice;
        private readonly ScopeTriggerEvaluator startTriggerEvaluator;
        private readonly ScopeTriggerEvaluator stopTriggerEvaluator;

        /// <summary>
        /// Clock of the current acquisition, started when the acquisition is asked
        /// </summary>
        private readonly Stopwatch acquisitionClock = new Stopwatch();

        private IAttribute synchronizedAtt;
        private ScopeInterfaceAttributes scopeInterfaceAttrs;

        /// <summary>
        /// Time waited between two steps out of a recording (ms)
        /// </summary>
        private int idleWaitTime;

        /// <summary>
        /// Times (s, on the acquisition clock) of the start trigger, the recording start and the recording end
        /// (NaN while unknown)
        /// </summary>
        private double startTriggerTime = double.NaN;
        private double recordingStartTime = double.NaN;
        private double recordingEndTime = double.NaN;

        #endregion

        #region constructor

        public ScopeSynchroService(SystemDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            this.systemDevice = serviceOwner;
            this.startTriggerEvaluator = new ScopeTriggerEvaluator(serviceOwner);
            this.stopTriggerEvaluator = new ScopeTriggerEvaluator(serviceOwner);
        }

        #endregion

        #region service execution methods

        /// <summary>
        /// Invoked at the start of the loop: arguments[0] is the synchronization frequency (steps per second).
        /// </summary>
        /// <returns>False when the system device has no Synchronized parameter or no scope model</returns>
        public override bool BeforeRun(params object[] arguments)
        {
            int frequency = DEFAULT_SYNCHRO_FREQUENCY;
            if (arguments != null && arguments.Length > 0 && arguments[0] is int && (int)arguments[0] > 0)
            {
                frequency = (int)arguments[0];
            }
            idleWaitTime = 1000 / frequency;
            ChangeWaitTime(idleWaitTime);

            synchronizedAtt = (systemDevice.ExtraDataParametersManager != null) ?
                systemDevice.ExtraDataParametersManager.GetAttribute(SYNCHRONIZED_PARAM_PATH) : null;
            scopeInterfaceAttrs = SystemScopeTools.GetScopeInterface(systemDevice);

            if (synchronizedAtt == null || scopeInterfaceAttrs == null)
            {
                return false;
            }

            lock (scopeInterfaceAttrs)
            {
                // An acquisition left running by a former connection is over
                EndPendingAcquisition();
            }
            return true;
        }

        /// <summary>
        /// Invoked at the end of the loop: an acquisition in progress is ended in the scope model.
        /// </summary>
        public override object[] AfterRun(bool interupted, params object[] arguments)
        {
            if (scopeInterfaceAttrs != null)
            {
                lock (scopeInterfaceAttrs)
                {
                    EndPendingAcquisition();
                }
            }
            return new object[] { };
        }

        /// <summary>
        /// One step: GUI requests, scope state, acquisition (only while synchronized)
        /// </summary>
        protected override void DoOneStep()
        {
            if (synchronizedAtt.AsString() != SYNCHRO_ON)
            {
                return;
            }

            try
            {
                lock (scopeInterfaceAttrs)
                {
                    ProcessRequests();
                    CommitRequestedState();
                    Acquire();
                    ApplyEnables(SystemScopeTools.GetCurrentState(scopeInterfaceAttrs));
                }
            }
            catch (Exception e)
            {
                if (kernel != null && kernel.ServicesManager != null)
                {
                    kernel.ServicesManager.NotifyError(ErrorLevel.Error, SERVICE_ID + ": " + e.Message);
                }
            }
        }

        #endregion

        #region GUI requests

        /// <summary>
        /// Runs the System* services the scope GUI asked for, in the order configure, start, force start, force stop, stop
        /// </summary>
        private void ProcessRequests()
        {
            ScopeServicesAttributes services = scopeInterfaceAttrs.ScopeServices;

            ProcessRequest(services.SystemConfigureScopeAttr, ScopeConstants.SERVICE_ID_SYSTEM_CONFIGURE);
            ProcessRequest(services.SystemStartAcquisitionAttr, ScopeConstants.SERVICE_ID_SYSTEM_START_ACQUISITION);
            ProcessRequest(services.SystemForceTriggerStartAttr, ScopeConstants.SERVICE_ID_SYSTEM_FORCE_TRIGGER_START);
            ProcessRequest(services.SystemForceTriggerStopAttr, ScopeConstants.SERVICE_ID_SYSTEM_FORCE_TRIGGER_STOP);
            ProcessRequest(services.SystemStopAcquisitionAttr, ScopeConstants.SERVICE_ID_SYSTEM_STOP_ACQUISITION);
        }

        /// <summary>
        /// Runs one asked service and writes its outcome in its request attribute
        /// </summary>
        private void ProcessRequest(UInt32EnumAttribute request, string serviceId)
        {
            if (request == null || request.AsString() != ScopeConstants.HMI_SERVICE_STATE_EXECUTE_SERVICE_ASKED)
            {
                return;
            }

            SystemScopeTools.SetString(this, request, ScopeConstants.HMI_SERVICE_STATE_PREPARE_TO_EXECUTE_SERVICE);

            object[] answer = systemDevice.ExecuteSynchronousDeviceService(serviceId, new object[0]);
            bool ok = answer != null && answer.Length > 0 && answer[0] is bool && (bool)answer[0];
            if (answer == null)
            {
                SystemScopeTools.SetString(this, scopeInterfaceAttrs.ScopeAcquisition.LastErrorServiceAttr, serviceId);
                SystemScopeTools.SetString(this, scopeInterfaceAttrs.ScopeAcquisition.LastErrorMessageAttr, serviceId + ": service not available");
            }

            SystemScopeTools.SetString(this, request, ok ?
                ScopeConstants.HMI_SERVICE_STATE_EXECUTION_HAS_SUCCEEDED : ScopeConstants.HMI_SERVICE_STATE_EXECUTION_HAS_FAILED);
        }

        #endregion

        #region Scope state

        /// <summary>
        /// Makes the state asked by the services (ScopeStateNew) the current one
        /// </summary>
        private void CommitRequestedState()
        {
            string newState = SystemScopeTools.GetNewState(scopeInterfaceAttrs);
            if (newState != SystemScopeTools.GetCurrentState(scopeInterfaceAttrs))
            {
                EnterState(newState);
            }
        }

        /// <summary>
        /// Changes the current state (the former one becomes the last state) and prepares what the new state needs
        /// </summary>
        private void EnterState(string state)
        {
            ScopeAcquisitionAttributes acquisition = scopeInterfaceAttrs.ScopeAcquisition;

            SystemScopeTools.SetString(this, acquisition.ScopeStateLastAttr, SystemScopeTools.GetCurrentState(scopeInterfaceAttrs));
            SystemScopeTools.SetString(this, acquisition.ScopeStateCurrentAttr, state);
            SystemScopeTools.SetString(this, acquisition.ScopeStateNewAttr, state);

            switch (state)
            {
                case ScopeConstants.STATE_WAITING:
                    ResetAcquisition();
                    EnterState(ScopeConstants.STATE_TRIGGERING);
                    break;

                case ScopeConstants.STATE_TRIGGERING:
                    SystemScopeTools.SetString(this, acquisition.StatusAttr, STATUS_WAITING_TRIGGER);
                    ChangeWaitTime(GetSamplingPeriod());
                    break;

                case ScopeConstants.STATE_READY:
                    if (!acquisitionClock.IsRunning)
                    {
                        ResetAcquisition();
                    }
                    recordingStartTime = Now();
                    recordingEndTime = double.NaN;
                    SystemScopeTools.SetDouble(this, acquisition.StartRecordingTimeAttr, recordingStartTime);
                    SystemScopeTools.SetDouble(this, acquisition.RemainingRecordingTimeAttr, GetDuration());
                    SystemScopeTools.SetString(this, acquisition.StatusAttr, STATUS_RECORDING);
                    ChangeWaitTime(GetSamplingPeriod());
                    break;

                default:
                    acquisitionClock.Stop();
                    ChangeWaitTime(idleWaitTime);
                    break;
            }
        }

        /// <summary>
        /// Restarts the acquisition clock and forgets the former trigger and recording times and condition values
        /// </summary>
        private void ResetAcquisition()
        {
            acquisitionClock.Reset();
            acquisitionClock.Start();
            startTriggerTime = double.NaN;
            recordingStartTime = double.NaN;
            recordingEndTime = double.NaN;
            startTriggerEvaluator.Reset(this, ScopeTriggerEvaluator.GetTrigger(scopeInterfaceAttrs, ScopeConstants.TRIGGER_START_ID));
            stopTriggerEvaluator.Reset(this, ScopeTriggerEvaluator.GetTrigger(scopeInterfaceAttrs, ScopeConstants.TRIGGER_STOP_ID));
        }

        /// <summary>
        /// Ends an acquisition in the scope model only (the devices are not asked)
        /// </summary>
        private void EndAcquisitionInModel(string status)
        {
            ScopeAcquisitionAttributes acquisition = scopeInterfaceAttrs.ScopeAcquisition;
            SystemScopeTools.SetBoolean(this, acquisition.RunAttr, false);
            SystemScopeTools.SetString(this, acquisition.StatusAttr, status);
            EnterState(ScopeConstants.STATE_STOPPED);
        }

        /// <summary>
        /// Ends in the scope model an acquisition the loop does not drive (left by a former connection, or the loop ends)
        /// </summary>
        private void EndPendingAcquisition()
        {
            if (SystemScopeTools.IsTrue(scopeInterfaceAttrs.ScopeAcquisition.RunAttr) ||
                IsAcquisitionState(SystemScopeTools.GetCurrentState(scopeInterfaceAttrs)))
            {
                EndAcquisitionInModel(STATUS_SYNCHRO_ENDED);
            }
            ApplyEnables(SystemScopeTools.GetCurrentState(scopeInterfaceAttrs));
        }

        /// <summary>
        /// Enables the GUI commands that make sense in a state
        /// </summary>
        private void ApplyEnables(string state)
        {
            ScopeServicesAttributes services = scopeInterfaceAttrs.ScopeServices;
            ScopeAcquisitionAttributes acquisition = scopeInterfaceAttrs.ScopeAcquisition;

            bool stopped = (state == ScopeConstants.STATE_NONE || state == ScopeConstants.STATE_STOPPED);
            bool canStart = (state == ScopeConstants.STATE_STOPPED) && !SystemScopeTools.IsTrue(acquisition.ScopeConfigChangedAttr);
            bool canStop = IsAcquisitionState(state);

            SystemScopeTools.SetBoolean(this, services.SystemConfigureScopeEnablePrt, stopped);
            SystemScopeTools.SetBoolean(this, services.SystemStartAcquisitionEnablePrt, canStart);
            SystemScopeTools.SetBoolean(this, services.SystemStopAcquisitionEnablePrt, canStop);
            SystemScopeTools.SetBoolean(this, services.SystemForceTriggerStartEnablePrt,
                                        state == ScopeConstants.STATE_WAITING || state == ScopeConstants.STATE_TRIGGERING);
            SystemScopeTools.SetBoolean(this, services.SystemForceTriggerStopEnablePrt, state == ScopeConstants.STATE_READY);
            SystemScopeTools.SetBoolean(this, acquisition.StartEnableAttr, canStart);
            SystemScopeTools.SetBoolean(this, acquisition.StopEnableAttr, canStop);
        }

        private static bool IsAcquisitionState(string state)
        {
            return state == ScopeConstants.STATE_WAITING ||
                   state == ScopeConstants.STATE_TRIGGERING ||
                   state == ScopeConstants.STATE_READY;
        }

        #endregion

        #region Acquisition

        /// <summary>
        /// Acquisition work of the current state
        /// </summary>
        private void Acquire()
        {
            string state = SystemScopeTools.GetCurrentState(scopeInterfaceAttrs);
            if (state == ScopeConstants.STATE_TRIGGERING)
            {
                WaitForStartTrigger();
            }
            else if (state == ScopeConstants.STATE_READY)
            {
                Record();
            }
        }

        /// <summary>
        /// Waits for the start trigger (at once in mode Auto or without a selected condition), then for its delay
        /// </summary>
        private void WaitForStartTrigger()
        {
            ScopeTriggerAttributes startTrigger = ScopeTriggerEvaluator.GetTrigger(scopeInterfaceAttrs, ScopeConstants.TRIGGER_START_ID);

            if (double.IsNaN(startTriggerTime))
            {
                bool fired = GetTriggerMode() == ScopeConstants.TRIGGER_MODE_AUTO ||
                             !ScopeTriggerEvaluator.HasSelectedConditions(startTrigger) ||
                             startTriggerEvaluator.Evaluate(this, startTrigger);
                if (fired)
                {
                    startTriggerTime = Now();
                }
            }

            if (!double.IsNaN(startTriggerTime) && Now() >= startTriggerTime + GetDelay(startTrigger))
            {
                EnterState(ScopeConstants.STATE_READY);
                Record();
            }
        }

        /// <summary>
        /// Has the channel values landed in the traces and ends the recording when its time has come
        /// </summary>
        private void Record()
        {
            double time = Now() - recordingStartTime;
            systemDevice.ExecuteSynchronousDeviceService(ScopeConstants.SERVICE_ID_SYSTEM_GET_SCOPE_DATA, new object[] { time });

            double duration = GetDuration();
            bool ended = duration > 0.0 && time >= duration;
            SystemScopeTools.SetDouble(this, scopeInterfaceAttrs.ScopeAcquisition.RemainingRecordingTimeAttr,
                                       (duration > 0.0) ? Math.Max(0.0, duration - time) : 0.0);

            if (GetTriggerMode() == ScopeConstants.TRIGGER_MODE_START_STOP)
            {
                ScopeTriggerAttributes stopTrigger = ScopeTriggerEvaluator.GetTrigger(scopeInterfaceAttrs, ScopeConstants.TRIGGER_STOP_ID);
                if (double.IsNaN(recordingEndTime) && stopTriggerEvaluator.Evaluate(this, stopTrigger))
                {
                    recordingEndTime = Now() + GetDelay(stopTrigger);
                }
                ended |= !double.IsNaN(recordingEndTime) && Now() >= recordingEndTime;
            }

            if (ended)
            {
                systemDevice.ExecuteSynchronousDeviceService(ScopeConstants.SERVICE_ID_SYSTEM_STOP_ACQUISITION, new object[0]);
                if (SystemScopeTools.IsTrue(scopeInterfaceAttrs.ScopeAcquisition.RunAttr))
                {
                    EndAcquisitionInModel(STATUS_RECORDING_ENDED);
                }
                CommitRequestedState();
            }
        }

        #endregion

        #region Configuration values

        /// <summary>
        /// Seconds elapsed on the acquisition clock
        /// </summary>
        private double Now()
        {
            return acquisitionClock.Elapsed.TotalSeconds;
        }

        /// <summary>
        /// Selected recording duration (s); 0 or less records until stopped
        /// </summary>
        private double GetDuration()
        {
            ScopeSubConfigAttributes subConfig = scopeInterfaceAttrs.SelectedSubConfig;
            return (subConfig != null) ? SystemScopeTools.GetDouble(subConfig.SelectedDurationAttr, 0.0) : 0.0;
        }

        /// <summary>
        /// Sampling period (ms): the selected rate, at least MIN_SAMPLING_PERIOD; the idle wait time when none is selected
        /// </summary>
        private int GetSamplingPeriod()
        {
            ScopeSubConfigAttributes subConfig = scopeInterfaceAttrs.SelectedSubConfig;
            double rate = (subConfig != null) ? SystemScopeTools.GetDouble(subConfig.SelectedRateAttr, 0.0) : 0.0;
            if (double.IsNaN(rate) || rate <= 0.0)
            {
                return idleWaitTime;
            }
            return (int)Math.Max(MIN_SAMPLING_PERIOD, Math.Min(rate, int.MaxValue));
        }

        /// <summary>
        /// Selected trigger mode (Auto, Single, StartStop)
        /// </summary>
        private string GetTriggerMode()
        {
            ScopeTriggersSubConfigAttributes triggers = scopeInterfaceAttrs.SelectedTriggersSubConfig;
            return (triggers != null) ? SystemScopeTools.GetString(triggers.SelectedModeAttr) : string.Empty;
        }

        /// <summary>
        /// Delay (s) of a trigger, 0 when none or negative
        /// </summary>
        private static double GetDelay(ScopeTriggerAttributes trigger)
        {
            double delay = (trigger != null) ? SystemScopeTools.GetDouble(trigger.SelectedDelayAttr, 0.0) : 0.0;
            return (double.IsNaN(delay) || delay < 0.0) ? 0.0 : delay;
        }

        #endregion
    }
}
