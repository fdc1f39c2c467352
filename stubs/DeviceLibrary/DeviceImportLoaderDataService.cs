// Stand-in for the device library's part of the loader configuration import: the brick's generic ImportDeviceLoaderData
// with the drive's own configuring of a configuration slot (registered for a drive in place of the brick's one).
using System.Collections.Generic;
using System.Xml;
using ParametersManager.Valorizations.Parameters;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Device;

namespace Devices.Services
{
    /// <summary>
    /// Service "ImportDeviceLoaderData" of a drive: configures the drive's parameters from each
    /// <c>&lt;ConfigurationSlot ConfigurationSlotID="1"&gt;&lt;CfgFile CfgFileID="1.i"&gt;&lt;Data&gt;hex&lt;/Data&gt;</c>
    /// of its part of a loader configuration file (see <see cref="LoaderConfiguration"/>).
    /// </summary>
    public class DeviceImportLoaderDataService : ImportDeviceLoaderData
    {
        private readonly IDeviceBrick device;

        /// <summary>Creates the service for the owning device.</summary>
        public DeviceImportLoaderDataService(DeviceBrick device)
            : base(device)
        {
            this.device = device;
        }

        /// <summary>
        /// Sets the parameter each file names to the file's value. False when the slot is not the drive's, a file names
        /// no parameter or its data is not hexadecimal text.
        /// </summary>
        protected override bool GetDataAndConfigureDevice(XmlReader reader)
        {
            bool ownSlot = reader.GetAttribute("ConfigurationSlotID") == LoaderConfiguration.SlotId;
            bool configured = ownSlot;
            List<IParameter> parameters = LoaderConfiguration.Parameters(device);
            XmlReader slot = reader.ReadSubtree();
            string fileId = null;
            while (slot.Read())
            {
                if (ownSlot && slot.NodeType == XmlNodeType.Element && slot.LocalName == "CfgFile")
                {
                    fileId = slot.GetAttribute("CfgFileID");
                }
                else if (ownSlot && slot.NodeType == XmlNodeType.Element && slot.LocalName == "Data")
                {
                    int index = LoaderConfiguration.Index(fileId);
                    string data = slot.ReadElementContentAsString().Trim();
                    string value = index >= 0 && index < parameters.Count ? LoaderConfiguration.Decode(data) : null;
                    configured = value != null && LoaderConfiguration.SetValue(parameters[index], device, value) && configured;
                }
            }
            return configured;
        }
    }
}
