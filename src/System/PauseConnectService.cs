/*
 * Pauses the system device's background synchronisation services and waits until each paused
 * service has signalled its event. Only services that are currently running are paused, and the
 * scope service only when the device supports scope. Once waiting ends, it always returns {true},
 * including when nothing was running.
 */
using System.Collections.Generic;
using System.Threading;

using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.System
{
    [DefaultService(false)]
    public class PauseConnectService : SynchronousService
    {
        public PauseConnectService(SystemDeviceBrick serviceOwner)
            : base("PauseConnect", serviceOwner)
        {
            this.systemDevice = serviceOwner;
            this.servicesPaused = false;
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            // The flag is cleared at the start, so it reads false while the pause is in progress.
            servicesPaused = false;
            // There is one event for each candidate service. An event is handed to the services
            // manager with the Pause request and added to the wait list only when its service is
            // running.
            ManualResetEvent stateSynchroEvent = new ManualResetEvent(false);
            ManualResetEvent monitoringEvent = new ManualResetEvent(false);
            ManualResetEvent commandSynchroEvent = new ManualResetEvent(false);
            ManualResetEvent scopeSynchroEvent = new ManualResetEvent(false);
            ManualResetEvent checkForDrivePresenceEvent = new ManualResetEvent(false);
            List<EventWaitHandle> eventlist = new List<EventWaitHandle>();

            // Pause requests are made in this order: states, monitoring, command, drive presence,
            // then scope. Waiting begins only after all requests have been made.
            if (systemDevice.IsServiceRunning(STATES_SYNCHRO_SERVICE_ID))
            {
                eventlist.Add(stateSynchroEvent);
                kernel.ServicesManager.Pause(STATES_SYNCHRO_SERVICE_ID, stateSynchroEvent);

            }
            if (systemDevice.IsServiceRunning(MONITORING_SYNCHRO_SERVICE_ID))
            {
                eventlist.Add(monitoringEvent);
                kernel.ServicesManager.Pause(MONITORING_SYNCHRO_SERVICE_ID, monitoringEvent);
            }


            if (systemDevice.IsServiceRunning(COMMAND_SYNCHRO_SERVICE_ID))
            {
                eventlist.Add(commandSynchroEvent);
                kernel.ServicesManager.Pause(COMMAND_SYNCHRO_SERVICE_ID, commandSynchroEvent);
            }

            if (systemDevice.IsServiceRunning(CHECK_FOR_DRIVE_PRESENCE_SERVICE_ID))
            {
                eventlist.Add(checkForDrivePresenceEvent);
                kernel.ServicesManager.Pause(CHECK_FOR_DRIVE_PRESENCE_SERVICE_ID, checkForDrivePresenceEvent);
            }

            if (systemDevice.ScopeSupported && systemDevice.IsServiceRunning(SCOPE_SYNCHRO_SERVICE_ID))
            {
                eventlist.Add(scopeSynchroEvent);
                kernel.ServicesManager.Pause(SCOPE_SYNCHRO_SERVICE_ID, scopeSynchroEvent);
            }

            // WaitHandle.WaitAll throws ArgumentException when given an empty array, which is why
            // the count is checked first.
            if (eventlist.Count > 0)
            {
                WaitHandle[] _waitHandles = eventlist.ToArray();
                // Blocks with no timeout until every paused service has signalled its event.
                WaitHandle.WaitAll(_waitHandles);
            }
            // All five events are closed here, including those that were never handed to a
            // service.
            stateSynchroEvent.Close();
            monitoringEvent.Close();
            commandSynchroEvent.Close();
            scopeSynchroEvent.Close();
            checkForDrivePresenceEvent.Close();

            servicesPaused = true;
            return new object[] { servicesPaused };
        }

        #region constants (private)
        /// <summary>
        /// These service ids are checked with IsServiceRunning and passed to Pause.
        /// </summary>
        const string STATES_SYNCHRO_SERVICE_ID = "StatesSynchro";
        const string MONITORING_SYNCHRO_SERVICE_ID = "Monitoring";
        const string COMMAND_SYNCHRO_SERVICE_ID = "CommandSynchroService";
        const string SCOPE_SYNCHRO_SERVICE_ID = "ScopeSynchroService";
        const string CHECK_FOR_DRIVE_PRESENCE_SERVICE_ID = "CheckForDrivePresence";
        #endregion

        #region fields
        private readonly SystemDeviceBrick systemDevice;
        private bool servicesPaused;
        #endregion

    }
}
