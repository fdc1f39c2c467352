// Stand-in for the device library's service gathering the system's loader configuration (run by ExportLoaderData).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.System;

namespace Devices.Services
{
    /// <summary>
    /// Service "GetDataToExport": answers <c>{DeviceStructure}</c>, the system device with one sub-device per loaded drive
    /// (by slot). Each drive's part is what its "ExportDeviceLoaderData" writes, given the drive's type (Topology,
    /// current topology) as compatibility data; the system's compatibility data lists the drive types, comma-separated.
    /// </summary>
    public class GetDataToExportService : DeviceServiceBase
    {
        /// <summary>Creates the service for the owning device.</summary>
        public GetDataToExportService(IDeviceBrick device)
            : base("GetDataToExport", device)
        {
        }

        /// <summary>Gathers the drives' parts; the arguments are ignored.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            DeviceStructure system = new DeviceStructure();
            system.Slot = Device.SlotId ?? string.Empty;
            system.DeviceID = Device.DeviceId;
            List<string> types = new List<string>();
            foreach (KeyValuePair<string, IDeviceBrick> slot in Device.SubDevices.OrderBy(s => s.Key.Length).ThenBy(s => s.Key))
            {
                string type = TopologyData.Attribute(Device, "Current", slot.Key, "DeviceType").AsString();
                if (!types.Contains(type))
                {
                    types.Add(type);
                }
                system.SubDevices.Add(Export(slot.Value, type));
            }
            system.CompatibilityData = string.Join(",", types.ToArray());
            return new object[] { system };
        }

        private static DeviceStructure Export(IDeviceBrick device, string compatibilityData)
        {
            StringBuilder text = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            using (XmlWriter writer = XmlWriter.Create(text, settings))
            {
                device.ExecuteSynchronousDeviceService("ExportDeviceLoaderData", writer, compatibilityData);
            }
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(text.ToString());
            return Read(document.DocumentElement);
        }

        private static DeviceStructure Read(XmlElement element)
        {
            DeviceStructure device = new DeviceStructure();
            device.Slot = element.GetAttribute("DeviceSlot");
            device.DeviceID = element.GetAttribute("DeviceID");
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                if (child.Name == "DeviceCompatibilityData")
                {
                    device.CompatibilityData = child.InnerText;
                }
                else if (child.Name == "ConfigurationSlot")
                {
                    LoaderConfigWrapper configuration = new LoaderConfigWrapper();
                    configuration.ConfigName = child.GetAttribute("ConfigurationSlotID");
                    foreach (XmlElement file in child.SelectNodes("CfgFile"))
                    {
                        configuration.ConfigFiles.Add(file.GetAttribute("CfgFileID"), file.SelectSingleNode("Data").InnerText);
                    }
                    device.Configuration.Add(configuration);
                }
                else if (child.Name == "Device")
                {
                    device.SubDevices.Add(Read(child));
                }
            }
            return device;
        }
    }
}
