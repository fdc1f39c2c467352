// Stand-in for the device library's entry into connected mode. Service "BeforeConnectedMode" — run by ConnectService
// once its checks passed, with the owner (the system device) and no argument, or {IDeviceBrick subject}; answer {bool}:
// true when at least one drive answers and every drive of the subject's topology answers; the tool then takes the
// drives (DeviceStates DeviceControledByPS3 true), their states are read once (see StatesSynchroService) and the
// connection status (ApplicativeStates ConnexionStatus, read by CheckIsServiceAuthorized and the prints) becomes ONLINE.
using System.Collections.Generic;
using Devices.Simulation;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "BeforeConnectedMode": takes the drives of the topology for the connected mode.
    /// </summary>
    public class BeforeConnectedModeService : DeviceServiceBase
    {
        /// <summary>Creates the service for the owning device.</summary>
        public BeforeConnectedModeService(IDeviceBrick device)
            : base("BeforeConnectedMode", device)
        {
        }

        /// <summary>Takes the drives; answers {bool}.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            IDeviceBrick subject = TopologyDrives.Subject(arguments, Device);
            Dictionary<int, SimulatedDrive> answering = TopologyDrives.Answering(subject);
            List<SimulatedDrive> drives = new List<SimulatedDrive>();
            bool ready = answering.Count > 0;
            foreach (int slot in TopologyDrives.Devices(subject).Keys)
            {
                SimulatedDrive drive;
                ready &= answering.TryGetValue(slot, out drive);
                if (drive != null)
                {
                    drives.Add(drive);
                }
            }
            if (ready)
            {
                StatesSynchroService.Write(Device, "DeviceControledByPS3", true, this);
                StatesSynchroService.WriteStates(Device, drives, this);
                AfterConnectedModeService.SetConnexionStatus(Device, "ONLINE", this);
            }
            return new object[] { ready };
        }
    }
}
