/*
 * Prepares the current protocol for release as an asynchronous service. OnRun first runs the
 * OnConnectionAborted service, which disconnects and waits for the disconnect to finish; it then
 * asks the protocols manager to release the protocol. AfterRun returns that answer as a single
 * bool.
 */
using ArchitectureLayer.Services;

using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Device;

namespace RENLAVO.SysDev.System
{
    public class PrepareToReleaseCurrentProtocolAsync : AsynchronousService
    {
        public const string SERVICE_ID = "PrepareToReleaseCurrentProtocolAsync";

		#region Constructor(s)
		public PrepareToReleaseCurrentProtocolAsync(SystemDeviceBrick serviceOwner)
			: base("PrepareToReleaseCurrentProtocolAsync", serviceOwner)
		{
			systemDevice = serviceOwner;
		}
		#endregion Constructor(s)

        public override bool BeforeRun(params object[] arguments)
        {
            return true;
        }

        public override object[] AfterRun(bool interupted, params object[] arguments)
        {
            return new object[1] { result };
        }

        protected override void OnRun(params object[] arguments)
        {
            kernel.ServicesManager.ExecuteInternalService("OnConnectionAborted", new object[] { string.Empty });
            result = systemDevice.protocolsManager.RequestToReleaseProtocol();
        }

		#region fields
		private readonly SystemDeviceBrick systemDevice;
        /// <summary>
        /// OnRun writes this field and AfterRun reads it.
        /// </summary>
        private bool result;
		#endregion
    }
}
