/*
 * Input service that brings the system device online and blocks until connecting ends. When the
 * topology exists it runs the Connect function directly; otherwise it runs DeepIdentify first and
 * the completion callback then runs Connect. Both paths meet on connectFinishedEvent, which the
 * callback sets, and on serviceExResult, which EncodeResult returns as the result. With no device,
 * or when IsPS3FDT is true, nothing is run and the result is true.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.System
{
    [DefaultService(true)]
    internal class GoOnlineService : InputService, IAsynchronousServiceLauncher
    {
        #region Constructors
        /// <summary>
        /// Instantiate GoOnlineService
        /// </summary>
        /// <param name="serviceOwner"></param>
        public GoOnlineService(SystemDeviceBrick serviceOwner) :
            base("GoOnlineService", serviceOwner)
        {           
            this.systemDevice = serviceOwner;            
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            return parameters;
        }

        #endregion Constructors

        protected override object[] ExecuteService(object[] arguments)
        {
            // Reset per run; only the Connect callback or the branches below set it to true.
            serviceExResult = false;
            //Check if there is another single connection state
            if (kernel.ServicesManager.SynchronousServiceRegistered("ManageSingleConnectionService"))
            {
                // The single-connection manager is called here, but its reply is not used.
                kernel.ServicesManager.ExecuteInternalService("ManageSingleConnectionService", "Connect");
            }
            // A new event each run, so a Set from an earlier run cannot release this wait.
            this.connectFinishedEvent = new ManualResetEvent(false);

            if (systemDevice != null && this.systemDevice.TopologyCreated && !systemDevice.IsPS3FDT())
            {
                DD.FM.Architecture.ServiceResult syncConnectResult;
                this.systemDevice.functionManager.ExecuteFunctionId("Connect", this, out syncConnectResult);
                // Only a pending Connect is waited for; any other outcome returns at once with
                // serviceExResult unchanged.
                if (syncConnectResult == DD.FM.Architecture.ServiceResult.PENDING)
                {
                    connectFinishedEvent.WaitOne();
                }
            }
            else if (systemDevice != null && !systemDevice.IsPS3FDT())
            {
                systemDevice.functionManager.ExecuteFunctionId("DeepIdentify", this);
                // Released by the callback once DeepIdentify ends without a topology, or once
                // Connect finishes.
                connectFinishedEvent.WaitOne();
            }
            else
            {
                serviceExResult = true;
            }

            // Returns null; the caller's result comes from EncodeResult.
            return null;
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            return new object[]
            {
                serviceExResult
            };
        }

        #region IAsynchronousServicesLauncher Members
        public void NotifyAsynchronousServiceExecutionFinished(string serviceId, IServiceOwner owner, object[] result)
        {
            if (!string.IsNullOrEmpty(serviceId) && serviceId.Equals("DeepIdentify"))
            {
                if (this.systemDevice.TopologyCreated)
                {
                    DD.FM.Architecture.ServiceResult syncConnectResult;
                    this.systemDevice.functionManager.ExecuteFunctionId("Connect", this, out syncConnectResult);
                    // After DeepIdentify creates the topology, Connect runs from here; a
                    // synchronous success releases the waiter, otherwise serviceExResult is set
                    // true and the event is left for the Connect notification to set.
                    if (syncConnectResult == DD.FM.Architecture.ServiceResult.SYNCHRONOUS_SUCCESS)
                    {
                        connectFinishedEvent.Set();
                    }
                    else
                    {
                        serviceExResult = true;
                    }
                }
                else
                {
                    connectFinishedEvent.Set();
                }
            }
            else if (!string.IsNullOrEmpty(serviceId) && serviceId.Equals("Connect") && this.connectFinishedEvent != null)
            {
                // Only a single boolean result is copied; any other shape keeps the earlier value.
                if (result.Length == 1 && result[0] is bool)
                {
                    this.serviceExResult = (bool)result[0];
                }
                connectFinishedEvent.Set();
            }
        }
        #endregion
        #region Private Fields
        private SystemDeviceBrick systemDevice;
        private ManualResetEvent connectFinishedEvent;
        private bool serviceExResult;    
        #endregion
    }
}
