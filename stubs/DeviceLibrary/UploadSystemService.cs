// Stand-in for the device library's upload: service "UploadSystem", started by UploadServiceAsync once the checks
// passed (and by no one else; DeviceBrick asks whether it runs). Answers {bool success} to its launcher.
using Devices.Simulation;
using ParametersManager.Valorizations.Attributes;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "UploadSystem": reads the drives' parameters into the configuration of their devices (see <see cref="DriveTransfer"/>).
    /// </summary>
    public class UploadSystemService : DriveTransfer
    {
        /// <summary>Creates the service for the owning device.</summary>
        public UploadSystemService(IDeviceBrick device)
            : base("UploadSystem", device)
        {
        }

        /// <summary>Reads the parameter from the drive into the value attribute.</summary>
        protected override bool Transfer(SimulatedDrive drive, string parameterId, IAttribute value)
        {
            return Read(drive, parameterId, value);
        }
    }
}
