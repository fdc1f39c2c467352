// Stand-in for the device library's parameter access services: read and write parameters of one drive on the bus.
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Devices.Simulation;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Reads and writes parameters of the drive at a bus address, on the working protocol. Argument:
    /// <c>&lt;{id}Args address="1"&gt;&lt;Parameter id="ACC"/&gt;&lt;Parameter id="DEC" value="2.5"/&gt;&lt;/{id}Args&gt;</c>
    /// (a value writes, no value reads). Answer: <c>&lt;{id}Ret address success&gt;&lt;Parameter id value|failed="true"/&gt;*</c>;
    /// success is false when the address is outside the protocol's range, no drive answers there or a parameter failed.
    /// </summary>
    public abstract class ParameterAccessService : DeviceServiceBase
    {
        /// <summary>Creates the access to the drives at the addresses [firstAddress, lastAddress].</summary>
        protected ParameterAccessService(string serviceId, IDeviceBrick device, int firstAddress, int lastAddress)
            : base(serviceId, device, firstAddress, lastAddress)
        {
        }

        /// <summary>Reads and writes the parameters the argument lists.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            XmlElement args = ReadArguments(arguments, Id + "Args");
            int address;
            SimulatedDrive drive = null;
            if (args != null && int.TryParse(args.GetAttribute("address"), NumberStyles.Integer, CultureInfo.InvariantCulture, out address))
            {
                foreach (SimulatedDrive candidate in AnsweringDrives())
                {
                    if (candidate.Address == address)
                    {
                        drive = candidate;
                        break;
                    }
                }
            }

            bool success = drive != null;
            List<KeyValuePair<string, string>> results = new List<KeyValuePair<string, string>>();
            if (drive != null)
            {
                foreach (XmlElement parameter in args.SelectNodes("Parameter[@id]"))
                {
                    string id = parameter.GetAttribute("id");
                    string value = null;
                    bool done = (!parameter.HasAttribute("value") || drive.WriteParameter(id, parameter.GetAttribute("value")))
                        && drive.TryReadParameter(id, out value);
                    success = success && done;
                    results.Add(new KeyValuePair<string, string>(id, done ? value : null));
                }
            }

            return new object[] { WriteXml(writer =>
            {
                writer.WriteStartElement(Id + "Ret");
                writer.WriteAttributeString("address", args != null ? args.GetAttribute("address") : string.Empty);
                writer.WriteAttributeString("success", success ? "true" : "false");
                foreach (KeyValuePair<string, string> result in results)
                {
                    writer.WriteStartElement("Parameter");
                    writer.WriteAttributeString("id", result.Key);
                    writer.WriteAttributeString(result.Value != null ? "value" : "failed", result.Value ?? "true");
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }) };
        }
    }
}
