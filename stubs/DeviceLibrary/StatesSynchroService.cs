// Stand-in for the device library's states synchronization: while connected, the drives' states go into the system
// device's states (extra-data PM, MDL#Environment|CFG#States|CFG#DeviceStates). Loop "StatesSynchro", started by
// ConnectService with {int frequency}; BeforeConnectedMode and AfterConnectedMode use WriteStates too.
using System.Collections.Generic;
using Devices.Simulation;
using ParametersManager.Valorizations.Attributes;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Loop "StatesSynchro": MotorRunning (a drive runs), RunningForward (a drive runs forward), InFault and
    /// FaultResetAllowed (a drive is in fault) of the system device, from the drives of its topology.
    /// </summary>
    public class StatesSynchroService : ConnectedModeLoop
    {
        private const string StatesPath = "MDL#Environment|CFG#States|CFG#DeviceStates|PRM#{0}|ATB#value";

        /// <summary>Creates the loop for the owning device.</summary>
        public StatesSynchroService(IDeviceBrick device)
            : base("StatesSynchro", device)
        {
        }

        /// <summary>Writes the states of the drives.</summary>
        protected override void Synchronize(IList<KeyValuePair<IDeviceBrick, SimulatedDrive>> drives)
        {
            List<SimulatedDrive> read = new List<SimulatedDrive>();
            foreach (KeyValuePair<IDeviceBrick, SimulatedDrive> drive in drives)
            {
                read.Add(drive.Value);
            }
            WriteStates(Device, read, this);
        }

        /// <summary>Writes the system states computed from the drives (none: every state false).</summary>
        public static void WriteStates(IDeviceBrick system, IEnumerable<SimulatedDrive> drives, object sender)
        {
            bool running = false;
            bool forward = false;
            bool fault = false;
            foreach (SimulatedDrive drive in drives)
            {
                running |= drive.Running;
                forward |= drive.Running && drive.Direction == DriveDirection.Forward;
                fault |= drive.Fault.Length > 0;
            }
            Write(system, "MotorRunning", running, sender);
            Write(system, "RunningForward", forward, sender);
            Write(system, "InFault", fault, sender);
            Write(system, "FaultResetAllowed", fault, sender);
        }

        /// <summary>Writes one boolean state of the system device.</summary>
        public static void Write(IDeviceBrick system, string state, bool value, object sender)
        {
            IAttribute attribute = DeviceServiceBase.EnvironmentAttribute(system, string.Format(StatesPath, state));
            if (attribute != null)
            {
                attribute.ChangeFrom(sender, value);
            }
        }
    }
}
