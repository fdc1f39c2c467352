/*
 * Handles an aborted connection by running the asynchronous Disconnect device service and blocking
 * until that service reports back. The service passes itself as the launcher, so the finished
 * callback sets a manual-reset event; ExecuteService waits on that event and then resets it for
 * the next call. Each step returns a single empty string.
 */
using System.Threading;

using ArchitectureLayer.Services;

using ParametersManager.Valorizations.Attributes;

using RENLAVO.SysDev.Device;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.System
{
    class OnConnectionAbortedService : InputService, IAsynchronousServiceLauncher
    {
        #region Constructor(s)
        public OnConnectionAbortedService(SystemDeviceBrick serviceOwner)
            : base("OnConnectionAborted", serviceOwner)
        {
            systemDevice = serviceOwner;
            disconnectFinished = new ManualResetEvent(false);
        }

		#endregion Constructor(s)

		#region Method(s)
		protected override object[] DecodeParameters(object[] parameters)
		{
			// The first parameter must be a string or null; any other type makes this cast throw.
			connectionId = (string)parameters[0];
            return new object[] { string.Empty };
		}


		protected override object[] ExecuteService(object[] parameters)
		{
            // When Disconnect cannot be launched, no callback will arrive, so the wait is skipped.
            if (systemDevice.ExecuteAsynchronousDeviceService("Disconnect", this, null))
            {
                disconnectFinished.WaitOne();
                // Resetting the event makes the next abort block again instead of passing straight
                // through on the old signal.
                disconnectFinished.Reset();
            }
            return new object[] { string.Empty };
		}


		protected override object[] EncodeResult(object[] parameters)
		{
			return new object[] { string.Empty };
		}

        /// <summary>
        /// Called back by DisconnectService when it is finished.
        /// </summary>
        /// <param name="serviceId"></param>
        /// <param name="owner"></param>
        /// <param name="result"></param>
        public void NotifyAsynchronousServiceExecutionFinished(string serviceId, IServiceOwner owner, object[] result)
        {
            disconnectFinished.Set();
        }

        private string connectionId;
        private ManualResetEvent disconnectFinished;
        private SystemDeviceBrick systemDevice;
		#endregion Method(s)
    }
}
