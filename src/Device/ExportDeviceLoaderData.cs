/*
 * Serializes a device's loader configuration to XML through a caller-supplied writer, then runs
 * the same export on every sub-device so that their output nests inside this device's element.
 * DoExecute opens a Device element whose ID and slot come from the identification service, and
 * writes the compatibility text. It then writes one ConfigurationSlot per configuration returned
 * by the configuration service, each holding one CfgFile per file. The Start helpers leave their
 * element open, so DoExecute must issue the matching WriteEndElement calls in that order. The
 * boolean result turns false only when a sub-device reports failure.
 */
using System.Text;
using System.Xml;

using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

using RENLAVO.SysDev.Architecture;
using System.Collections.Generic;
using RENLAVO.SysDev.System;

namespace RENLAVO.SysDev.Device
{
    /// <summary>
    /// Implementation of the service to execute the IDeviceService generic save device configuration
    /// </summary>
    [DefaultService((true))]
    public class ExportDeviceLoaderData : SynchronousService
    {
        /// <summary>
        /// Used both to register this service and to call the export on each sub-device, so the
        /// recursion relies on every sub-device answering to this same id.
        /// </summary>
        private const string _ServiceId = "ExportDeviceLoaderData";
        private const string _ServiceId_GetDeviceConfiguration = "LoaderGetDeviceConfiguration";
        private const string _ServiceId_GetDeviceIdentification = "LoaderGetDeviceIdentification";

        /// <summary>
        /// Passed as the version argument to each writing helper.
        /// </summary>
        protected const string _XmlFormatVersion = "http://schemas.vendor.example/ML/configuration/1.0";
        protected const string _XmlFormatVersionNamespace = "V1";

        #region Constants declaration

        private const string _DeviceNode = "Device";

        private const string _DeviceNodeAttribute_DeviceSlot = "DeviceSlot";

        private const string _DeviceNodeAttribute_DeviceID = "DeviceID";

        private const string _DeviceCompatibilityData = "DeviceCompatibilityData";

        private const string _DeviceConfigurationSlot = "ConfigurationSlot";

        private const string _DeviceConfigurationSlotAttribute_SlotID = "ConfigurationSlotID";

        private const string _ConfigFile = "CfgFile";

        private const string _ConfigFileAttribute_DataSize = "DataSize";

        private const string _ConfigFileAttribute_FileID = "CfgFileID";

        private const string _ConfigFile_Data = "Data";

        #endregion

        private IDeviceBrick deviceBrick;

        public ExportDeviceLoaderData(IArchitectureElement serviceOwner)
            : base(_ServiceId, (IServiceOwner)serviceOwner)
        {
            this.deviceBrick = ((IDeviceBrick)serviceOwner);
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            // Arguments are [0] an open XmlWriter positioned where the Device element should
            // start, and [1] the compatibility text, which is handed unchanged to sub-devices.
            XmlWriter writer = ((XmlWriter)arguments[0]);

            bool exportResult = true;

            string compatibilityData = (string)arguments[1];

            // The configuration service must return the list as its first result element,
            // otherwise this cast throws.
            List<LoaderConfigWrapper> deviceConfigs = (List<LoaderConfigWrapper>)deviceBrick.ExecuteSynchronousDeviceService(_ServiceId_GetDeviceConfiguration)[0];

            // Leaves Device open; the WriteEndElement after the sub-device loop closes it, so
            // sub-device exports land inside it.
            StartWritingDeviceNode(writer, _XmlFormatVersion);
            {
                WriteCompatibilityData(writer, _XmlFormatVersion, compatibilityData);

                foreach (LoaderConfigWrapper config in deviceConfigs)
                {
                    StartWritingConfigNode(writer, _XmlFormatVersion, config.ConfigName);
                    {
                        foreach (KeyValuePair<string, string> fileData in config.ConfigFiles)
                        {
                            WriteFileNode(writer, _XmlFormatVersion, fileData.Key, fileData.Value);
                        }
                    }
                    writer.WriteEndElement();
                }

                foreach (IDeviceBrick subDevice in deviceBrick.SubDevices.Values)
                {
                    // Same writer and compatibility text, so the sub-device writes its own Device
                    // element nested in this one.
                    object[] result = subDevice.ExecuteSynchronousDeviceService(_ServiceId, writer, compatibilityData);
                    // The call above runs for every sub-device whatever the earlier outcome; this
                    // line only accumulates, so a single false makes the whole export false.
                    exportResult = exportResult && ((bool)result[0]);
                }
            }
            writer.WriteEndElement();
            return new object[] { exportResult };
        }

        /// <summary>
        /// Opens the Device element and sets DeviceID and DeviceSlot from results [0] and [1] of
        /// the identification service; the caller must close the element.
        /// </summary>
        protected void StartWritingDeviceNode(XmlWriter writer, string version)
        {
            writer.WriteStartElement(_DeviceNode);
            {
                //write device ID and device SLOT
                object[] data = deviceBrick.ExecuteSynchronousDeviceService(_ServiceId_GetDeviceIdentification);
                writer.WriteAttributeString(_DeviceNodeAttribute_DeviceID, ((string)data[0]));
                writer.WriteAttributeString(_DeviceNodeAttribute_DeviceSlot, ((string)data[1]));
            }
        }

        protected void WriteCompatibilityData(XmlWriter writer, string version, string compatData)
        {
            writer.WriteElementString(_DeviceCompatibilityData, compatData);
        }

        /// <summary>
        /// Opens a ConfigurationSlot element tagged with the configuration name; the caller closes
        /// it after the files are written.
        /// </summary>
        protected void StartWritingConfigNode(XmlWriter writer, string version, string confId)
        {
            writer.WriteStartElement(_DeviceConfigurationSlot);
            {
                writer.WriteAttributeString(_DeviceConfigurationSlotAttribute_SlotID, confId);
            }
        }

        /// <summary>
        /// Writes one CfgFile element that carries the file content in a Data child and its length
        /// in a DataSize attribute.
        /// </summary>
        protected void WriteFileNode(XmlWriter writer, string version, string fileId, string fileData)
        {
            //split file id
            string[] splittedId = fileId.Split(new char[] { '.' });
            StringBuilder newId = new StringBuilder();
            for (int i = 0; i < splittedId.Length; i++)
            {
                // Each dot-separated part is parsed as an integer and padded to three digits, so
                // "1.2.30" becomes "001.002.030". A part above 999 keeps all its digits, and an
                // empty or non-numeric part makes int.Parse throw FormatException.
                newId.Append(int.Parse(splittedId[i]).ToString("000"));
                if (i < (splittedId.Length - 1))
                {
                    newId.Append(".");
                }
            }

            writer.WriteStartElement(_ConfigFile);
            {
                writer.WriteAttributeString(_ConfigFileAttribute_FileID, newId.ToString());
                // DataSize is the string's character count, not a byte count in any encoding.
                writer.WriteAttributeString(_ConfigFileAttribute_DataSize, fileData.Length.ToString());
                writer.WriteElementString(_ConfigFile_Data, fileData);
            }
            writer.WriteEndElement();
        }
    }
}
