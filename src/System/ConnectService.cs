/*
 * Runs the Connect system function: it checks that the device may connect, marks it as
 * synchronizing, runs BeforeConnectedMode, then starts up to five asynchronous device services
 * (states, monitoring, command, drive presence and scope) that run while connected. BeforeRun
 * caches attributes and decides whether the command service is started; ExecuteFunction calls
 * CanLaunchConnect and launches the services under a lock. Each finished service reports to
 * NotifyAsynchronousServiceExecutionFinished, which sets its flag, watches for a protocol timeout
 * to trigger Disconnect, and once all flags are set releases the protocol lock, runs
 * AfterConnectedMode and marks the device not synchronized.
 */
using System;
using System.Globalization;
using System.Linq;

using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;

using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Device;
using RENLAVO.SysDev.Properties;

namespace RENLAVO.SysDev.System
{
	/// <summary>
	/// ConnectService
	/// Calls :
	///		- device specific BeforeConnectedMode service
	///		- device specific StatesSynchro service
	///		- device specific AfterConnectedMode service
	/// </summary>
    [DefaultService(false)]
    internal class ConnectService : 
        FunctionService,
        IAsynchronousServiceLauncher
    {
        #region IService Methods

		/// <summary>
		/// BeforeRun.
		/// </summary>
        /// <param name="arguments">The service arguments.</param>
		/// <returns>True if service terminates correctly</returns>
        public override bool BeforeRun(params object[] arguments)
        {
            // Reset on each run so AfterRun reports false unless ExecuteFunction gets as far as
            // launching the services.
            this.servicesStarted = false;
            this.launchCommand = true;
            // The command synchro service is launched only when the command panel in use is named
            // CommandPanel.
            if (systemDevice.extraDataParametersManager.GetAttribute(@"MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#CommandPanelUses|ATB#Name").AsString() != "CommandPanel")
            {
                this.launchCommand = false;
            }
            // The connection status attribute is looked up once and reused by later runs and by
            // the completion callback.
            if(this.connectedAtt == null)
            {
                this.connectedAtt = systemDevice.extraDataParametersManager.GetAttribute(@"MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#ConnexionStatus|ATB#value");
            }
              
            return true;            
        }

        /// <summary>
        /// Decides whether connecting may go ahead and, if so, runs BeforeConnectedMode; it returns
        /// that service's result, and any false result resets both synchronization attributes to
        /// not synchronized.
        /// </summary>
        public bool CanLaunchConnect(params object[] arguments)
        {
            bool canExecuteConnect = true;
            bool operationAllowed = false;
            string baseExtraDataParmeterManager = this.kernel.DomainId + "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
            string uploadCurrentUCPath = @"MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CurrentUC";
            ParametersManagerBrick extraDataPM = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(baseExtraDataParmeterManager);
            // The current use case decides below whether the permission, reference and topology
            // checks are skipped.
            string value = ((IAttribute)extraDataPM.GetElement(uploadCurrentUCPath)).AsString();
            IAttribute fdtSynchroDoneAtt = (IAttribute)extraDataPM.GetElement(@"MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#FDTSynchronizedDTM");
            if(this.dtmSynchronizedModeAtt == null)
            {
                this.dtmSynchronizedModeAtt = systemDevice.extraDataParametersManager.GetAttribute(@"MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#DTMSynchronizedMode");
            }
            // If the FDT-level synchronized DTM id is set and differs from this DTM's id, ignoring
            // case, another DTM holds the synchronized mode, so this one is marked not
            // synchronized, its connection status is set to 0 and the connect is refused.
            if(fdtSynchroDoneAtt != null && this.dtmSynchronizedModeAtt != null)
            {
                string currentId = fdtSynchroDoneAtt.AsString();
                if(!string.IsNullOrEmpty(currentId))
                {
                    string localDtmId = this.kernel.InformationsManager.GetDtmId();
                    if (!currentId.Equals(localDtmId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.dtmSynchronizedModeAtt.ChangeFrom(this, NOTSYNCHRONIZED);
                        this.connectedAtt?.ChangeFrom(this, 0u);
                        kernel.ServicesManager.NotifyError(ErrorLevel.Warning, Resources.MESSAGE_ANOTHER_DTM_IN_SYNC_MODE);
                        this.servicesStarted=false;
                        return false;
                    }
                }
            }
            if(synchronizedAtt == null)
            {
                synchronizedAtt = systemDevice.extraDataParametersManager.GetAttribute(@"MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value");
            }
            // Marks the device as synchronizing before the checks; the block at the end reverts
            // this whenever the result is false.
            synchronizedAtt.ChangeFrom(this, (uint)SynchronizedState.Synchronizing);
            if(this.dtmSynchronizedModeAtt != null)
            {
                this.dtmSynchronizedModeAtt.ChangeFrom(this, SYNCHRONIZING);
            }
            // Interval handed to the states, monitoring and scope services when ExecuteFunction
            // starts them.
            synchroFrequency = 2;
            // Clears a timeout left from an earlier connection so the completion callback does not
            // take it as a lost connection.
            systemDevice.ProtocolManager.SetTimeoutFlag(false);
            bool result = false;
            if (systemDevice.ProtocolManager.GetActiveProtocol() != null) 
            {
                // When the current use case ends with ConnectToDevice or CreateProjectOnlineAction
                // the checks are skipped and canExecuteConnect stays true.
                if(!value.EndsWith(CONNECT_ACTION) && !value.EndsWith(CREATE_ONLINE_ACTION))
                {
                    object[] parameters = new object[] { systemDevice };
                    object[] tempResult = this.kernel.ServicesManager.ExecuteInternalService("CheckOperationAllowed", new object[] { "Connect" });
                    if (tempResult != null && tempResult.Length > 0)
                    {
                        operationAllowed = (bool)tempResult[0];
                    }
                    if (operationAllowed)
                    {
                        // The reference check's first element is read as a boolean; only when it
                        // is true does the topology check run.
                        if ((bool)systemDevice.ExecuteSynchronousDeviceService(CHK_REF_SERVICE_ID, parameters)[0])
                        {
                            object[] checkTopologyResult = systemDevice.ExecuteSynchronousDeviceService(CHK_TOPO_SERVICE_ID, parameters);
                            // The topology check must return at least two booleans and both must
                            // be true; for example true and false blocks the connect.
                            if (checkTopologyResult != null && checkTopologyResult.Length > 1)
                            {
                                bool result1 = (bool)checkTopologyResult[0];
                                bool result2 = (bool)checkTopologyResult[1];
                                canExecuteConnect &= (result1 && result2);
                            }
                            else
                            {
                                canExecuteConnect = false;
                            }
                        }
                        else
                        {
                            canExecuteConnect = false;
                        }
                    }
                    else
                    {
                        canExecuteConnect = false;
                    }
                }
                         
                if (canExecuteConnect)
                {
                    // BeforeConnectedMode decides the final result; only a single-element reply
                    // counts, anything else leaves result false.
                    object[] res = this.kernel.ServicesManager.ExecuteInternalService(BEFORE_SYNCHRO_SERVICE_ID, systemDevice);
                    if (res != null && res.Length == 1)
                    {
                        result = (bool)res[0];
                    }
                    // Resets the lost-connection flag so the completion callback can detect a new
                    // timeout.
                    connectionLost = false;
                }
            }
            else 
            {
                // With no active protocol the device is treated as offline and a warning is shown.
                canExecuteConnect = false;
                kernel.ServicesManager.NotifyError(ErrorLevel.Warning, Resources.DTM_IS_OFFLINE);
            }
            if(!result)
            {
                this.synchronizedAtt.ChangeFrom(this, (uint)SynchronizedState.No);
                if(dtmSynchronizedModeAtt != null)
                {
                    this.dtmSynchronizedModeAtt.ChangeFrom(this, NOTSYNCHRONIZED);
                }
            }
            return result;
        }

        public override object[] AfterRun(bool interupted, params object[] arguments)
        {
            // Reports whether ExecuteFunction launched the services; those services may still be
            // running.
            return new object[]{servicesStarted};
        }
        
        protected override bool ExecuteFunction()
        {            
			#region Compute
            bool authorize = true;
            // An optional single-connection manager may veto the connect: a reply whose first
            // element parses to 0 or less, or fails to parse and so stays 0, blocks it, while a
            // missing or empty reply allows it.
            if (kernel.ServicesManager.SynchronousServiceRegistered("ManageSingleConnectionService"))
            {
                object[] result = kernel.ServicesManager.ExecuteInternalService("ManageSingleConnectionService", "Connect");
                if (result != null && result.Length > 0)
                {
                    int operationStatus = 0;
                    int.TryParse(result[0].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out operationStatus);
                    if (operationStatus <= 0)
                    {
                        authorize = false;
                    }
                }
            }
            if (authorize && CanLaunchConnect())
            {                
                // Function notifications are off while the states change and are turned back on at
                // the end of this block.
                systemDevice.FunctionManager.EnableNotifications(false);
                this.synchronizedAtt.ChangeFrom(this, (uint)SynchronizedState.Yes);
                if(this.dtmSynchronizedModeAtt != null)
                {
                    this.dtmSynchronizedModeAtt.ChangeFrom(this, SYNCHRONIZED);
                }
                // The callback takes the same lock, so a service that finishes early cannot see
                // its flag until this method has reset and preset all of them.
                lock(this)
                {
                    statesSynchroFinished = false;
                    monitoringFinished = false;
                    commandFinished = false;
                    checkForDrivePresenceFinished = false;
                    scopeSynchroFinished = false;

                    // If the states service cannot start nothing else is launched:
                    // AfterConnectedMode runs at once, the device is marked not synchronized and
                    // servicesStarted stays false.
                    if (!systemDevice.ExecuteAsynchronousDeviceService(STATES_SYNCHRO_SERVICE_ID, this, synchroFrequency))
                    {
                        this.kernel.ServicesManager.ExecuteInternalService(AFTER_SYNCHRO_SERVICE_ID, this.systemDevice);
                        this.synchronizedAtt.ChangeFrom(this, (uint)SynchronizedState.No);
                        if(this.dtmSynchronizedModeAtt != null)
                        {
                            this.dtmSynchronizedModeAtt.ChangeFrom(this, NOTSYNCHRONIZED);
                        }
                        systemDevice.FunctionManager.EnableNotifications(true);
                        statesSynchroFinished = true;
                        return this.servicesStarted;
                    }
                    // The protocol stays locked from here until the callback sees every service
                    // finished and releases it.
                    this.systemDevice.protocolsManager.LockProtocol();

                    // A service that fails to start gets its finished flag set here, so the
                    // callback's all-finished test does not wait for it.
                    if (!systemDevice.ExecuteAsynchronousDeviceService(MONITORING_SYNCHRO_SERVICE_ID, this, synchroFrequency))
                    {
                        monitoringFinished = true;
                    }

                    if (this.launchCommand)
                    {
                        // The command service is started with a fixed interval of 1000 instead of
                        // synchroFrequency.
                        if (!systemDevice.ExecuteAsynchronousDeviceService(COMMAND_SYNCHRO_SERVICE_ID, this, 1000))
                        {
                            commandFinished = true;
                        }
                    }
                    else
                    {
                        commandFinished = true;
                    }

                    if (!systemDevice.ExecuteAsynchronousDeviceService(CHECK_FOR_DRIVE_PRESENCE_SERVICE_ID, this))
                    {
                        checkForDrivePresenceFinished = true;
                    }

                    // On devices without scope support the scope flag is preset to finished.
                    if (systemDevice.ScopeSupported)
                    {
                        if (!systemDevice.ExecuteAsynchronousDeviceService(SCOPE_SYNCHRO_SERVICE_ID, this, synchroFrequency))
                        {
                            scopeSynchroFinished = true;
                        }
                    }
                    else
                    {
                        scopeSynchroFinished = true;
                    }
                    servicesStarted = true;
                }
                systemDevice.FunctionManager.EnableNotifications(true);
            }
            return servicesStarted;
			#endregion
        }

        /// <summary>
        /// Called as each launched service ends, and also for Disconnect; the shared lock keeps
        /// flag updates in step with ExecuteFunction.
        /// </summary>
        public void NotifyAsynchronousServiceExecutionFinished(string serviceId, IServiceOwner owner, object[] result)
        {
            systemDevice.FunctionManager.EnableNotifications(false);
            if(serviceId != "Disconnect") 
            {
                lock(this)
                {
                    switch(serviceId)
                    {
                        case STATES_SYNCHRO_SERVICE_ID:
                        {
                            statesSynchroFinished = true;
                            break;
                        }
                        case MONITORING_SYNCHRO_SERVICE_ID:
                        {
                            monitoringFinished = true;
                            break;
                        }
                        case COMMAND_SYNCHRO_SERVICE_ID:
                        {
                            commandFinished = true;
                            break;
                        }
                        case SCOPE_SYNCHRO_SERVICE_ID:
                        {
                            scopeSynchroFinished = true;
                            break;
                        }
                        case CHECK_FOR_DRIVE_PRESENCE_SERVICE_ID:
                        {
                            checkForDrivePresenceFinished = true;
                            break;
                        }
                        default:
                        {
                            break;
                        }
                    }


                    if (!this.connectionLost)
                    {
                        // The timeout is checked only until a loss is detected; connectionLost
                        // then stays true until the next CanLaunchConnect resets it.
                        connectionLost = this.systemDevice.protocolsManager.IsInTimeout();
                        if (connectionLost)
                        {
                            if (this.connectedAtt != null)
                            {
                                this.connectedAtt.ChangeFrom(this, 4u);
                            }
                            // Disconnect is started only if it is not already running, so several
                            // services ending after one timeout start it once.
                            if (!kernel.ServicesManager.IsRunning("Disconnect"))
                            {
                                systemDevice.functionManager.ExecuteFunctionId("Disconnect", this);
                            }
                            kernel.ServicesManager.NotifyError(ErrorLevel.Warning, Resources.CONNECTION_LOST);
                        }
                    }
                    // Once all five flags are true the setup from ExecuteFunction is undone: the
                    // protocol lock is released, AfterConnectedMode runs, the device is marked not
                    // synchronized and the timeout flag is cleared.
                    if(this.statesSynchroFinished && this.monitoringFinished && this.commandFinished && this.scopeSynchroFinished && this.checkForDrivePresenceFinished)
                    {
                        this.systemDevice.ProtocolManager.ReleaseProtocolLock();
                        this.kernel.ServicesManager.ExecuteInternalService(AFTER_SYNCHRO_SERVICE_ID, this.systemDevice);
                        this.synchronizedAtt.ChangeFrom(this, (uint)SynchronizedState.No);
                        if(this.dtmSynchronizedModeAtt != null)
                        {
                            this.dtmSynchronizedModeAtt.ChangeFrom(this, NOTSYNCHRONIZED);
                        }
                        systemDevice.protocolsManager.SetTimeoutFlag(false);
                    }
                }                
            }
            else if (this.connectedAtt != null && connectionLost)
            {
                // When Disconnect finishes after a lost connection, the status is written as 4
                // again, the value set when the loss was detected.
                this.connectedAtt.ChangeFrom(this, 4u);
            }
            systemDevice.FunctionManager.EnableNotifications(true);
        }
        #endregion
        #region Fields

        #region Constants
        const string BEFORE_SYNCHRO_SERVICE_ID = "BeforeConnectedMode";
        const string AFTER_SYNCHRO_SERVICE_ID = "AfterConnectedMode";
        const string CHK_REF_SERVICE_ID = "CheckPhysicalReference";
        const string CHK_TOPO_SERVICE_ID = "CheckPhysicalTopology";
        const string STATES_SYNCHRO_SERVICE_ID = "StatesSynchro";
        const string MONITORING_SYNCHRO_SERVICE_ID = "Monitoring";
        const string COMMAND_SYNCHRO_SERVICE_ID = "CommandSynchroService";
        const string SCOPE_SYNCHRO_SERVICE_ID = "ScopeSynchroService";
        const string CHECK_FOR_DRIVE_PRESENCE_SERVICE_ID = "CheckForDrivePresence";

        const string CONNECT_ACTION = "ConnectToDevice";
        const string CREATE_ONLINE_ACTION = "CreateProjectOnlineAction";
        
        const string NOTSYNCHRONIZED = "NotSynchronized";
        const string SYNCHRONIZED = "Synchronized";
        const string SYNCHRONIZING = "Synchronizing";
        #endregion Constants

        /// <summary>
        /// Numeric values written, as uint, to the Synchronized attribute.
        /// </summary>
        private enum SynchronizedState
        {
            No = 0,
            Yes = 1,
            Synchronizing = 2
        }
        
        private int synchroFrequency;

        private readonly SystemDeviceBrick systemDevice;      
        private const string FREQ_ATT_PATH = "FIXME";

        private bool servicesStarted;

        private bool statesSynchroFinished;
        private bool monitoringFinished;
        private bool commandFinished;
        private bool scopeSynchroFinished;
        private bool checkForDrivePresenceFinished;

        private IAttribute synchronizedAtt;
        private IAttribute dtmSynchronizedModeAtt;

        private bool connectionLost;
        private bool launchCommand = true;

        private const int commandSynchroFrequencyMultiplicator = 2;
        
        private IAttribute connectedAtt;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Registers this function as Connect in the SystemFunctions group.
        /// </summary>
        public ConnectService(SystemDeviceBrick serviceOwner) :
            base("SystemFunctions", "Connect", serviceOwner)
        {
            this.systemDevice = serviceOwner;
            this.servicesStarted = false;
        }
        #endregion Contructors
    }
}
