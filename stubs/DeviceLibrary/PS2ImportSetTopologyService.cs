// Stand-in for the device library's service setting the topology of a configuration of the previous software
// generation (PS2 import; run by ImportPS2Data before it applies the topology).
using System.Collections.Generic;
using System.Xml;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "PS2ImportSetTopology": given <c>{string}</c>, a PS2 configuration
    /// <c>&lt;PS2Configuration&gt;&lt;Drive slot="1" type="RD100" name="Pump"&gt;&lt;Parameter id="ACC" value="4"/&gt;*&lt;/Drive&gt;*</c>,
    /// sets the temporary topology: each drive's slot gets its type and name, the other slots are emptied. Answers
    /// <c>{bool}</c>; false, and nothing set, for another text, a slot not in the topology or a type no device module loads.
    /// </summary>
    public class PS2ImportSetTopologyService : DeviceServiceBase
    {
        /// <summary>Creates the service for the owning device.</summary>
        public PS2ImportSetTopologyService(IDeviceBrick device)
            : base("PS2ImportSetTopology", device)
        {
        }

        /// <summary>Sets the temporary topology.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            XmlElement configuration = ReadArguments(arguments, "PS2Configuration");
            if (configuration == null)
            {
                return new object[] { false };
            }
            List<KeyValuePair<string, KeyValuePair<string, string>>> drives = new List<KeyValuePair<string, KeyValuePair<string, string>>>();
            foreach (XmlElement drive in configuration.SelectNodes("Drive"))
            {
                drives.Add(new KeyValuePair<string, KeyValuePair<string, string>>(drive.GetAttribute("slot"),
                    new KeyValuePair<string, string>(drive.GetAttribute("type"), drive.GetAttribute("name"))));
            }
            return new object[] { TopologyData.SetImported(Device, drives) };
        }
    }
}
