using System;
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
        /// Answer given when the system device has no scope model
        /// </summary>
        protected object[] ScopeNotAvailable()
        {
            return new object[2] { false, Id + ": scope model not available" };
        }

        /// <summary>
        /// Runs a device scope service on each device of the topology that supports the scope and provides it.
        /// </summary>
        /// <param name="deviceServiceId">The id of the device service (ScopeConstants.SERVICE_ID_DEVICE_*)</param>
        /// <param name="scopeInterfaceAttrs">The shared scope interface attributes, given as the single argument</param>
        /// <returns>object[]{ true, "" } when every device succeeded; else object[]{ false, "deviceId: message; ..." }</returns>
        protected object[] ExecuteOnDevices(string deviceServiceId, ScopeInterfaceAttributes scopeInterfaceAttrs)
        {
            List<string> errors = new List<string>();
            int devicesCount = 0;

            foreach (IDeviceBrick device in SystemScopeTools.GetTopologyDevices(systemDevice))
            {
                if (!device.ScopeSupported || !device.SynchronousServiceExists(deviceServiceId))
                {
                    continue;
                }
                devicesCount++;

                DeviceBrick deviceBrick = device as DeviceBrick;
                if (deviceBrick != null)
                {
                    deviceBrick.ScopeInterface = scopeInterfaceAttrs;
                }

                object[] answer = device.ExecuteSynchronousDeviceService(deviceServiceId, new object[] { scopeInterfaceAttrs });

                if (!Succeeded(answer))
                {
                    errors.Add(device.DeviceId + ": " + ((answer != null) ? MessageOf(answer) : deviceServiceId + " gave no answer"));
                }
            }

            object[] retour;
            if (devicesCount == 0)
            {
                retour = new object[2] { false, Id + ": no device of the topology supports the scope" };
            }
            else
            {
                retour = new object[2] { errors.Count == 0, string.Join("; ", errors.ToArray()) };
            }
            return retour;
        }

        /// <summary>
        /// Reports a failure of the service in the scope model (LastErrorService, LastErrorMessage)
        /// </summary>
        /// <param name="scopeInterfaceAttrs">The shared scope interface attributes</param>
        /// <param name="message">The failure message</param>
        /// <returns>object[]{ false, message }</returns>
        protected object[] Failure(ScopeInterfaceAttributes scopeInterfaceAttrs, string message)
        {
            SystemScopeTools.SetString(this, scopeInterfaceAttrs.ScopeAcquisition.LastErrorServiceAttr, Id);
            SystemScopeTools.SetString(this, scopeInterfaceAttrs.ScopeAcquisition.LastErrorMessageAttr, message);
            return new object[2] { false, message };
        }

        /// <summary>
        /// Tells whether an answer object[]{ bool ok, string message } is a success
        /// </summary>
        protected static bool Succeeded(object[] answer)
        {
            return answer != null && answer.Length > 0 && answer[0] is bool && (bool)answer[0];
        }

        /// <summary>
        /// Gives the message of an answer object[]{ bool ok, string message }
        /// </summary>
        protected static string MessageOf(object[] answer)
        {
            return (answer != null && answer.Length > 1 && answer[1] != null) ? answer[1].ToString() : string.Empty;
        }

        #endregion
    }
}
