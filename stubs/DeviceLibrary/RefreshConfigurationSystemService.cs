// Stand-in for the device library's refresh of the configuration: service "RefreshConfigurationSystem", started by
// the RefreshConfiguration function while connected. Answers {bool success} to its launcher.
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "RefreshConfigurationSystem": reads the drives' parameters into the configuration of their devices again
    /// (a change made on a drive while connected shows in the project); see <see cref="DriveTransfer"/>.
    /// </summary>
    public class RefreshConfigurationSystemService : DriveTransfer
    {
        /// <summary>Creates the service for the owning device.</summary>
        public RefreshConfigurationSystemService(IDeviceBrick device)
            : base("RefreshConfigurationSystem", device)
        {
        }
    }
}
