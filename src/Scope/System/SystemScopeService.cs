using System.Collections.Generic;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Scope.ScopeInterface;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// Base of the system scope services: each runs its device twin (Device* service) on every device of the
    /// system device's topology with the shared scope interface attributes, and answers object[]{ bool ok, string message }.
    /// </summary>
    public abstract class SystemScopeService : SynchronousService
    {
        #region Attributes

        /// <summary>
        /// The system device owning the service
        /// </summary>
        protected readonly SystemDeviceBrick systemDevice;

        #endregion

        #region constructor

        /// <summary>
        /// Creates the service
        /// </summary>
        /// <param name="serviceId">The service id</param>
        /// <param name="serviceOwner">The system device</param>
        protected SystemScopeService(string serviceId, SystemDeviceBrick serviceOwner)
            : base(serviceId, serviceOwner)
        {
            // Kept typed as SystemDeviceBrick for the topology walk and the shared scope
            // interface.
            this.systemDevice = serviceOwner;
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Gives the shared scope interface attributes (built on first use)
        /// </summary>
        protected ScopeInterfaceAttributes GetScopeInterface()
        {
            return SystemScopeTools.GetScopeInterface(systemDevice);
        }

        /// <summary>
        /// Runs a device scope service on each device of the topology that supports the scope and provides it;
        /// a failure is reported in the scope model (LastErrorService, LastErrorMessage).
        /// </summary>
        /// <param name="deviceServiceId">The id of the device service (ScopeConstants.SERVICE_ID_DEVICE_*)</param>
        /// <returns>object[]{ true, "" } when every device succeeded; else object[]{ false, "deviceId: message; ..." }</returns>
        protected object[] ExecuteOnDevices(string deviceServiceId)
        {
            ScopeInterfaceAttributes scopeInterfaceAttrs = GetScopeInterface();
            List<string> errors = new List<string>();

            // Walks every level below the system device, parents first.
            foreach (IDeviceBrick device in SystemScopeTools.GetTopologyDevices(systemDevice))
            {
                // Devices without scope support or without this service are skipped and count as
                // succeeded.
                if (device.ScopeSupported && device.SynchronousServiceExists(deviceServiceId))
                {
                    // Each device receives the same shared interface instance as its only
                    // argument.
                    object[] answer = device.ExecuteSynchronousDeviceService(deviceServiceId, new object[] { scopeInterfaceAttrs });
                    // answer must be non-null with a bool first element. answer[1] is the device's
                    // message.
                    if (!(bool)answer[0])
                    {
                        errors.Add(device.DeviceId + ": " + answer[1]);
                    }
                }
            }

            // For example, two failures give "A: m1; B: m2"; with no failure the message is empty.
            string message = string.Join("; ", errors.ToArray());
            if (errors.Count > 0)
            {
                // Records this system service's Id, not the device service id. A later success
                // does not clear it.
                scopeInterfaceAttrs.ScopeAcquisition.LastErrorServiceAttr.ChangeFromString(this, Id);
                scopeInterfaceAttrs.ScopeAcquisition.LastErrorMessageAttr.ChangeFromString(this, message);
            }
            // True also when the topology has no device running the service.
            return new object[2] { errors.Count == 0, message };
        }

        #endregion
    }
}
