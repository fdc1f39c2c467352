// Stand-in for the device conversion module's brick (data/DeviceConversionModule, loaded by the system device for a
// conversion import): a parameters manager holding the converted saved models, and the DeviceConversion.* services.
using System.Xml;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using ParametersManager.Architecture;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Device conversion brick: a parameters manager that also provides its port as "ParametersManager" (the port the
    /// system device links to its DeviceConversionPMPort) and the services DeviceConversion.SetTopology,
    /// .BeforeSystemConvert, .SystemConvert and .AfterSystemConvert. Context attribute <c>systemDevice</c>: the
    /// "module#brick" id of the system device the services act on.
    /// </summary>
    public class DeviceConversionBrick : ParametersManagerBrick, IServiceOwner
    {
        /// <summary>The provided port (this brick), set in Loading.</summary>
        [ProvidedPort("ParametersManager")]
        public IParametersManagerPort conversionPort;

        [ProvidedService]
        private ConversionSetTopologyService setTopology;

        [ProvidedService]
        private ConversionBeforeSystemConvertService beforeSystemConvert;

        [ProvidedService]
        private ConversionSystemConvertService systemConvert;

        [ProvidedService]
        private ConversionAfterSystemConvertService afterSystemConvert;

        /// <summary>The system device the conversion is for; null until the context names it.</summary>
        public IDeviceBrick SystemDevice { get; private set; }

        /// <summary>Number of models SystemConvert copied since BeforeSystemConvert; -1 when it has not run.</summary>
        public int ConvertedModels { get; set; } = -1;

        /// <summary>Sets the ports and creates the services.</summary>
        protected override void Loading(XmlDocument architectureElementConfiguration)
        {
            base.Loading(architectureElementConfiguration);
            conversionPort = this;
            setTopology = new ConversionSetTopologyService(this);
            beforeSystemConvert = new ConversionBeforeSystemConvertService(this);
            systemConvert = new ConversionSystemConvertService(this);
            afterSystemConvert = new ConversionAfterSystemConvertService(this);
        }

        /// <summary>Finds the system device the context names.</summary>
        protected override void OnLoadContext(XmlElement elementContext)
        {
            base.OnLoadContext(elementContext);
            if (elementContext != null && kernel != null)
            {
                SystemDevice = kernel.ElementsProvider.GetElement(kernel.DomainId + "#" + elementContext.GetAttribute("systemDevice")) as IDeviceBrick;
            }
        }
    }
}
