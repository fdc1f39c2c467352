using System.Collections.Generic;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.System
{
    /// <summary>
    /// The system device's choice of device modules: the Topology model's DeviceModules configuration holds one
    /// parameter per device module (named after its folder under data) listing the device types it supports; each
    /// slot of the temporary topology (System_Temp) loads the module that supports the slot's DeviceType.
    /// </summary>
    public class SystemGetDevicesModulesToLoad : GetDevicesModulesToLoad
    {
        public SystemGetDevicesModulesToLoad(IDeviceBrick serviceOwner)
            : base(serviceOwner)
        {
        }

        /// <summary>
        /// One entry per slot and module pair: 3 slots and 4 modules give 12 entries. Each entry
        /// pairs a module id and the slot's DeviceModuleToLoad path with the slot's DeviceType
        /// value path and the types that module supports.
        /// </summary>
        protected override void RegisterTopologyData()
        {
            IModel topologyModel = systemDevice.parametersManager.GetModel("Topology");
            foreach (IConfiguration slotConfiguration in topologyModel.GetConfiguration("System_Temp").GetSubConfigurations())
            {
                // For a slot "Slot1" this is "MDL#Topology|CFG#System_Temp|CFG#Slot1".
                string slotPath = "MDL#Topology|CFG#System_Temp|CFG#" + slotConfiguration.Id;
                foreach (IParameter deviceModule in topologyModel.GetConfiguration("DeviceModules").GetParameters())
                {
                    // The cast throws if the attribute is missing or not a list of strings. A new
                    // list is built from its values for this entry.
                    List<string> supportedTypes = new List<string>(
                        ((ListOfStringsAttribute)deviceModule.GetAttribute("SupportedDeviceTypes")).Value);
                    List<TopologyParameter> parameters = new List<TopologyParameter>
                    {
                        new TopologyParameter(slotPath + "|PRM#DeviceType|ATB#value", supportedTypes)
                    };
                    topologyModulesList.Add(new TopologyModule(deviceModule.Id,
                        slotPath + "|ATB#DeviceModuleToLoad", new TopologyConfiguration(parameters)));
                }
            }
        }
    }
}
