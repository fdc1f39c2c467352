// Stand-in for the device library's service configuring the drives from a configuration of the previous software
// generation (PS2 import; run by ImportPS2Data once the topology is applied).
using System.Collections.Generic;
using System.Xml;
using ParametersManager.Valorizations.Parameters;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "PS2ImportConfigureDevices": given <c>{string}</c>, a PS2 configuration (see
    /// <see cref="PS2ImportSetTopologyService"/>), sets each listed parameter of the drive loaded in each slot. Answers
    /// <c>{bool}</c>; false for another text, a slot with no drive loaded, an unknown parameter or a value it does not take.
    /// </summary>
    public class PS2ImportConfigureDevicesService : DeviceServiceBase
    {
        /// <summary>Creates the service for the owning device.</summary>
        public PS2ImportConfigureDevicesService(IDeviceBrick device)
            : base("PS2ImportConfigureDevices", device)
        {
        }

        /// <summary>Sets the drives' parameters.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            XmlElement configuration = ReadArguments(arguments, "PS2Configuration");
            if (configuration == null)
            {
                return new object[] { false };
            }
            bool success = true;
            foreach (XmlElement drive in configuration.SelectNodes("Drive"))
            {
                IDeviceBrick device;
                Device.SubDevices.TryGetValue(drive.GetAttribute("slot"), out device);
                List<IParameter> parameters = device != null ? LoaderConfiguration.Parameters(device) : new List<IParameter>();
                success = success && device != null;
                foreach (XmlElement value in drive.SelectNodes("Parameter"))
                {
                    IParameter parameter = parameters.Find(p => p.Id == value.GetAttribute("id"));
                    success = parameter != null && LoaderConfiguration.SetValue(parameter, Device, value.GetAttribute("value")) && success;
                }
            }
            return new object[] { success };
        }
    }
}
