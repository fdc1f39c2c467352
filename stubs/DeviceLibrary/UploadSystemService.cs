// Stand-in for the device library's upload: service "UploadSystem", started by UploadServiceAsync once the checks
// passed (and by no one else; DeviceBrick asks whether it runs). Answers {bool success} to its launcher.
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
    }
}
