// Stand-in for the device library's check that the drives allow an operation (Connect, Upload, Download, ...) now.
// Service "CheckOperationAllowed" — argument {string operation}, answer {bool allowed}; run by ConnectService,
// UploadService and DownloadServiceAsync before their physical checks. Allowed when a working protocol is set, at
// least one drive answers on it, every drive the owner's topology holds answers, and, for "Download" only, no answering
// drive runs its motor (a configuration is not written into a running drive). A refusal is sent as a warning naming
// the operation and the reason. The owner (the system device) gives the topology.
using System.Collections.Generic;
using System.Globalization;
using Devices.Simulation;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "CheckOperationAllowed": whether the drives allow the operation named by the argument now.
    /// </summary>
    public class CheckOperationAllowedService : DeviceServiceBase
    {
        /// <summary>Creates the service for the owning device.</summary>
        public CheckOperationAllowedService(IDeviceBrick device)
            : base("CheckOperationAllowed", device)
        {
        }

        /// <summary>Checks the drives for the operation; answers {bool}.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            string operation = arguments != null && arguments.Length > 0 ? arguments[0] as string ?? string.Empty : string.Empty;
            Dictionary<int, SimulatedDrive> answering = TopologyDrives.Answering(Device);
            string refusal = answering.Count == 0 ? "no drive answers" : null;
            foreach (KeyValuePair<int, IDeviceBrick> slot in TopologyDrives.Devices(Device))
            {
                if (refusal == null && !answering.ContainsKey(slot.Key))
                {
                    refusal = string.Format(CultureInfo.InvariantCulture, "the drive in slot {0} does not answer", slot.Key);
                }
            }
            foreach (SimulatedDrive drive in answering.Values)
            {
                if (refusal == null && operation == "Download" && drive.Running)
                {
                    refusal = string.Format(CultureInfo.InvariantCulture, "the motor of the drive in slot {0} runs", drive.Slot);
                }
            }
            if (refusal != null)
            {
                TopologyDrives.Warn(Device, operation + " is not allowed: " + refusal + ".");
            }
            return new object[] { refusal == null };
        }
    }
}
