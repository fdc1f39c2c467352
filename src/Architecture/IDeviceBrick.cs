using System.Collections.Generic;

using ArchitectureLayer.Services;
using DD.ProtMgr.Architecture;
using ParametersManager.Architecture;
using RENLAVO.SysDev.SystemTools;

namespace RENLAVO.SysDev.Architecture
{
    /// <summary>
    /// A device of the topology: the system device or one of the devices (drives) plugged under it.
    /// Gives access to the device's parameters managers, protocols manager, sub devices and device services.
    /// </summary>
    public interface IDeviceBrick : IServiceOwner
    {
        #region Identification

        /// <summary>
        /// Gets the identifier of the device (the module id, i.e. its path in the topology).
        /// </summary>
        string DeviceId { get; }

        /// <summary>
        /// Gets the full identifier of the brick.
        /// </summary>
        string FullId { get; }

        /// <summary>
        /// Gets or sets the slot of the device under its parent device.
        /// </summary>
        string SlotId { get; set; }

        /// <summary>
        /// Gets the kernel the device brick runs in.
        /// </summary>
        ArchitectureLayer.Architecture.IKernel Kernel { get; }

        /// <summary>
        /// Tells whether the device supports the oscilloscope function.
        /// </summary>
        bool ScopeSupported { get; }

        #endregion

        #region Topology

        /// <summary>
        /// Gets or sets the parent device (null for the system device).
        /// </summary>
        IDeviceBrick ParentDevice { get; set; }

        /// <summary>
        /// Gets the sub devices, keyed by slot.
        /// </summary>
        Dictionary<string, IDeviceBrick> SubDevices { get; }

        /// <summary>
        /// Sets (or, with a null slot or device, removes) a sub device.
        /// </summary>
        /// <param name="slotId">The slot of the sub device.</param>
        /// <param name="deviceId">The identifier of the sub device.</param>
        /// <param name="newDevice">The sub device.</param>
        void SetSubDevice(string slotId, string deviceId, IDeviceBrick newDevice);

        /// <summary>
        /// Sets (or, with a null module, removes) an additional module associated with the device.
        /// </summary>
        /// <param name="moduleId">The identifier of the additional module.</param>
        /// <param name="additionalModule">The additional module.</param>
        void SetAdditionalModule(string moduleId, IAdditionalModule additionalModule);

        /// <summary>
        /// Second initialization phase of a device, once it is linked in the topology.
        /// </summary>
        /// <param name="systemDevice">The system device.</param>
        void InitializeDevice(ISystemDevice systemDevice);

        /// <summary>
        /// Adds the parameters manager tree of a child device to the tree of this device.
        /// </summary>
        /// <param name="ident">The identifier of the child.</param>
        /// <param name="devPMTree">The tree of the child.</param>
        void AddChildPMTree(string ident, ScopeGUI.tools.TreeElement devPMTree);

        /// <summary>
        /// Removes the parameters manager tree of a child device.
        /// </summary>
        /// <param name="ident">The identifier of the child.</param>
        void RemoveChildPMTree(string ident);

        #endregion

        #region Linked bricks

        /// <summary>
        /// Gets the parameters manager of the device.
        /// </summary>
        IParametersManagerPort ParametersManager { get; }

        /// <summary>
        /// Gets the extra data (environment) parameters manager of the device.
        /// </summary>
        IParametersManagerPort ExtraDataParametersManager { get; }

        /// <summary>
        /// Gets the protocols manager of the device.
        /// </summary>
        IProtocolsManagerPort ProtocolsManager { get; }

        #endregion

        #region Device services

        /// <summary>
        /// Executes a synchronous service registered for this device.
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        /// <param name="arguments">The arguments of the service.</param>
        /// <returns>The results of the service.</returns>
        object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments);

        /// <summary>
        /// Checks that a synchronous service with the given id is registered for this device.
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        /// <returns>true if the service exists.</returns>
        bool SynchronousServiceExists(string serviceId);

        /// <summary>
        /// Updates the device services according to the protocol.
        /// </summary>
        /// <param name="protocolId">The protocol id.</param>
        /// <returns>true if the update succeeded.</returns>
        bool UpdateDeviceServices(string protocolId);

        #endregion

        #region Factory settings and macro configurations

        /// <summary>
        /// Builds the macro configurations group hierarchy of the device.
        /// </summary>
        /// <param name="dataProvidersCollector">The hierarchy data providers collector.</param>
        /// <returns>The group hierarchy (XML).</returns>
        string GetMacroConfigurations(IHierarchyDataProvidersCollector dataProvidersCollector);

        /// <summary>
        /// Builds the factory settings group hierarchy of the device.
        /// </summary>
        /// <param name="dataProvidersCollector">The hierarchy data providers collector.</param>
        /// <returns>The group hierarchy (XML).</returns>
        string GetFactorySettings(IHierarchyDataProvidersCollector dataProvidersCollector);

        /// <summary>
        /// Applies the selected macro configurations.
        /// </summary>
        /// <param name="isOnline">The online state.</param>
        /// <param name="macroConfigurationsHierarchy">The group hierarchy (XML).</param>
        void ApplyMacroConfigurations(bool isOnline, string macroConfigurationsHierarchy);

        /// <summary>
        /// Applies the selected factory settings.
        /// </summary>
        /// <param name="isOnline">The online state.</param>
        /// <param name="factorySettingsHierarchy">The group hierarchy (XML).</param>
        void ApplyFactorySettings(bool isOnline, string factorySettingsHierarchy);

        #endregion
    }
}
