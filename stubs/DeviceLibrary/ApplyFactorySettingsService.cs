// Stand-in for the device library's factory settings service, run by DeviceBrick.ApplyFactorySettings for each root
// group of a device's factory settings hierarchy (registered through the device module context's <NotProtocol>).
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "ApplyFactorySettingsService": sets the parameters of the selected factory settings to their values.
    /// </summary>
    public class ApplyFactorySettingsService : GroupValuesService
    {
        /// <summary>Creates the service for the owning device.</summary>
        public ApplyFactorySettingsService(IDeviceBrick device)
            : base("ApplyFactorySettingsService", device)
        {
        }
    }
}
