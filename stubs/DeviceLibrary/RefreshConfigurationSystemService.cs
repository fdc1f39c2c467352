// Stand-in for the device library's refresh of the configuration: service "RefreshConfigurationSystem", started by
// the RefreshConfiguration function while connected. Answers {bool success} to its launcher.
using Devices.Simulation;
using ParametersManager.Valorizations.Attributes;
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

        /// <summary>Reads the parameter from the drive into the value attribute.</summary>
        protected override bool Transfer(SimulatedDrive drive, string parameterId, IAttribute value)
        {
            return Read(drive, parameterId, value);
        }
    }
}
