using ParametersManager.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using PrintManager.Report;
using KernelInterfaces.Tools;

namespace RENLAVO.SysDev.Device
{
    /// <summary>
    /// Service for print block
    /// </summary>
    [DefaultServiceAttribute(true)]
    class DeviceGetParameterTableToPrint : GetParameterTableToPrint
    {                 
        /// <summary>
        /// Constructor of Service 
        /// </summary>
        public DeviceGetParameterTableToPrint(RENLAVO.SysDev.Architecture.DeviceBrick serviceOwner) : base(serviceOwner)
        {
        }        
    }
}
