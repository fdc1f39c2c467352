// Stand-in for the device library's exit from connected mode. Service "AfterConnectedMode" — run by ConnectService
// once every connected-mode loop has ended, with the owner (the system device) and no argument; answer {true}: the
// tool gives the drives back (DeviceStates DeviceControledByPS3 false), the drive states it showed are cleared and the
// connection status goes back to OFFLINE (ConnectService sets CONNECTION_LOST again after a lost connection's Disconnect).
using Devices.Simulation;
using ParametersManager.Valorizations.Attributes;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "AfterConnectedMode": gives the drives back and clears the states read while connected.
    /// </summary>
    public class AfterConnectedModeService : DeviceServiceBase
    {
        private const string ConnexionStatusPath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#ConnexionStatus|ATB#value";

        /// <summary>Creates the service for the owning device.</summary>
        public AfterConnectedModeService(IDeviceBrick device)
            : base("AfterConnectedMode", device)
        {
        }

        /// <summary>Gives the drives back; answers {true}.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            StatesSynchroService.Write(Device, "DeviceControledByPS3", false, this);
            StatesSynchroService.WriteStates(Device, new SimulatedDrive[0], this);
            SetConnexionStatus(Device, "OFFLINE", this);
            return new object[] { true };
        }

        /// <summary>Sets the connection status of the system device (ONLINE, OFFLINE or CONNECTION_LOST).</summary>
        public static void SetConnexionStatus(IDeviceBrick system, string status, object sender)
        {
            IAttribute attribute = EnvironmentAttribute(system, ConnexionStatusPath);
            if (attribute != null)
            {
                attribute.ChangeFromString(sender, status);
            }
        }
    }
}
