/*
 * Runs the optional RemoveProjectCompare_DTM internal service when it is registered, then disables
 * and hides its own RemoveProjectCompare entry in the SystemFunctions group, and always reports
 * success.
 */
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Device;

namespace RENLAVO.SysDev.System
{
    internal class RemoveProjectCompare : FunctionService
    {
        public const string SERVICE_ID = "RemoveProjectCompare";
        private const string DTM_SERVICE_ID = "RemoveProjectCompare_DTM";
        private readonly SystemDeviceBrick systemDevice;

        public RemoveProjectCompare(IArchitectureElement serviceOwner)
            : base("SystemFunctions", "RemoveProjectCompare", serviceOwner)
        {
            systemDevice = serviceOwner as SystemDeviceBrick;
        }
        //=================================================================
        protected override bool ExecuteFunction()
        {
            IServicesManager serviceManager = kernel.ServicesManager;
            if (serviceManager.SynchronousServiceRegistered(DTM_SERVICE_ID))
            {
                serviceManager.ExecuteInternalService(DTM_SERVICE_ID);
            }

            // Both state changes use this service's own id, so after one run the function cannot
            // be chosen again until something re-enables and shows it.
            systemDevice.functionManager.ChangeFunctionState("SystemFunctions", SERVICE_ID, "Status.enabled", "false");
            systemDevice.functionManager.ChangeFunctionState("SystemFunctions", SERVICE_ID, "Status.hidden", "true");
            return true;
        }
    }
}
