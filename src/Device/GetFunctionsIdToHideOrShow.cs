/*
 * Registers a synchronous service under a fixed name, which ignores its arguments and returns a
 * pair of empty string arrays.
 */
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.Device
{
    [DefaultServiceAttribute(true)]
    public class GetFunctionsIdToHideOrShow : SynchronousService
    {
        private IDeviceBrick systemDevice = null;

        public GetFunctionsIdToHideOrShow(IArchitectureElement serviceOwner)
            : base("GetFunctionsIdToHideOrShow", (IServiceOwner)serviceOwner)
        {
            // The cast throws InvalidCastException if the owner is not an IDeviceBrick, so
            // construction fails.
            systemDevice = (IDeviceBrick)serviceOwner;
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            // Both slots are empty, so callers see zero entries at index 0 and at index 1.
            return new object[] { new string[] { }, new string[] { } };
        }
    }
}
