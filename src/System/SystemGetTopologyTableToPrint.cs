/*
 * Builds the printable topology table for a system device, one descriptor per occupied slot among
 * the sub-configurations of m_topologyConfig.
 */
using System.Collections.Generic;
using ArchitectureLayer.Architecture.Attributes;
using ParametersManager.Valorizations.Configurations;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.System
{
    [DefaultService(true)]
    class SystemGetTopologyTableToPrint : GetTopologyTableToPrint
    {
        public SystemGetTopologyTableToPrint(IDeviceBrick serviceOwner) : base(serviceOwner)
        {
        }

        /// <summary>
        /// One row per slot of the topology configuration that holds a device: "Slot n", then the device type and name.
        /// </summary>
        protected override IList<TopologyDescriptor> TopologyDescriptors
        {
            get
            {
                List<TopologyDescriptor> descriptors = new List<TopologyDescriptor>();
                foreach (IConfiguration slot in m_topologyConfig.GetSubConfigurations())
                {
                    string deviceType = slot.GetParameter("DeviceType").GetAttribute("value").AsString();
                    // Slots with an empty DeviceType are skipped, so an empty slot gets no row.
                    if (deviceType.Length > 0)
                    {
                        string deviceName = slot.GetParameter("DeviceName").GetAttribute("value").AsString();
                        // The label uses the id up to its first underscore, so id "2_Sub" gives
                        // "Slot 2". Trim drops the joining space when the name is empty: type "X"
                        // with name "" gives "X".
                        descriptors.Add(new TopologyDescriptor("Slot " + slot.Id.Split('_')[0], (deviceType + " " + deviceName).Trim()));
                    }
                }
                return descriptors;
            }
        }
    }
}
