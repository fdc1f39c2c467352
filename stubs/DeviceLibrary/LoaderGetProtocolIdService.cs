// Stand-in for the device library's service giving the transfer mode written in a loader configuration file
// (run by ExportLoaderData on the system device).
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>Service "LoaderGetProtocolID": answers <c>{string}</c>, the working protocol of the system (empty when none).</summary>
    public class LoaderGetProtocolIdService : DeviceServiceBase
    {
        /// <summary>Creates the service for the owning device.</summary>
        public LoaderGetProtocolIdService(IDeviceBrick device)
            : base("LoaderGetProtocolID", device)
        {
        }

        /// <summary>The working protocol; the arguments are ignored.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            return new object[] { WorkingProtocol };
        }
    }
}
