/*
 * Stops the device's background synchronization services during a disconnect, then waits for the
 * applicative Synchronized state to turn off before finishing. BeforeRun resets the shared event
 * and result flag and looks up the Synchronized attribute. ExecuteFunction subscribes to that
 * attribute, stops each running service with its own event, and blocks until all of them have
 * stopped. It then waits up to 30 seconds for the change handler to report that synchronization is
 * off, and AfterRun returns whether this stop path ran. BeforeRun has to run before
 * ExecuteFunction, because ExecuteFunction uses the attribute and the event that BeforeRun
 * creates.
 */
using System;
using ParametersManager.Valorizations.Attributes;
using System.Threading;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Device;
using System.Collections.Generic;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute (false)]
    class DisconnectService : FunctionService, IAsynchronousServiceLauncher
    {
        /// <summary>
        /// Owning device brick. Services are stopped through it, and the Synchronized attribute is
        /// read from its parameters manager.
        /// </summary>
        private readonly SystemDeviceBrick systemDevice = null;
        private const string STATES_SYNCHRO_SERVICE_ID= "StatesSynchro";
        private const string MONITORING_SYNCHRO_SERVICE_ID = "Monitoring";
        private const string COMMAND_SYNCHRO_SERVICE_ID = "CommandSynchroService";
        private const string SCOPE_SYNCHRO_SERVICE_ID = "ScopeSynchroService";
        private const string CHECK_FOR_DRIVE_PRESENCE_SERVICE_ID = "CheckForDrivePresence";
        private const string SYNCHRO_ATT_PATH = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value";
        private const string SYNCHRO_ON = "YES";
        private const string SYNCHRO_OFF = "NO";

        /// <summary>
        /// Attribute found at SYNCHRO_ATT_PATH by BeforeRun. Its string value is compared with
        /// SYNCHRO_ON and SYNCHRO_OFF.
        /// </summary>
        private IAttribute synchroAtt = null;
        /// <summary>
        /// Becomes true only when the services were stopped because synchronization was on.
        /// AfterRun returns it as the single result value.
        /// </summary>
        private bool servicesEnded = false;
        /// <summary>
        /// Set by synchroAtt_ValueChanged when the attribute turns SYNCHRO_OFF. ExecuteFunction
        /// waits on it after the services stop.
        /// </summary>
        private ManualResetEvent synchroFinished;

        public DisconnectService(SystemDeviceBrick serviceOwner)
            : base("SystemFunctions", "Disconnect", serviceOwner)
        {
            systemDevice = serviceOwner;
            servicesEnded = false;
        }

        public override bool BeforeRun(params object[] arguments)
        {
            // Closes the event from the previous run, if any, so each run starts with a fresh,
            // unsignalled event.
            synchroFinished?.Close();
            synchroFinished = new ManualResetEvent(false);
            servicesEnded = false;
            // Looked up again on every run, so ExecuteFunction uses the attribute instance that is
            // current when this run starts.
            synchroAtt = systemDevice.extraDataParametersManager.GetAttribute(SYNCHRO_ATT_PATH);
            return true;
        }

        public override object[] AfterRun(bool interupted, params object[] arguments)
        {
            return new object[] { servicesEnded };
        }

        /// <summary>
        /// If Synchro avec la carte off then ne pas stopper les services (Lancés par micro appli).
        /// </summary>
        protected override bool ExecuteFunction()
        {
            const int SYNCHRONIZATION_TIMEOUT = 30 * 1000; // 30 seconds
            // Subscribed before the value is read, so a change to NO that happens while the
            // services are stopping still signals synchroFinished.
            synchroAtt.ValueChanged += synchroAtt_ValueChanged;

            // When synchronization is not YES, no services are stopped and servicesEnded stays
            // false.
            if (synchroAtt.AsString() == SYNCHRO_ON)
            {
                ManualResetEvent stateEvent = new ManualResetEvent(false);
                ManualResetEvent scopeEvent = new ManualResetEvent(false);
                ManualResetEvent monitoringEvent = new ManualResetEvent(false);
                ManualResetEvent commandEvent = new ManualResetEvent(false);
                ManualResetEvent checkForDrivePresenceEvent = new ManualResetEvent(false);

                List<EventWaitHandle> syncEvents = new List<EventWaitHandle>();

                // Only services that are running get an event in syncEvents, so WaitAll waits only
                // for stops that were actually requested.
                if (systemDevice.IsServiceRunning(STATES_SYNCHRO_SERVICE_ID))
                {
                    syncEvents.Add(stateEvent);
                    systemDevice.StopAsynchronousDeviceService(STATES_SYNCHRO_SERVICE_ID, stateEvent);
                }

                if (systemDevice.IsServiceRunning(MONITORING_SYNCHRO_SERVICE_ID))
                {
                    syncEvents.Add(monitoringEvent);
                    systemDevice.StopAsynchronousDeviceService(MONITORING_SYNCHRO_SERVICE_ID, monitoringEvent);
                }

                if (systemDevice.IsServiceRunning(COMMAND_SYNCHRO_SERVICE_ID))
                {
                    syncEvents.Add(commandEvent);
                    systemDevice.StopAsynchronousDeviceService(COMMAND_SYNCHRO_SERVICE_ID, commandEvent);
                }

                if (systemDevice.IsServiceRunning(CHECK_FOR_DRIVE_PRESENCE_SERVICE_ID))
                {
                    syncEvents.Add(checkForDrivePresenceEvent);
                    systemDevice.StopAsynchronousDeviceService(CHECK_FOR_DRIVE_PRESENCE_SERVICE_ID, checkForDrivePresenceEvent);
                }

                // The scope service is stopped only when the device reports scope support and the
                // service is running.
                if (systemDevice.ScopeSupported && systemDevice.IsServiceRunning(SCOPE_SYNCHRO_SERVICE_ID))
                {
                    syncEvents.Add(scopeEvent);
                    systemDevice.StopAsynchronousDeviceService(SCOPE_SYNCHRO_SERVICE_ID, scopeEvent);
                }

                // WaitAll is skipped when the list is empty, because it does not accept an empty
                // handle array. With, say, two services running, it blocks until both of their
                // stop events are set.
                if (syncEvents.Count > 0)
                {
                    WaitHandle[] events = syncEvents.ToArray();
                    WaitHandle.WaitAll(events);
                }
                // All five events are closed, including those never handed to a service.
                stateEvent.Close();
                scopeEvent.Close();
                monitoringEvent.Close();
                commandEvent.Close();
                checkForDrivePresenceEvent.Close();

                bool timeout = false;

                lock (synchroFinished)
                {
                    // Waits up to 30000 ms for the handler to report NO. When the wait times out,
                    // timeout becomes true and the run still continues.
                    timeout = !synchroFinished.WaitOne(SYNCHRONIZATION_TIMEOUT, false);
                }

                // Set after the wait whether or not it timed out.
                servicesEnded = true;
            }

            // Unsubscribes on both paths so the handler does not stay attached to the attribute
            // between runs.
            synchroAtt.ValueChanged -= synchroAtt_ValueChanged;

            //Important !!! : force la reprise de connection à activer, à la fin du Disconnect (après la synchronisation et après la fermeture des services). Si on appel cd le service separement, il prendra la reprise de connexion des que le service est fini, et pas à la fin du Disconnect
            if (kernel.ServicesManager.SynchronousServiceRegistered("ManageSingleConnectionService"))
            {
                // Runs last so that the connection-recovery step starts only after the services
                // have closed and the synchronization wait is over.
                kernel.ServicesManager.ExecuteInternalService("ManageSingleConnectionService", "Disconnect");
            }

            return true;
        }

        /// <summary>
        /// Reacts only to the value NO. Any other new value leaves synchroFinished unsignalled.
        /// </summary>
        private void synchroAtt_ValueChanged(object sender, IAttribute attribute)
        {
            if (attribute.AsString() == SYNCHRO_OFF)
            {
                synchroFinished.Set();
            }
        }

        #region IAsynchronousServiceLauncher member
        /// <summary>
        /// Left empty. Completion of stopped services is tracked through the events passed to
        /// StopAsynchronousDeviceService.
        /// </summary>
        void IAsynchronousServiceLauncher.NotifyAsynchronousServiceExecutionFinished(string serviceId, IServiceOwner owner, object[] result)
        {
        }
        #endregion

        private delegate bool StopService(string serviceId);
    }
}
