using GUIManager.Architecture;

namespace RENLAVO.SysDev.Architecture
{
    /// <summary>
    /// Port provided by the system device brick ("SystemDevicePort"): the devices and additional modules of the
    /// topology register themselves in the system device through it, and get the owner of the system device view.
    /// </summary>
    public class SystemDevicePort : ISystemDevicePort
    {
        #region Private fields

        /// <summary>
        /// The port keeps no state of its own. Every member forwards to this brick, so
        /// registrations land in the brick's lists.
        /// </summary>
        private readonly SystemDeviceBrick systemDevice;

        #endregion

        #region Construction

        /// <summary>
        /// Creates the port of a system device brick.
        /// </summary>
        /// <param name="systemDevice">The system device brick providing the port.</param>
        public SystemDevicePort(SystemDeviceBrick systemDevice)
        {
            // No null check is made here. A null brick makes every member throw
            // NullReferenceException on first use instead.
            this.systemDevice = systemDevice;
        }

        #endregion

        #region ISystemDevicePort members

        /// <summary>
        /// Registers a device in the system device.
        /// </summary>
        /// <param name="newDevice">The device.</param>
        public void RegisterDevice(IDeviceBrick newDevice)
        {
            systemDevice.RegisterDevice(newDevice);
        }

        /// <summary>
        /// Unregisters a device from the system device.
        /// </summary>
        /// <param name="deviceToUnregister">The device.</param>
        public void UnregisterDevice(IDeviceBrick deviceToUnregister)
        {
            systemDevice.UnregisterDevice(deviceToUnregister);
        }

        /// <summary>
        /// Registers an additional module in the system device.
        /// </summary>
        /// <param name="newModule">The additional module.</param>
        public void RegisterAdditionalModule(IAdditionalModule newModule)
        {
            systemDevice.RegisterAdditionalModule(newModule);
        }

        /// <summary>
        /// Unregisters an additional module from the system device.
        /// </summary>
        /// <param name="moduleToUnregister">The additional module.</param>
        public void UnregisterAdditionalModule(IAdditionalModule moduleToUnregister)
        {
            systemDevice.UnregisterAdditionalModule(moduleToUnregister);
        }

        /// <summary>
        /// Gets the owner of the system device view.
        /// </summary>
        public OwnerUI OwnerUI
        {
            // This is read from the brick on each access, so it always reflects the brick's
            // current owner.
            get { return systemDevice.OwnerUI; }
        }

        #endregion
    }
}
