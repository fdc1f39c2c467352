// Stand-in for the device library's CANopen parameter access (drives at node ids 1 to 127), registered while CANopen is the working protocol.
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "CANopenParameters": Reads and writes parameters of the drive at a CANopen address (node ids 1 to 127).
    /// </summary>
    public class CANopenParametersService : ParameterAccessService
    {
        /// <summary>Creates the service for the owning device.</summary>
        public CANopenParametersService(IDeviceBrick device)
            : base("CANopenParameters", device, 1, 127)
        {
        }
    }
}
