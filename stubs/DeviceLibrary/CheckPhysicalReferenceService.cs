// Stand-in for the device library's check of the physical references (device types) of the drives.
// Service "CheckPhysicalReference" — argument {IDeviceBrick subject} (the system device for Connect, Upload, Download
// and OnlineCompare; the owner when absent), answer {bool}. True when at least one drive answers on the working
// protocol and every device of the subject whose slot holds an answering drive finds there the device type the project
// expects (a system device stands for its sub devices, another device for itself). Slots with no answering drive and
// answering drives in slots the project does not hold are CheckPhysicalTopology's concern. A mismatch is sent as a
// warning naming the slot and both types.
using System.Collections.Generic;
using System.Globalization;
using Devices.Simulation;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "CheckPhysicalReference": whether the answering drives are of the device types the project expects.
    /// </summary>
    public class CheckPhysicalReferenceService : DeviceServiceBase
    {
        /// <summary>Creates the service for the owning device.</summary>
        public CheckPhysicalReferenceService(IDeviceBrick device)
            : base("CheckPhysicalReference", device)
        {
        }

        /// <summary>Compares the device types; answers {bool}.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            IDeviceBrick subject = TopologyDrives.Subject(arguments, Device);
            Dictionary<int, SimulatedDrive> answering = TopologyDrives.Answering(subject);
            bool matches = answering.Count > 0;
            foreach (KeyValuePair<int, IDeviceBrick> slot in TopologyDrives.Devices(subject))
            {
                SimulatedDrive drive;
                string expected = TopologyDrives.ExpectedType(slot.Value);
                if (answering.TryGetValue(slot.Key, out drive) && drive.DeviceType != expected)
                {
                    matches = false;
                    TopologyDrives.Warn(Device, string.Format(CultureInfo.InvariantCulture,
                        "The drive in slot {0} is a {1}, the project expects a {2}.", slot.Key, drive.DeviceType, expected));
                }
            }
            return new object[] { matches };
        }
    }
}
