// Stand-in for the device library's scan of the CANopen bus (node ids 1 to 127), registered while CANopen is the working protocol.
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "CANopenScan": Scans the CANopen node ids 1 to 127 on the working protocol.
    /// </summary>
    public class CANopenScanService : BusScanService
    {
        /// <summary>Creates the service for the owning device.</summary>
        public CANopenScanService(IDeviceBrick device)
            : base("CANopenScan", device, 1, 127)
        {
        }
    }
}
