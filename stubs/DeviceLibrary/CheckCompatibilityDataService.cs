// Stand-in for the device library's check of a loader configuration file against the system (run by ImportLoaderData).
using System;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.System;

namespace Devices.Services
{
    /// <summary>
    /// Service "CheckCompatibilityData": given <c>{string}</c>, the system's compatibility data of a loader configuration
    /// file (drive types, comma-separated), answers <c>{CompatibilityTestResult}</c>: Accepted when a device module of the
    /// topology loads every type, else Rejected.
    /// </summary>
    public class CheckCompatibilityDataService : DeviceServiceBase
    {
        /// <summary>Creates the service for the owning device.</summary>
        public CheckCompatibilityDataService(IDeviceBrick device)
            : base("CheckCompatibilityData", device)
        {
        }

        /// <summary>Checks each drive type.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            string data = arguments != null && arguments.Length > 0 ? arguments[0] as string : null;
            CompatibilityTestResult result = data != null ? CompatibilityTestResult.Accepted : CompatibilityTestResult.Rejected;
            foreach (string type in (data ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!TopologyData.IsSupported(Device, type.Trim()))
                {
                    result = CompatibilityTestResult.Rejected;
                }
            }
            return new object[] { result };
        }
    }
}
