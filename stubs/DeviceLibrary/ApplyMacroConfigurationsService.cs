// Stand-in for the device library's macro configurations service, run by DeviceBrick.ApplyMacroConfigurations for each
// root group of a device's macro configurations hierarchy (registered through the device module context's <NotProtocol>).
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "ApplyMacroConfigurationsService": sets the parameters of the selected macro configurations to their values.
    /// </summary>
    public class ApplyMacroConfigurationsService : GroupValuesService
    {
        /// <summary>Creates the service for the owning device.</summary>
        public ApplyMacroConfigurationsService(IDeviceBrick device)
            : base("ApplyMacroConfigurationsService", device)
        {
        }
    }
}
