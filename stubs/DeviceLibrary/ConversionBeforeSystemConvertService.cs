// Stand-in for the device conversion module's service run before the devices' data are converted.
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "DeviceConversion.BeforeSystemConvert": answers <c>{bool}</c>, whether every slot of the system's current
    /// topology that names a drive type has its device loaded; starts a new count of converted models.
    /// </summary>
    public class ConversionBeforeSystemConvertService : DeviceConversionService
    {
        /// <summary>Creates the service for its owner.</summary>
        public ConversionBeforeSystemConvertService(IServiceOwner owner)
            : base("DeviceConversion.BeforeSystemConvert", owner)
        {
        }

        /// <summary>Checks the loaded devices; the arguments are ignored.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            if (SystemDevice == null)
            {
                return new object[] { false };
            }
            bool ready = true;
            foreach (string slot in TopologyData.Slots(SystemDevice))
            {
                IDeviceBrick device;
                ready = ready && (TopologyData.Attribute(SystemDevice, "Current", slot, "DeviceType").AsString().Length == 0
                    || SystemDevice.SubDevices.TryGetValue(slot, out device));
            }
            Brick.ConvertedModels = 0;
            return new object[] { ready };
        }
    }
}
