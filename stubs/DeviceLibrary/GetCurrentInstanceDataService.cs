// Stand-in for the device library's service giving a system's instance data (the data of the project in use).
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "GetCurrentInstanceData": answers <c>{string}</c>, the instance data (see <see cref="InstanceData"/>) of
    /// the owning device and its sub-devices. The arguments are ignored.
    /// </summary>
    public class GetCurrentInstanceDataService : DeviceServiceBase
    {
        /// <summary>Creates the service for the owning device.</summary>
        public GetCurrentInstanceDataService(IDeviceBrick device)
            : base("GetCurrentInstanceData", device)
        {
        }

        /// <summary>Reads the instance data from the parameters managers.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            return new object[] { InstanceData.Write(InstanceData.Read(Device)) };
        }
    }
}
