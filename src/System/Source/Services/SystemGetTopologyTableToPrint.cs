using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.System
{
    [DefaultService(true)]
    class SystemGetTopologyTableToPrint : GetTopologyTableToPrint
    {
        public SystemGetTopologyTableToPrint(IDeviceBrick serviceOwner) : base(serviceOwner)
        {
        }
    }
}
