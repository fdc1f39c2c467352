/*
 * Returns the current instance data by delegating to the GetCurrentInstanceData internal service
 * when it is registered; parameters and results pass through unchanged.
 */
using System;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.System
{
    [DefaultService(false)]
    class GetInstanceData :InputService
    {
        private const String GET_INSTANCE_SUB_SERVICE = "GetCurrentInstanceData";

        public GetInstanceData(DeviceBrick serviceOwner)
            : base("GetInstanceData", serviceOwner) 
        {

        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            return parameters;
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            IServicesManager services = kernel.ServicesManager;
            try
            {
                if (services.SynchronousServiceRegistered(GET_INSTANCE_SUB_SERVICE))
                {
                    return services.ExecuteInternalService(GET_INSTANCE_SUB_SERVICE, parameters);
                }

                // When that sub-service is missing, or after any exception (which is reported to
                // the user with its message), the result is a single empty string.
                return new object[1] { "" };
            }
            catch (Exception e)
            {
                this.kernel.ServicesManager.NotifyError(ArchitectureLayer.Services.ErrorLevel.NOTIFY_USER_INFORMATION, "Error occured while getting instance data.\r\nMessage:" + e.Message);
                return new object[1] { "" };
            }
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            return parameters;
        }
    }
}
