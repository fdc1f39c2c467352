/*
 * Opens the EditTopologyDialog complex dialog box through the owning system device's function
 * manager whenever the function is executed, and always reports success.
 */
using ArchitectureLayer.Architecture;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Device;

namespace RENLAVO.SysDev.System
{
    public class EditTopologyService : FunctionService
    {
        public const string _FunctionModelId = "EditTopologyDialog";
        public const string _ServiceId = "EditTopologyDialogService";
        private readonly SystemDeviceBrick systemDeviceBrick;

        public EditTopologyService(IArchitectureElement serviceOwner)
            : base(_FunctionModelId, _ServiceId, serviceOwner)
        {
            // The owner must be a SystemDeviceBrick; any other type makes this cast throw.
            systemDeviceBrick = (SystemDeviceBrick)serviceOwner;
        }

        protected override bool ExecuteFunction()
        {
            systemDeviceBrick.functionManager.DisplayComplexDialogBox(_FunctionModelId);

            return true;
        }


    }
}
