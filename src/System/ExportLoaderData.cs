/*
 * Builds a configuration export document from data supplied by the owning device. The device's
 * protocol id becomes the transfer-mode attribute of the root element. Its DeviceStructure tree is
 * then written recursively as nested Device elements, each holding compatibility data,
 * configuration slots and file entries. The Write helpers open elements that their callers close,
 * so they must run in the order WriteDeviceNode uses. LoaderConfigWrapper carries one
 * configuration's name and its map of file id to file content.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;
using Tools.Xml;

namespace RENLAVO.SysDev.System
{
    [DefaultService(true)]
    public class ExportLoaderData : SynchronousService
    {
        private const string _ServiceID = "ExportLoaderData";

        private const string _SubDevice_ExportLoaderData = "ExportDeviceLoaderData";
        private const string _Device_GetProtocolID = "LoaderGetProtocolID";
        private const string _GetExportData = "GetDataToExport";

        private readonly IDeviceBrick systemDevice;
        //File version format  (WriteConfigFileHeader)
        protected const string _XmlFormatVersion = "http://schemas.devicevendor.example/ML/configuration/1.0";
        protected const string _XmlFormatVersionNamespace = "n1";

        //File header format (WriteConfigFileHeader)
        private const string _SystemConfigFile = "SystemConfigurationFile";
        private const string _SystemConfigFileAttribute_TransferMode = "SystemCfgTransferMode";
        private const string _SystemConfigFileComment = "SystemConfigurationFilecomment";

        //Device Node format (WriteDeviceNode)
        private const string _DeviceNode = "Device";
        private const string _DeviceNodeAttribute_DeviceSlot = "DeviceSlot";
        private const string _DeviceNodeAttribute_DeviceID = "DeviceID";
        
        //CompatibilityData (WriteCompatibilityData)
        private const string _DeviceCompatibilityData = "DeviceCompatibilityData";

        //Config Slot (WriteConfigNode)
        private const string _DeviceConfigurationSlot = "ConfigurationSlot";
        private const string _DeviceConfigurationSlotAttribute_SlotID = "ConfigurationSlotID";

        //_ConfigFile (WriteFileNode)
        private const string _ConfigFile = "CfgFile";
        private const string _ConfigFileAttribute_DataSize = "DataSize";
        private const string _ConfigFileAttribute_FileID = "CfgFileID";
        private const string _ConfigFile_Data = "Data";

        /// <summary>
        /// The owner must implement both IServiceOwner and IDeviceBrick, or these casts throw
        /// InvalidCastException.
        /// </summary>
        public ExportLoaderData(IArchitectureElement serviceOwner) : base(_ServiceID, (IServiceOwner)serviceOwner)
        {
            systemDevice = (IDeviceBrick)serviceOwner;
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            bool success = true;
            StringBuilder output = new StringBuilder();
            XmlWriter endWriter = Writing.CreateXmlWriter(true, true, output);

            // Element 0 of the protocol-id reply becomes the SystemCfgTransferMode attribute; a
            // non-string value becomes null through the as-cast.
            object[] res = systemDevice.ExecuteSynchronousDeviceService(_Device_GetProtocolID);
            // write the beginning of configuration file
            WriteConfigFileHeader(endWriter, _XmlFormatVersion, res[0] as string);

            // recovering data tree
            object[] exportData = systemDevice.ExecuteSynchronousDeviceService(_GetExportData);
            // The tree must arrive as element 0 of the GetDataToExport reply; any other type there
            // makes this cast throw.
            DeviceStructure ds = (DeviceStructure)exportData[0];

            WriteDeviceNode(endWriter, _XmlFormatVersion, ds);

            // The root element opened by WriteConfigFileHeader is still open here; no
            // WriteEndElement for it appears in this class.
            Writing.CloseBuffer(endWriter);

            // success is never changed from true, so callers always receive {true, xml}.
            return new object[] { success, output.ToString() };
        }

        #region Export write functions

        /// <summary>
        /// Must be the first write on a fresh writer, because WriteStartDocument is only valid
        /// before any other content. It opens the n1-prefixed SystemConfigurationFile root without
        /// closing it, so every Device element written afterwards nests inside it. The
        /// schemaLocation value pairs the format namespace with LoaderConfig.xsd.
        /// </summary>
        protected void WriteConfigFileHeader(XmlWriter writer, string version, string transfertMode)
        {
            writer.WriteStartDocument();
            writer.WriteStartElement(_XmlFormatVersionNamespace, _SystemConfigFile, _XmlFormatVersion);

            writer.WriteAttributeString(_SystemConfigFileAttribute_TransferMode, transfertMode);

            writer.WriteAttributeString("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://schemas.devicevendor.example/ML/configuration/1.0 LoaderConfig.xsd");
        }

        /// <summary>
        /// Writes the comment as a SystemConfigurationFilecomment element under whatever element is
        /// currently open, whichever version is passed.
        /// </summary>
        protected void WriteConfigFileComment(XmlWriter writer, string version, string comment)
        {
            if (version == _XmlFormatVersion)
            {
                writer.WriteElementString(_SystemConfigFileComment, comment);
            }
            else
            {
                writer.WriteElementString(_SystemConfigFileComment, comment);
            }
        }

        /// <summary>
        /// Each call ends exactly the Device element it starts, and the loop ends each
        /// ConfigurationSlot it opens, so nesting stays balanced at any depth. For example, a
        /// device with one configuration of two files and one sub-device gives
        /// Device(DeviceCompatibilityData, ConfigurationSlot(CfgFile, CfgFile), Device(...)). The
        /// version argument is not passed on; each helper gets the fixed format constant.
        /// </summary>
        protected void WriteDeviceNode(XmlWriter writer, string version, DeviceStructure ds)
        {
            StartWritingDeviceNode(writer, _XmlFormatVersion, ds);
            WriteCompatibilityData(writer, _XmlFormatVersion, ds.CompatibilityData);
            foreach (LoaderConfigWrapper lc in ds.Configuration)
            {
                StartWritingConfigNode(writer, _XmlFormatVersion, lc.ConfigName);
                foreach (var item in lc.ConfigFiles)
                {
                    // Key is the file id and Value is the file content; files are written in the
                    // dictionary's enumeration order.
                    WriteFileNode(writer, _XmlFormatVersion, item.Key, item.Value);
                }
                writer.WriteEndElement();
            }
            foreach (DeviceStructure subDevice in ds.SubDevices)
            {
                WriteDeviceNode(writer, _XmlFormatVersion, subDevice);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Leaves the Device element open for WriteDeviceNode to fill and close.
        /// </summary>
        protected void StartWritingDeviceNode(XmlWriter writer, string version, DeviceStructure ds)
        {
            writer.WriteStartElement(_DeviceNode);
            writer.WriteAttributeString(_DeviceNodeAttribute_DeviceSlot, ds.Slot);
            writer.WriteAttributeString(_DeviceNodeAttribute_DeviceID, ds.DeviceID);
        }

        protected void WriteCompatibilityData(XmlWriter writer, string version, string compatData)
        {
            writer.WriteElementString(_DeviceCompatibilityData, compatData);
        }

        /// <summary>
        /// Leaves the ConfigurationSlot element open; the caller writes its CfgFile children and
        /// then ends it.
        /// </summary>
        protected void StartWritingConfigNode(XmlWriter writer, string version, string confId)
        {
            writer.WriteStartElement(_DeviceConfigurationSlot);
            writer.WriteAttributeString(_DeviceConfigurationSlotAttribute_SlotID, confId);
        }

        protected void WriteFileNode(XmlWriter writer, string version, string fileId, string fileData)
        {
            writer.WriteStartElement(_ConfigFile);
            // DataSize is the string's Length in UTF-16 characters, not an encoded byte count:
            // data "A1B2" gives DataSize="4".
            writer.WriteAttributeString(_ConfigFileAttribute_DataSize, fileData.Length.ToString());
            writer.WriteAttributeString(_ConfigFileAttribute_FileID, fileId);
            writer.WriteElementString(_ConfigFile_Data, fileData);
            writer.WriteEndElement();
        }
        #endregion
    }
    /// <summary>
    /// The name starts empty and the file map starts empty but non-null; the setters accept any
    /// replacement.
    /// </summary>
    public class LoaderConfigWrapper
    {
        private string configName = "";
        private Dictionary<string, string> configFiles = new Dictionary<string, string>();
        public string ConfigName { get => configName; set => configName = value; }
        public Dictionary<string, string> ConfigFiles { get => configFiles; set => configFiles = value; }
    }
}
