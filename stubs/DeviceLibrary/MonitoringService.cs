// Stand-in for the device library's monitoring: while connected, the drives' live values go into their devices'
// parameters. Loop "Monitoring", started by ConnectService with {int frequency}.
using System.Collections.Generic;
using System.Globalization;
using Devices.Simulation;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Loop "Monitoring": for each device of the topology, every parameter of <c>MDL#DeviceParameters|CFG#Monitoring</c>
    /// in its parameters gets, in its <c>Value</c> attribute, the live value of the drive: MotorRunning, Direction,
    /// CommandValue and Fault from the drive's state, any other id from the drive's parameter memory.
    /// </summary>
    public class MonitoringService : ConnectedModeLoop
    {
        private const string MonitoringPath = "MDL#DeviceParameters|CFG#Monitoring";

        /// <summary>Creates the loop for the owning device.</summary>
        public MonitoringService(IDeviceBrick device)
            : base("Monitoring", device)
        {
        }

        /// <summary>Writes the live values of the drives into their devices' parameters.</summary>
        protected override void Synchronize(IList<KeyValuePair<IDeviceBrick, SimulatedDrive>> drives)
        {
            foreach (KeyValuePair<IDeviceBrick, SimulatedDrive> drive in drives)
            {
                IConfiguration monitoring = drive.Key.ParametersManager != null ? drive.Key.ParametersManager.GetElement(MonitoringPath) as IConfiguration : null;
                if (monitoring == null)
                {
                    continue;
                }
                foreach (IParameter parameter in monitoring.GetParameters())
                {
                    IAttribute value = parameter.GetAttribute("Value");
                    string live = LiveValue(drive.Value, parameter.Id);
                    if (value != null && live != null)
                    {
                        value.ChangeFromString(this, live);
                    }
                }
            }
        }

        private static string LiveValue(SimulatedDrive drive, string id)
        {
            switch (id)
            {
                case "MotorRunning":
                    return drive.Running ? "true" : "false";
                case "Direction":
                    return drive.Direction.ToString();
                case "CommandValue":
                    return drive.CommandValue.ToString(CultureInfo.InvariantCulture);
                case "Fault":
                    return drive.Fault;
                default:
                    string value;
                    return drive.TryReadParameter(id, out value) ? value : null;
            }
        }
    }
}
