// Stand-in for the device library's Modbus parameter access (drives at unit ids 1 to 247), registered while ModbusSL or ModbusTCP is the working protocol.
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "ModbusParameters": Reads and writes parameters of the drive at a Modbus address (unit ids 1 to 247).
    /// </summary>
    public class ModbusParametersService : ParameterAccessService
    {
        /// <summary>Creates the service for the owning device.</summary>
        public ModbusParametersService(IDeviceBrick device)
            : base("ModbusParameters", device, 1, 247)
        {
        }
    }
}
