// Stand-in for the device library's access to the system's Topology model, shared by the import services: the slots
// of the temporary topology, their drive type and name, and the drive types a device module loads.
using System.Collections.Generic;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Reads and writes the Topology model of a system device (its parameters manager): slots <c>&lt;n&gt;_Temp</c> under
    /// <c>System_Temp</c> (likewise Current and New) with the parameters DeviceType and DeviceName.
    /// </summary>
    internal static class TopologyData
    {
        /// <summary>The slot ids of the temporary topology, in model order; empty when the system has no topology.</summary>
        public static IList<string> Slots(IDeviceBrick system)
        {
            List<string> slots = new List<string>();
            IModel model = system.ParametersManager != null ? system.ParametersManager.GetModel("Topology") : null;
            IConfiguration temporary = model != null ? model.GetConfiguration("System_Temp") : null;
            if (temporary != null)
            {
                foreach (IConfiguration slot in temporary.GetSubConfigurations())
                {
                    slots.Add(slot.Id.Substring(0, slot.Id.Length - "_Temp".Length));
                }
            }
            return slots;
        }

        /// <summary>The value attribute of a slot's parameter (DeviceType, DeviceName) in one topology (Temp, Current, New).</summary>
        public static IAttribute Attribute(IDeviceBrick system, string topology, string slot, string parameter)
        {
            return system.ParametersManager.GetAttribute("MDL#Topology|CFG#System_" + topology + "|CFG#" + slot + "_" + topology
                + "|PRM#" + parameter + "|ATB#value");
        }

        /// <summary>Sets the drive type and name of every slot of the temporary topology (an absent slot is emptied).</summary>
        public static void SetTemporary(IDeviceBrick system, IDictionary<string, KeyValuePair<string, string>> typeAndNameBySlot)
        {
            foreach (string slot in Slots(system))
            {
                KeyValuePair<string, string> typeAndName;
                typeAndNameBySlot.TryGetValue(slot, out typeAndName);
                Attribute(system, "Temp", slot, "DeviceType").ChangeFromString(system, typeAndName.Key ?? string.Empty);
                Attribute(system, "Temp", slot, "DeviceName").ChangeFromString(system, typeAndName.Value ?? string.Empty);
            }
        }

        /// <summary>
        /// Sets the temporary topology from the drives of an imported configuration (slot, then drive type and name) when
        /// each names a slot of the topology, no slot twice, and a type a device module loads; else sets nothing. Whether it set.
        /// </summary>
        public static bool SetImported(IDeviceBrick system, IEnumerable<KeyValuePair<string, KeyValuePair<string, string>>> drives)
        {
            IList<string> slots = Slots(system);
            Dictionary<string, KeyValuePair<string, string>> topology = new Dictionary<string, KeyValuePair<string, string>>();
            bool success = true;
            foreach (KeyValuePair<string, KeyValuePair<string, string>> drive in drives)
            {
                success = success && slots.Contains(drive.Key) && !topology.ContainsKey(drive.Key) && IsSupported(system, drive.Value.Key);
                topology[drive.Key] = drive.Value;
            }
            if (success)
            {
                SetTemporary(system, topology);
            }
            return success;
        }

        /// <summary>Whether a device module of the topology (configuration DeviceModules) loads drives of that type.</summary>
        public static bool IsSupported(IDeviceBrick system, string deviceType)
        {
            IModel model = system.ParametersManager != null ? system.ParametersManager.GetModel("Topology") : null;
            IConfiguration modules = model != null ? model.GetConfiguration("DeviceModules") : null;
            if (modules != null)
            {
                foreach (IParameter module in modules.GetParameters())
                {
                    ListOfStringsAttribute types = module.GetAttribute("SupportedDeviceTypes") as ListOfStringsAttribute;
                    if (types != null && types.Value.Contains(deviceType))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
