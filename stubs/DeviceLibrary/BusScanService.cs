// Stand-in for the device library's bus scan services: the drives that answer on the working protocol.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using Devices.Simulation;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Scans the addresses a protocol allows and answers <c>&lt;{id}Ret protocol="…"&gt;&lt;Device address slot type name
    /// version/&gt;*&lt;/{id}Ret&gt;</c>: one element per drive that answers on the working protocol, ordered by slot.
    /// </summary>
    public abstract class BusScanService : DeviceServiceBase
    {
        private readonly int firstAddress;
        private readonly int lastAddress;

        /// <summary>Creates the scan of the addresses [firstAddress, lastAddress].</summary>
        protected BusScanService(string serviceId, IDeviceBrick device, int firstAddress, int lastAddress)
            : base(serviceId, device)
        {
            this.firstAddress = firstAddress;
            this.lastAddress = lastAddress;
        }

        /// <summary>Scans the bus; the arguments are ignored.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            StringBuilder buffer = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(buffer, settings))
            {
                writer.WriteStartElement(Id + "Ret");
                writer.WriteAttributeString("protocol", WorkingProtocol);
                foreach (SimulatedDrive drive in AnsweringDrives(firstAddress, lastAddress))
                {
                    writer.WriteStartElement("Device");
                    writer.WriteAttributeString("address", drive.Address.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("slot", drive.Slot.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("type", drive.DeviceType);
                    writer.WriteAttributeString("name", drive.Name);
                    writer.WriteAttributeString("version", drive.Version);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            return new object[] { buffer.ToString() };
        }
    }
}
