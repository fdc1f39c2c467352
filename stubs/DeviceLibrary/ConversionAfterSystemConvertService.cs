// Stand-in for the device conversion module's service run after the devices' data are converted.
using ArchitectureLayer.Services;

namespace Devices.Services
{
    /// <summary>
    /// Service "DeviceConversion.AfterSystemConvert": when SystemConvert ran since BeforeSystemConvert, notifies the
    /// parameter change (and a save request when it copied a model) and answers <c>{true}</c>; otherwise <c>{false}</c>.
    /// </summary>
    public class ConversionAfterSystemConvertService : DeviceConversionService
    {
        /// <summary>Creates the service for its owner.</summary>
        public ConversionAfterSystemConvertService(IServiceOwner owner)
            : base("DeviceConversion.AfterSystemConvert", owner)
        {
        }

        /// <summary>Ends the conversion; the arguments are ignored.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            int converted = Brick != null ? Brick.ConvertedModels : -1;
            if (converted < 0 || kernel == null)
            {
                return new object[] { false };
            }
            kernel.ServicesManager.NotifyEvent("OnParameterChanged", "<OnParameterChanged />");
            if (converted > 0)
            {
                kernel.ServicesManager.NotifyEvent("SaveRequest", "<SaveRequest saveNow=\"True\" />");
            }
            Brick.ConvertedModels = -1;
            return new object[] { true };
        }
    }
}
