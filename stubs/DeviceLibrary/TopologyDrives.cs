// Stand-in for the device library's view of a topology on the bus: the devices a check or a loop is about, the device
// type the project expects in each of their slots, and the simulated drive that answers in that slot.
using System.Collections.Generic;
using System.Globalization;
using ArchitectureLayer.Services;
using Devices.Simulation;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ProtocolsManager.Protocols;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// The devices of a topology and their drives. A device with sub devices (the system device) stands for its sub
    /// devices, one per slot; a device without stands for itself. The project's device type of a slot is
    /// <c>MDL#Topology|CFG#System_Current|CFG#&lt;slot&gt;_Current|PRM#DeviceType|ATB#value</c> in the root device's parameters.
    /// </summary>
    public static class TopologyDrives
    {
        private const string DeviceTypePath = "MDL#Topology|CFG#System_Current|CFG#{0}_Current|PRM#DeviceType|ATB#value";

        /// <summary>The device named by the first argument when it is a device brick, else the owner.</summary>
        public static IDeviceBrick Subject(object[] arguments, IDeviceBrick owner)
        {
            IDeviceBrick argument = arguments != null && arguments.Length > 0 ? arguments[0] as IDeviceBrick : null;
            return argument ?? owner;
        }

        /// <summary>The devices the subject stands for, keyed by slot number (devices with no numeric slot are left out).</summary>
        public static SortedDictionary<int, IDeviceBrick> Devices(IDeviceBrick subject)
        {
            SortedDictionary<int, IDeviceBrick> devices = new SortedDictionary<int, IDeviceBrick>();
            if (subject.SubDevices != null && subject.SubDevices.Count > 0)
            {
                foreach (IDeviceBrick device in subject.SubDevices.Values)
                {
                    AddBySlot(devices, device);
                }
            }
            else if (subject.ParentDevice != null)
            {
                AddBySlot(devices, subject);
            }
            return devices;
        }

        /// <summary>The device type the project expects in the slot of the device; empty when unknown.</summary>
        public static string ExpectedType(IDeviceBrick device)
        {
            IParametersManagerPort topology = Root(device).ParametersManager;
            IAttribute type = topology != null ? topology.GetAttribute(string.Format(CultureInfo.InvariantCulture, DeviceTypePath, device.SlotId)) : null;
            return type != null ? type.AsString() : string.Empty;
        }

        /// <summary>The device at the root of the device's tree (the system device).</summary>
        public static IDeviceBrick Root(IDeviceBrick device)
        {
            IDeviceBrick root = device;
            while (root.ParentDevice != null)
            {
                root = root.ParentDevice;
            }
            return root;
        }

        /// <summary>The drives that answer on the working protocol of the device's protocols manager, ordered by slot.</summary>
        public static IList<SimulatedDrive> AnsweringDrives(IDeviceBrick device)
        {
            ProtocolsManagerBrick manager = device.ProtocolsManager as ProtocolsManagerBrick;
            string protocol = manager != null ? manager.GetWorkingPhysicalProtocol() : null;
            return protocol != null ? manager.Drives.AnsweringWith(protocol) : new List<SimulatedDrive>();
        }

        /// <summary>The drives that answer on the working protocol of the device's protocols manager, keyed by slot.</summary>
        public static Dictionary<int, SimulatedDrive> Answering(IDeviceBrick device)
        {
            Dictionary<int, SimulatedDrive> answering = new Dictionary<int, SimulatedDrive>();
            foreach (SimulatedDrive drive in AnsweringDrives(device))
            {
                answering[drive.Slot] = drive;
            }
            return answering;
        }

        /// <summary>The drive answering in the device's slot, of the answering drives keyed by slot; null when none.</summary>
        public static SimulatedDrive DriveOf(IDeviceBrick device, Dictionary<int, SimulatedDrive> answering)
        {
            int slot;
            SimulatedDrive drive;
            return TryGetSlot(device, out slot) && answering.TryGetValue(slot, out drive) ? drive : null;
        }

        /// <summary>Sends a warning to the user through the services manager of the owner's kernel.</summary>
        public static void Warn(IDeviceBrick owner, string message)
        {
            if (owner.Kernel != null && owner.Kernel.ServicesManager != null)
            {
                owner.Kernel.ServicesManager.NotifyError(ErrorLevel.Warning, message);
            }
        }

        private static void AddBySlot(SortedDictionary<int, IDeviceBrick> devices, IDeviceBrick device)
        {
            int slot;
            if (device != null && TryGetSlot(device, out slot))
            {
                devices[slot] = device;
            }
        }

        private static bool TryGetSlot(IDeviceBrick device, out int slot)
        {
            return int.TryParse(device.SlotId, NumberStyles.Integer, CultureInfo.InvariantCulture, out slot);
        }
    }
}
