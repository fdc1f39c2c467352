// Stand-in for the device library's bus scan services: the drives that answer on the working protocol.
using System.Globalization;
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
        /// <summary>Creates the scan of the addresses [firstAddress, lastAddress].</summary>
        protected BusScanService(string serviceId, IDeviceBrick device, int firstAddress, int lastAddress)
            : base(serviceId, device, firstAddress, lastAddress)
        {
        }

        /// <summary>Scans the bus; the arguments are ignored.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            return new object[] { WriteXml(writer =>
            {
                writer.WriteStartElement(Id + "Ret");
                writer.WriteAttributeString("protocol", WorkingProtocol);
                foreach (SimulatedDrive drive in AnsweringDrives())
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
            }) };
        }
    }
}
