// Stand-in for the device library's exit from connected mode. Service "AfterConnectedMode" — run by ConnectService
// once every connected-mode loop has ended, with the owner (the system device) and no argument; answer {true}: the
// tool gives the drives back (DeviceStates DeviceControledByPS3 false), the drive states it showed are cleared and the
// connection status goes back to OFFLINE (ConnectService sets CONNECTION_LOST again after a lost connection's Disconnect).
using ArchitectureLayer.Services;
using Devices.Simulation;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "AfterConnectedMode": gives the drives back and clears the states read while connected.
    /// </summary>
    public class AfterConnectedModeService : SynchronousService
    {
        private const string ConnexionStatusPath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#ConnexionStatus|ATB#value";

        private readonly IDeviceBrick device;

        /// <summary>Creates the service for the owning device.</summary>
        public AfterConnectedModeService(IDeviceBrick device)
            : base("AfterConnectedMode", device)
        {
            this.device = device;
        }

        /// <summary>Gives the drives back; answers {true}.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            StatesSynchroService.Write(device, "DeviceControledByPS3", false, this);
            StatesSynchroService.WriteStates(device, new SimulatedDrive[0], this);
            SetConnexionStatus(device, "OFFLINE", this);
            return new object[] { true };
        }

        /// <summary>Sets the connection status of the system device (ONLINE, OFFLINE or CONNECTION_LOST).</summary>
        public static void SetConnexionStatus(IDeviceBrick system, string status, object sender)
        {
            IParametersManagerPort environment = system.ExtraDataParametersManager;
            IAttribute attribute = environment != null ? environment.GetAttribute(ConnexionStatusPath) : null;
            if (attribute != null)
            {
                attribute.ChangeFromString(sender, status);
            }
        }
    }
}
