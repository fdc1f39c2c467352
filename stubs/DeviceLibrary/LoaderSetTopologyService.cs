// Stand-in for the device library's service setting the topology read from a loader configuration file
// (run by ImportLoaderData before it applies the topology).
using System.Collections.Generic;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.System;

namespace Devices.Services
{
    /// <summary>
    /// Service "LoaderSetTopology": given <c>{DeviceStructure}</c>, the system read from a loader configuration file,
    /// sets the temporary topology: each sub-device's slot gets the drive type of its compatibility data, the other slots
    /// are emptied. Answers <c>{bool}</c>; false, and nothing set, when a sub-device's slot is not in the topology or no
    /// device module loads its type.
    /// </summary>
    public class LoaderSetTopologyService : DeviceServiceBase
    {
        /// <summary>Creates the service for the owning device.</summary>
        public LoaderSetTopologyService(IDeviceBrick device)
            : base("LoaderSetTopology", device)
        {
        }

        /// <summary>Sets the temporary topology.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            DeviceStructure system = arguments != null && arguments.Length > 0 ? arguments[0] as DeviceStructure : null;
            if (system == null)
            {
                return new object[] { false };
            }
            List<KeyValuePair<string, KeyValuePair<string, string>>> drives = new List<KeyValuePair<string, KeyValuePair<string, string>>>();
            foreach (DeviceStructure device in system.SubDevices)
            {
                drives.Add(new KeyValuePair<string, KeyValuePair<string, string>>(device.Slot,
                    new KeyValuePair<string, string>(device.CompatibilityData, string.Empty)));
            }
            return new object[] { TopologyData.SetImported(Device, drives) };
        }
    }
}
