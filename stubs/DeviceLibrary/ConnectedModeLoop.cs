// Stand-in for the device library's base of the connected-mode loops (StatesSynchro, Monitoring): ConnectService
// starts them with {int frequency} (steps per second) and the owner device; each step reads the drives of the
// owner's topology. A loop ends by itself when the communication is lost: when the protocols manager is in timeout, or
// when no connection is open or a drive of the topology does not answer (it then sets the timeout flag), so that
// ConnectService, told of the end, reports the connection lost and disconnects.
using System.Collections.Generic;
using ArchitectureLayer.Services;
using Devices.Simulation;
using ProtocolsManager.Protocols;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// A loop that reads the drives of the owner's topology while the connection lasts.
    /// </summary>
    public abstract class ConnectedModeLoop : AsynchronousServiceLoop
    {
        private readonly IDeviceBrick device;

        /// <summary>Creates the loop for the owning device.</summary>
        protected ConnectedModeLoop(string serviceId, IDeviceBrick device)
            : base(serviceId, device)
        {
            this.device = device;
        }

        /// <summary>The device owning the loop.</summary>
        protected IDeviceBrick Device
        {
            get { return device; }
        }

        /// <summary>Sets the time between two steps from the optional {int frequency} argument (1 step per second by default).</summary>
        public override bool BeforeRun(params object[] arguments)
        {
            int frequency = arguments != null && arguments.Length > 0 && arguments[0] is int ? (int)arguments[0] : 1;
            ChangeWaitTime(1000 / (frequency > 0 ? frequency : 1));
            return device.ProtocolsManager != null;
        }

        /// <summary>Nothing to answer.</summary>
        public override object[] AfterRun(bool interupted, params object[] arguments)
        {
            return new object[0];
        }

        /// <summary>Reads the drives, or stops when the communication is lost.</summary>
        protected override void DoOneStep()
        {
            if (device.ProtocolsManager.IsInTimeout())
            {
                Stop();
                return;
            }
            ProtocolsManagerBrick manager = device.ProtocolsManager as ProtocolsManagerBrick;
            Dictionary<int, SimulatedDrive> answering = manager != null && manager.ConnectionCount == 0
                ? new Dictionary<int, SimulatedDrive>() : TopologyDrives.Answering(device);
            List<KeyValuePair<IDeviceBrick, SimulatedDrive>> drives = new List<KeyValuePair<IDeviceBrick, SimulatedDrive>>();
            foreach (KeyValuePair<int, IDeviceBrick> slot in TopologyDrives.Devices(device))
            {
                SimulatedDrive drive;
                if (!answering.TryGetValue(slot.Key, out drive))
                {
                    device.ProtocolsManager.SetTimeoutFlag(true);
                    Stop();
                    return;
                }
                drives.Add(new KeyValuePair<IDeviceBrick, SimulatedDrive>(slot.Value, drive));
            }
            Synchronize(drives);
        }

        /// <summary>One reading of the drives (each with the device it stands behind), all of which answer.</summary>
        protected abstract void Synchronize(IList<KeyValuePair<IDeviceBrick, SimulatedDrive>> drives);
    }
}
