// Stand-in for the device library's service comparing the project of a system with the drives on the bus.
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Devices.Simulation;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "SystemOnlineCompare": compares each sub-device of the owning system with the drive answering in its slot
    /// on the working protocol. A persisted parameter of the device's parameters manager whose id the drive holds is
    /// compared by its value attribute. Answers <c>{bool identical, string xml}</c> with
    /// <c>&lt;SystemOnlineCompareRet identical&gt;&lt;Difference path project drive/&gt;*&lt;Missing slot in="bus|project"/&gt;*&lt;/SystemOnlineCompareRet&gt;</c>
    /// (Missing in="bus": no drive answers for a device of the project; in="project": a drive answers in a slot the project leaves empty).
    /// </summary>
    public class SystemOnlineCompareService : DeviceServiceBase
    {
        /// <summary>Creates the service for the owning device.</summary>
        public SystemOnlineCompareService(IDeviceBrick device)
            : base("SystemOnlineCompare", device)
        {
        }

        /// <summary>Compares the project with the drives; the arguments are ignored.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            Dictionary<int, SimulatedDrive> answering = TopologyDrives.Answering(Device);
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("SystemOnlineCompareRet");
            document.AppendChild(root);
            foreach (KeyValuePair<string, IDeviceBrick> subDevice in Device.SubDevices)
            {
                SimulatedDrive drive = TopologyDrives.DriveOf(subDevice.Value, answering);
                if (drive == null)
                {
                    AddMissing(root, subDevice.Key, "bus");
                    continue;
                }
                foreach (KeyValuePair<string, IParameter> parameter in InstanceData.PersistedParameters(subDevice.Value))
                {
                    Compare(root, subDevice.Value.DeviceId + "|" + parameter.Key, parameter.Value, drive);
                }
            }
            foreach (SimulatedDrive drive in answering.Values)
            {
                string slot = drive.Slot.ToString(CultureInfo.InvariantCulture);
                if (!Device.SubDevices.ContainsKey(slot))
                {
                    AddMissing(root, slot, "project");
                }
            }
            bool identical = !root.HasChildNodes;
            root.SetAttribute("identical", identical ? "true" : "false");
            return new object[] { identical, root.OuterXml };
        }

        private static void Compare(XmlElement root, string path, IParameter parameter, SimulatedDrive drive)
        {
            IAttribute value = InstanceData.ValueOf(parameter);
            string driveValue;
            if (value != null && drive.TryReadParameter(parameter.Id, out driveValue) && !InstanceData.SameValue(value.AsString(), driveValue))
            {
                XmlElement difference = (XmlElement)root.AppendChild(root.OwnerDocument.CreateElement("Difference"));
                difference.SetAttribute("path", path + "|PRM#" + parameter.Id + "|ATB#" + value.Id);
                difference.SetAttribute("project", value.AsString());
                difference.SetAttribute("drive", driveValue);
            }
        }

        private static void AddMissing(XmlElement root, string slot, string where)
        {
            XmlElement missing = (XmlElement)root.AppendChild(root.OwnerDocument.CreateElement("Missing"));
            missing.SetAttribute("slot", slot);
            missing.SetAttribute("in", where);
        }
    }
}
