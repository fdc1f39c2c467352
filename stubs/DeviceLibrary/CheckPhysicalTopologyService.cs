// Stand-in for the device library's check of the physical topology against the project's.
// Service "CheckPhysicalTopology" — argument {IDeviceBrick subject} (as CheckPhysicalReference), answer
// {bool read, bool match}: read = at least one drive answers on the working protocol (the physical topology could be
// read; OnlineCompare uses only this); match = the answering drives fill exactly the slots of the subject's devices, each
// with the device type the project expects there (Connect and Download need both; Upload updates the topology from
// the physical one when match is false). A difference is sent as a warning naming the first slot that differs.
using System.Collections.Generic;
using System.Globalization;
using Devices.Simulation;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "CheckPhysicalTopology": whether the drives on the bus are the project's topology.
    /// </summary>
    public class CheckPhysicalTopologyService : DeviceServiceBase
    {
        /// <summary>Creates the service for the owning device.</summary>
        public CheckPhysicalTopologyService(IDeviceBrick device)
            : base("CheckPhysicalTopology", device)
        {
        }

        /// <summary>Compares the slots and types; answers {bool read, bool match}.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            IDeviceBrick subject = TopologyDrives.Subject(arguments, Device);
            Dictionary<int, SimulatedDrive> answering = TopologyDrives.Answering(subject);
            SortedDictionary<int, IDeviceBrick> devices = TopologyDrives.Devices(subject);
            string difference = null;
            foreach (KeyValuePair<int, IDeviceBrick> slot in devices)
            {
                SimulatedDrive drive;
                bool present = answering.TryGetValue(slot.Key, out drive);
                string expected = TopologyDrives.ExpectedType(slot.Value);
                if (difference == null && !present)
                {
                    difference = string.Format(CultureInfo.InvariantCulture, "no drive answers in slot {0} (the project holds a {1} there)", slot.Key, expected);
                }
                else if (difference == null && drive.DeviceType != expected)
                {
                    difference = string.Format(CultureInfo.InvariantCulture, "slot {0} holds a {1}, the project a {2}", slot.Key, drive.DeviceType, expected);
                }
            }
            bool wholeSystem = subject.ParentDevice == null;
            foreach (SimulatedDrive drive in answering.Values)
            {
                if (difference == null && wholeSystem && !devices.ContainsKey(drive.Slot))
                {
                    difference = string.Format(CultureInfo.InvariantCulture, "a {0} answers in slot {1}, which the project leaves empty", drive.DeviceType, drive.Slot);
                }
            }
            if (difference != null && answering.Count > 0)
            {
                TopologyDrives.Warn(Device, "The physical topology differs from the project: " + difference + ".");
            }
            return new object[] { answering.Count > 0, answering.Count > 0 && difference == null };
        }
    }
}
