/*
 * Exposes the inherited parameters manager services as a default service. The constructor only
 * forwards the service owner, and nothing else is added.
 */
using ParametersManager.Services;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute]
    public class SystemParametersManagerServices : ParametersManagerServices
    {
        public SystemParametersManagerServices(IServiceOwner serviceOwner)
            : base(serviceOwner)
        {
        }
    }
}
