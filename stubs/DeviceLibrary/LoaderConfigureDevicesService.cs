// Stand-in for the device library's service configuring the drives from a loader configuration file
// (run by ImportLoaderData once the topology is applied).
using System.Collections.Generic;
using System.IO;
using System.Xml;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.System;

namespace Devices.Services
{
    /// <summary>
    /// Service "LoaderConfigureDevices": given <c>{DeviceStructure}</c>, the system read from a loader configuration
    /// file, writes it back as loader XML (Device, DeviceCompatibilityData, ConfigurationSlot, CfgFile, Data) and has the
    /// system's "ImportDeviceLoaderData" hand each device its part. Answers that service's <c>{bool}</c>.
    /// </summary>
    public class LoaderConfigureDevicesService : DeviceServiceBase
    {
        /// <summary>Creates the service for the owning device.</summary>
        public LoaderConfigureDevicesService(IDeviceBrick device)
            : base("LoaderConfigureDevices", device)
        {
        }

        /// <summary>Configures the devices.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            DeviceStructure system = arguments != null && arguments.Length > 0 ? arguments[0] as DeviceStructure : null;
            if (system == null)
            {
                return new object[] { false };
            }
            using (XmlReader reader = XmlReader.Create(new StringReader(WriteXml(writer => Write(writer, system)))))
            {
                object[] result = Device.ExecuteSynchronousDeviceService("ImportDeviceLoaderData", reader);
                return new object[] { result != null && result.Length > 0 && true.Equals(result[0]) };
            }
        }

        private static void Write(XmlWriter writer, DeviceStructure device)
        {
            writer.WriteStartElement("Device");
            writer.WriteAttributeString("DeviceSlot", device.Slot);
            writer.WriteAttributeString("DeviceID", device.DeviceID);
            writer.WriteElementString("DeviceCompatibilityData", device.CompatibilityData);
            foreach (LoaderConfigWrapper configuration in device.Configuration)
            {
                writer.WriteStartElement("ConfigurationSlot");
                writer.WriteAttributeString("ConfigurationSlotID", configuration.ConfigName);
                foreach (KeyValuePair<string, string> file in configuration.ConfigFiles)
                {
                    writer.WriteStartElement("CfgFile");
                    writer.WriteAttributeString("CfgFileID", file.Key);
                    writer.WriteElementString("Data", file.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            foreach (DeviceStructure subDevice in device.SubDevices)
            {
                Write(writer, subDevice);
            }
            writer.WriteEndElement();
        }
    }
}
