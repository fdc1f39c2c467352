/*
 * Makes the inherited topology service available as a default service. The constructor passes the
 * device brick owner to the base class and adds no behavior.
 */
using RENLAVO.SysDev.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ProtocolsManager.DeviceTopology;
using FilesManager.XML_management;
using ArchitectureLayer.Services;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute]
    class SystemTopologyService : TopologyService
    {
        public SystemTopologyService(IDeviceBrick serviceOwner)
            : base(serviceOwner)
        {
        }
    }
}
