/*
 * Synchronous service that resumes the connected-mode services through the services manager and
 * blocks until each one has signalled. One manual-reset event per service is handed to Continue;
 * states, monitoring, command and drive presence are always resumed, scope only when the owner is
 * a SystemDeviceBrick that supports it. WaitAll then waits on every listed event before all events
 * are closed and true is returned.
 */
using System.Collections.Generic;
using System.Threading;

using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;
using ArchitectureLayer.Architecture.Attributes;

namespace RENLAVO.SysDev.System
{
    [DefaultService(true)]
    public class ContinueConnectService : SynchronousService
    {
        public ContinueConnectService(IArchitectureElement serviceOwner)
            : base("ContinueConnect", (IServiceOwner)serviceOwner)
        {
            // The cast throws if the owner is not an IDeviceBrick; the brick is used only to test
            // scope support.
            this.deviceBrick = (IDeviceBrick)serviceOwner;
           
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            ManualResetEvent syncroEvent = new ManualResetEvent(false);
            ManualResetEvent monitoringEvent = new ManualResetEvent(false);
            ManualResetEvent commandEvent = new ManualResetEvent(false);
            ManualResetEvent scopeEvent = new ManualResetEvent(false);
            ManualResetEvent checkForDriveEvent = new ManualResetEvent(false);
            List<EventWaitHandle> events = new List<EventWaitHandle>();

            events.Add(syncroEvent);
            kernel.ServicesManager.Continue(STATES_SYNCHRO_SERVICE_ID, syncroEvent);

            events.Add(monitoringEvent);
            kernel.ServicesManager.Continue(MONITORING_SYNCHRO_SERVICE_ID, monitoringEvent);

            events.Add(commandEvent);
            kernel.ServicesManager.Continue(COMMAND_SYNCHRO_SERVICE_ID, commandEvent);

            events.Add(checkForDriveEvent);
            kernel.ServicesManager.Continue(CHECK_FOR_DRIVE_PRESENCE_SERVICE_ID, checkForDriveEvent);

            SystemDeviceBrick systemDeviceBrick = this.deviceBrick as SystemDeviceBrick;
            // The scope event joins the wait list only here, so a device without scope support
            // does not block the wait.
            if (systemDeviceBrick != null && systemDeviceBrick.ScopeSupported)
            {
                events.Add(scopeEvent);
                kernel.ServicesManager.Continue(SCOPE_SYNCHRO_SERVICE_ID, scopeEvent);
            }

            if (events.Count > 0)
            {
                WaitHandle[] waitHandles = events.ToArray();
                // Blocks with no timeout until every listed event has been set.
                WaitHandle.WaitAll(waitHandles);
            }
            // All five events are closed, including the scope event when it was never handed out.
            syncroEvent.Close();
            monitoringEvent.Close();
            commandEvent.Close();
            scopeEvent.Close();
            checkForDriveEvent.Close();
            return new object[] { true };
        }

        private const string STATES_SYNCHRO_SERVICE_ID = "StatesSynchro";
        private const string MONITORING_SYNCHRO_SERVICE_ID = "Monitoring";
        private const string COMMAND_SYNCHRO_SERVICE_ID = "CommandSynchroService";
        private const string SCOPE_SYNCHRO_SERVICE_ID = "ScopeSynchroService";
        private const string CHECK_FOR_DRIVE_PRESENCE_SERVICE_ID = "CheckForDrivePresence";
        private IDeviceBrick deviceBrick;
    }
}
