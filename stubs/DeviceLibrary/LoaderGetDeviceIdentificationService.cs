// Stand-in for the device library's service naming a drive in a loader configuration file (run by ExportDeviceLoaderData).
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>Service "LoaderGetDeviceIdentification": answers <c>{string deviceId, string slotId}</c> of the owning device.</summary>
    public class LoaderGetDeviceIdentificationService : DeviceServiceBase
    {
        /// <summary>Creates the service for the owning device.</summary>
        public LoaderGetDeviceIdentificationService(IDeviceBrick device)
            : base("LoaderGetDeviceIdentification", device)
        {
        }

        /// <summary>The device's id and slot; the arguments are ignored.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            return new object[] { Device.DeviceId, Device.SlotId ?? string.Empty };
        }
    }
}
