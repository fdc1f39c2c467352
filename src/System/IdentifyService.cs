/*
 * Runs a deep identification of the system device as an asynchronous service. BeforeRun puts the
 * device into topology editing. OnRun connects through the single-connection service when one is
 * registered and, if the connection succeeds, rebuilds the topology from the physical devices; it
 * then stops panel loading and turns notifications off. AfterRun either disables every function or
 * shows and enables the identify-related function groups and turns notifications back on, so
 * notifications stay off from OnRun until AfterRun.
 */
using System.Globalization;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.System
{
    [DefaultService(true)]
    internal class IdentifyService : AsynchronousService
    {
        #region constants (private)
        private const string UPDATE_TOPOLOGY_SERVICE_ID = "UpdateTopologyFromPhysical";
        public const string _ServiceId = "DeepIdentify";
        #endregion

        #region fields
        private object[] result;
        private SystemDeviceBrick systemDevice;
        #endregion

        #region Constructor(s)
        public IdentifyService(SystemDeviceBrick myServiceOwner)
            : base(_ServiceId, myServiceOwner)
        {
            systemDevice = myServiceOwner;
        }
        #endregion Constructor(s)

        #region Methods
        public override bool BeforeRun(params object[] arguments)
        {
            // The flag passed to PrepareForEditTopology is true only when no topology has been
            // created yet.
            if (!systemDevice.TopologyCreated)
            {
                systemDevice.PrepareForEditTopology(true);
            }
            else
            {
                systemDevice.PrepareForEditTopology(false);
            }
            return true;
        }

        public override object[] AfterRun(bool interupted, params object[] arguments)
        {
            if (systemDevice.IsPS3FDT())
            {
                systemDevice.functionManager.DisableAllFunctions();
            }
            else
            {
                systemDevice.functionManager.ShowFunctions(new string[] { "SystemDeviceFunctions", _ServiceId, "IdentifyInformation" });
                systemDevice.functionManager.EnableFunctions(new string[] { "SystemDeviceFunctions", _ServiceId, "IdentifyInformation" });
                systemDevice.functionManager.EnableNotifications(true);
            }
            return new object[0];
        }

        protected override void OnRun(params object[] arguments)
        {
            bool connected = true;
            if (kernel.ServicesManager.SynchronousServiceRegistered("ManageSingleConnectionService"))
            {
                object[] connectResult = kernel.ServicesManager.ExecuteInternalService("ManageSingleConnectionService", new object[] { "Connect" });
                // A null or empty reply leaves connected true, so the topology update still runs.
                if (connectResult != null && connectResult.Length != 0)
                {
                    int connectionState = 0;
                    // A reply that does not parse as an integer leaves connectionState at 0, which
                    // counts as not connected. For example, "1" counts as connected, while "0" or
                    // "-1" does not.
                    int.TryParse(connectResult[0].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out connectionState);
                    if (connectionState <= 0)
                    {
                        connected = false;
                    }
                }
            }

            if (connected)
            {
                result = kernel.ServicesManager.ExecuteInternalService(UPDATE_TOPOLOGY_SERVICE_ID, new object[0]);
            }

            // This runs whether or not the topology update took place.
            systemDevice.guiManager.DisablePanelsLoading();
            systemDevice.functionManager.EnableNotifications(false);
        }
    #endregion
    }
}
