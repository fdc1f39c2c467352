using GUIManager.Architecture;

namespace RENLAVO.SysDev.Architecture
{
    /// <summary>
    /// Port provided by the system device to the devices of the topology.
    /// </summary>
    public interface ISystemDevicePort : ArchitectureLayer.Architecture.IFunctionalPort
    {
        /// <summary>
        /// Registers a device in the system device.
        /// </summary>
        /// <param name="newDevice">The device.</param>
        void RegisterDevice(IDeviceBrick newDevice);

        /// <summary>
        /// Unregisters a device from the system device.
        /// </summary>
        /// <param name="deviceToUnregister">The device.</param>
        void UnregisterDevice(IDeviceBrick deviceToUnregister);

        /// <summary>
        /// Registers an additional module in the system device.
        /// </summary>
        /// <param name="newModule">The additional module.</param>
        void RegisterAdditionalModule(IAdditionalModule newModule);

        /// <summary>
        /// Unregisters an additional module from the system device.
        /// </summary>
        /// <param name="moduleToUnregister">The additional module.</param>
        void UnregisterAdditionalModule(IAdditionalModule moduleToUnregister);

        /// <summary>
        /// Gets the owner of the system device view.
        /// </summary>
        OwnerUI OwnerUI { get; }
    }
}
