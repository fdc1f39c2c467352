// Stand-in for the device library's scan of the Modbus bus (unit ids 1 to 247), registered while ModbusSL or ModbusTCP is the working protocol.
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "ModbusScan": Scans the Modbus unit ids 1 to 247 on the working protocol (ModbusSL or ModbusTCP).
    /// </summary>
    public class ModbusScanService : BusScanService
    {
        /// <summary>Creates the service for the owning device.</summary>
        public ModbusScanService(IDeviceBrick device)
            : base("ModbusScan", device, 1, 247)
        {
        }
    }
}
