// Stand-in for the device library's transfer of the devices' configurations between the project and the drives:
// the base of UploadSystem, DownloadSystem and RefreshConfigurationSystem.
using System.Collections.Generic;
using System.Globalization;
using ArchitectureLayer.Services;
using Devices.Simulation;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using ProtocolsManager.Protocols;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// A transfer between the project and the drives, run on its own thread for the owner (the system device) and
    /// answering <c>{bool success}</c> to its launcher. The configuration of a device is the value (<c>Value</c> or
    /// <c>value</c> attribute) of each persisted parameter of its parameters manager whose id its drive's parameter
    /// memory holds. A transfer needs an open connection and, for each device of the owner's topology, a drive answering
    /// in its slot; a transfer that cannot be done is sent as a warning naming the reason.
    /// </summary>
    public abstract class DriveTransfer : AsynchronousService
    {
        private readonly IDeviceBrick device;
        private bool success;

        /// <summary>Creates the transfer for the owning device.</summary>
        protected DriveTransfer(string serviceId, IDeviceBrick device)
            : base(serviceId, device)
        {
            this.device = device;
        }

        /// <summary>Clears the result of the last run.</summary>
        public override bool BeforeRun(params object[] arguments)
        {
            success = false;
            return true;
        }

        /// <summary>Transfers the configuration of each device of the topology.</summary>
        protected override void OnRun(params object[] arguments)
        {
            ProtocolsManagerBrick manager = device.ProtocolsManager as ProtocolsManagerBrick;
            Dictionary<int, SimulatedDrive> answering = TopologyDrives.Answering(device);
            SortedDictionary<int, IDeviceBrick> devices = TopologyDrives.Devices(device);
            string refusal = manager == null || manager.ConnectionCount == 0 ? "no connection is open"
                : devices.Count == 0 ? "the topology holds no device" : null;
            foreach (KeyValuePair<int, IDeviceBrick> slot in devices)
            {
                SimulatedDrive drive;
                if (refusal != null)
                {
                    break;
                }
                if (!answering.TryGetValue(slot.Key, out drive))
                {
                    refusal = string.Format(CultureInfo.InvariantCulture, "the drive in slot {0} does not answer", slot.Key);
                    break;
                }
                foreach (KeyValuePair<string, IAttribute> value in Configuration(slot.Value, drive))
                {
                    if (!Transfer(drive, value.Key, value.Value))
                    {
                        refusal = string.Format(CultureInfo.InvariantCulture, "the drive in slot {0} failed on {1}", slot.Key, value.Key);
                        break;
                    }
                }
            }
            if (refusal != null)
            {
                TopologyDrives.Warn(device, Id + ": " + refusal + ".");
            }
            success = refusal == null;
        }

        /// <summary>Answers {bool success}: false when interrupted.</summary>
        public override object[] AfterRun(bool interupted, params object[] arguments)
        {
            return new object[] { success && !interupted };
        }

        /// <summary>
        /// Transfers one parameter between its value attribute and the drive; false when the drive failed. By default reads
        /// the parameter from the drive into the value attribute.
        /// </summary>
        protected virtual bool Transfer(SimulatedDrive drive, string parameterId, IAttribute value)
        {
            string read;
            if (!drive.TryReadParameter(parameterId, out read))
            {
                return false;
            }
            value.ChangeFromString(this, read);
            return true;
        }

        /// <summary>The value attribute of each persisted parameter of the device whose id the drive holds, by parameter id.</summary>
        private static List<KeyValuePair<string, IAttribute>> Configuration(IDeviceBrick device, SimulatedDrive drive)
        {
            List<KeyValuePair<string, IAttribute>> values = new List<KeyValuePair<string, IAttribute>>();
            ICollection<string> held = drive.ParameterIds;
            foreach (KeyValuePair<string, IParameter> parameter in InstanceData.PersistedParameters(device))
            {
                IAttribute value = InstanceData.ValueOf(parameter.Value);
                if (value != null && held.Contains(parameter.Value.Id))
                {
                    values.Add(new KeyValuePair<string, IAttribute>(parameter.Value.Id, value));
                }
            }
            return values;
        }
    }
}
