using System.Xml;
using ArchitectureLayer.Services;
using ParametersManager.Valorizations.Configurations;

namespace RENLAVO.SysDev.System
{
    /// <summary>
    /// The system device's reading of the physical topology: the identity of each drive answering through the
    /// protocols manager is written into the slot of the temporary topology (System_Temp) that has its slot number;
    /// the slots no drive answers for are emptied.
    /// </summary>
    public class SystemUpdateTopologyFromPhysical : UpdateTopologyFromPhysical
    {
        private const string DEVICES_IDENTIFICATION_SERVICE_ID = "GetDevicesIdentification";

        public SystemUpdateTopologyFromPhysical(IServiceOwner serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
        }

        public override bool UpdateTopologyData(object[] updateTopoArguments)
        {
            // The ports are linked after Loading, where this service is created: read them from the system device
            object[] identification = systemDevice.protocolsManager.ExecuteCommunicationService(DEVICES_IDENTIFICATION_SERVICE_ID);
            // With no answer from the identification service, nothing in System_Temp is changed
            // and the caller sees a failure.
            if (identification == null || identification.Length == 0)
            {
                return false;
            }
            XmlDocument devices = new XmlDocument();
            // No external resources are resolved while parsing the identification XML.
            devices.XmlResolver = null;
            // Only the first returned element is used. It must be a string holding a Devices
            // document, otherwise the cast or the parse throws.
            devices.LoadXml((string)identification[0]);

            IConfiguration temporaryConfiguration = systemDevice.ParametersManager.GetModel("Topology").GetConfiguration("System_Temp");
            foreach (IConfiguration slotConfiguration in temporaryConfiguration.GetSubConfigurations())
            {
                // Temporary slot ids carry a "_Temp" suffix that the device list does not use, so
                // "3_Temp" is looked up as slot "3".
                string slotId = slotConfiguration.Id.Replace("_Temp", string.Empty);
                // When several Device elements share a slot number, only the first one is used.
                XmlElement device = devices.SelectSingleNode("/Devices/Device[@slot='" + slotId + "']") as XmlElement;
                string slotPath = "MDL#Topology|CFG#System_Temp|CFG#" + slotConfiguration.Id;
                // A slot with no answering device gets empty type and name strings, which marks it
                // as free. A missing type or name attribute on a Device element also gives an
                // empty string.
                systemDevice.ParametersManager.GetAttribute(slotPath + "|PRM#DeviceType|ATB#value")
                    .ChangeFromString(this, device != null ? device.GetAttribute("type") : string.Empty);
                systemDevice.ParametersManager.GetAttribute(slotPath + "|PRM#DeviceName|ATB#value")
                    .ChangeFromString(this, device != null ? device.GetAttribute("name") : string.Empty);
            }
            return true;
        }
    }
}
