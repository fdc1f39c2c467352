// Stand-in for the device library's download: service "DownloadSystem", started by DownloadServiceAsync once the
// checks passed. Answers {bool success} to its launcher.
using Devices.Simulation;
using ParametersManager.Valorizations.Attributes;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "DownloadSystem": writes the configuration of the devices into their drives (see <see cref="DriveTransfer"/>).
    /// </summary>
    public class DownloadSystemService : DriveTransfer
    {
        /// <summary>Creates the service for the owning device.</summary>
        public DownloadSystemService(IDeviceBrick device)
            : base("DownloadSystem", device)
        {
        }

        /// <summary>Writes the value attribute into the drive's parameter.</summary>
        protected override bool Transfer(SimulatedDrive drive, string parameterId, IAttribute value)
        {
            return drive.WriteParameter(parameterId, value.AsString());
        }
    }
}
