/*
 * Imports a loader configuration file. It reads a device tree and its configuration files from the
 * XML, checks compatibility, and then applies topology and device configuration through other
 * synchronous device services. DoExecute prepares the topology for editing and then reads the
 * format version and the device tree from one forward-only reader. If compatibility is not
 * rejected, it sets the topology, applies it and configures the devices, stopping at the first
 * step that fails. DeviceStructure is the recursive tree produced by ParseDeviceNode, and HexaTool
 * converts between hex strings and byte arrays.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Globalization;
using System.Xml;
using System;
using System.IO;
using System.Xml.XPath;
using System.Text;
using RENLAVO.SysDev.Device;
using RENLAVO.SysDev.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute (true)]
    public class ImportLoaderData : SynchronousService
    {
        private const string _CheckCompatibilityData = "CheckCompatibilityData";
        private const string _LoaderConfigureDevices = "LoaderConfigureDevices";
        private const string _LoaderSetTopology = "LoaderSetTopology";

        /// <summary>
        /// Public id under which this service is registered. Import calls it by this same name.
        /// </summary>
        public const string _ServiceId = "ImportLoaderData";

        private const string _TopologyModel = "MDL#Topology|CFG#Drive_Temp";

        private readonly SystemDeviceBrick systemDevice = null;

        private const string _ConfigFile = "CfgFile";
        private const string _ConfigFile_Data = "Data";
        private const string _ConfigFileAttribute_FileID = "CfgFileID";
        private const string _DeviceCompatibilityData = "DeviceCompatibilityData";
        private const string _DeviceConfigurationSlot = "ConfigurationSlot";
        private const string _DeviceConfigurationSlotAttribute_SlotID = "ConfigurationSlotID";
        private const string _DeviceNode = "Device";
        private const string _DeviceNodeAttribute_DeviceID = "DeviceID";
        private const string _DeviceNodeAttribute_DeviceSlot = "DeviceSlot";
        private const string _SystemConfigFile = "SystemConfigurationFile";

        //------------------------------------------------------
        #region Parameters & members

        protected const string _XmlFormatVersion = "http://schemas.vendor.example/ML/configuration/1.0";
        protected const string _XmlFormatVersionNamespace = "n1";

        #endregion

        public ImportLoaderData(SystemDeviceBrick serviceOwner) : base(_ServiceId, serviceOwner)
        {
            systemDevice = serviceOwner;
        }
       
        /// <summary>
        /// Each step runs only if the previous one succeeded. The result is a single boolean.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            bool success = true;
            // The first argument must be the loader XML as a string. The same reader is shared by
            // the version scan and the tree parse that follows.
            XmlReader reader = XmlReader.Create(new StringReader(arguments[0] as string));
            DeviceStructure data = null;
            string configFileVersion;

            // Called before anything is parsed, even when a later step fails.
            systemDevice.PrepareForEditTopology(true);

            // Moves the reader forward to the SystemConfigurationFile start element, so the tree
            // parse continues from the node after it.
            configFileVersion = GetLoaderConfigFileVersion(reader);

            data = GetConfigDataFromLoaderFile(reader, configFileVersion);

            // Only the Rejected result stops the import. Any other compatibility result lets it
            // continue.
            if (CheckCompatibilityData(data) == CompatibilityTestResult.Rejected)
            {
                success = false;
            }

            if (success)
            {
                success = SetTopologyPM(data);
            }

            if (success)
            {
                // The topology is applied before the device configuration service runs.
                systemDevice.ApplyTopology(true);

                // The configuration service receives the whole parsed tree and returns its success
                // as the first result.
                success = (bool)systemDevice.ExecuteSynchronousDeviceService(_LoaderConfigureDevices, data)[0];
            }

            return new object[] { success };
        }

        /// <summary>
        /// Normalizes each dot-separated numeric part by parsing it and printing it again. For
        /// example, 01.002.3 becomes 1.2.3. A part that is not an integer makes int.Parse throw.
        /// </summary>
        private static string parseFileID(string fileID)
        {
            StringBuilder strBuild = new StringBuilder();
            string[] numbers = fileID.Split('.');
            for(int i = 0; i < numbers.Length; i++)
            {
                strBuild.Append(int.Parse(numbers[i]).ToString());
                if(i < numbers.Length - 1)
                    strBuild.Append(".");
            }
            return strBuild.ToString();
        }

        /// <summary>
        /// Returns n1 once a SystemConfigurationFile start element is found. It returns an empty
        /// string if the reader reaches the end without one.
        /// </summary>
        public string GetLoaderConfigFileVersion(XmlReader reader)
        {
            string version = "";
            while (reader.Read())
            {
                if (reader.IsStartElement() && reader.LocalName == _SystemConfigFile)
                {
                    version = _XmlFormatVersionNamespace;
                    if (String.IsNullOrEmpty(reader.GetAttribute("n1:xmlns")))
                    {
                        break;
                    }
                    version = _XmlFormatVersionNamespace;
                    break;
                }
            }

            return version;
        }

        public DeviceStructure GetConfigDataFromLoaderFile(XmlReader reader, string version)
        {
            return ParseDeviceNode(reader, version);
        }

        /// <summary>
        /// Reads until the end of the given reader. The first Device element fills this node's slot
        /// and id. Each later Device is parsed recursively from its own subtree and added to
        /// SubDevices.
        /// </summary>
        public DeviceStructure ParseDeviceNode(XmlReader reader, string version)
        {
            DeviceStructure thisDevice = new DeviceStructure();
            LoaderConfigWrapper currentConfig = null;
            bool deviceNodeCreated = false;
            
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.LocalName)
                    {
                        case _DeviceNode:
                            if (deviceNodeCreated) {
                                // ReadSubtree limits the nested call to this Device element. The
                                // nested call's first Device is this element itself, so it fills
                                // that child's own slot and id.
                                thisDevice.SubDevices.Add(ParseDeviceNode(reader.ReadSubtree(), version));
                            } else {
                                deviceNodeCreated = true;
                                thisDevice.Slot = reader.GetAttribute(_DeviceNodeAttribute_DeviceSlot);
                                thisDevice.DeviceID = reader.GetAttribute(_DeviceNodeAttribute_DeviceID);
                            }
                            break;
                        case _DeviceCompatibilityData:
                            // Moves to the node just inside DeviceCompatibilityData and keeps its
                            // value with surrounding whitespace trimmed.
                            reader.Read();
                            thisDevice.CompatibilityData = reader.Value.Trim();
                            break;
                        case _DeviceConfigurationSlot:
                            // Becomes the current slot. The CfgFile elements that follow are
                            // attached to it until the next ConfigurationSlot.
                            currentConfig = new LoaderConfigWrapper();
                            thisDevice.Configuration.Add(currentConfig);
                            currentConfig.ConfigName = reader.GetAttribute(_DeviceConfigurationSlotAttribute_SlotID);
                            break;
                        case _ConfigFile:
                            // The file id is normalized by parseFileID, so 01.2 and 1.2 give the
                            // same key.
                            string configFileID = parseFileID(reader.GetAttribute(_ConfigFileAttribute_FileID));
                            string configFileValue = "";
                            // Lire le sous-arbre courant
                            XmlReader dataReader = reader.ReadSubtree();
                            while (dataReader.Read())
                            {
                                // Reads the whole CfgFile subtree. When there are several Data
                                // elements, the last one's trimmed text is kept.
                                if ((dataReader.IsStartElement()) && (dataReader.LocalName == _ConfigFile_Data))
                                {
                                    dataReader.Read();
                                    configFileValue = dataReader.Value.Trim();
                                }
                            }
                            // A CfgFile that appears before any ConfigurationSlot is dropped.
                            if (currentConfig != null)
                            {
                                currentConfig.ConfigFiles.Add(configFileID, configFileValue);
                            }
                            break;
                    }
                }
            }
            return thisDevice;
        }

        
        public CompatibilityTestResult CheckCompatibilityData(DeviceStructure data)
        {
            // The compatibility text of the root device is sent to the check service. Its first
            // result is cast to CompatibilityTestResult.
            return (CompatibilityTestResult)systemDevice.ExecuteSynchronousDeviceService(_CheckCompatibilityData, data.CompatibilityData)[0];
        }

        public bool SetTopologyPM(DeviceStructure data)
        {
            return (bool)systemDevice.ExecuteSynchronousDeviceService(_LoaderSetTopology, data)[0];
        }
    }

    /// <summary>
    /// One device node of the loader tree: slot, id, compatibility text, configuration slots and
    /// child devices. Strings start empty and lists start empty rather than null.
    /// </summary>
    public class DeviceStructure
    {
        private string compatData = "";
        private List<LoaderConfigWrapper> deviceConfiguration = new List<LoaderConfigWrapper>();
        private string deviceID = "";
        private string slot = "";
        private List<DeviceStructure> subDevices = new List<DeviceStructure>();

        public string Slot
        {
            get { return this.slot; }
            set
            {
                this.slot = value;
            }
        }

        public string DeviceID
        {
            get { return this.deviceID; }
            set
            {
                this.deviceID = value;
            }
        }

        public string CompatibilityData
        {
            get { return this.compatData; }
            set
            {
                this.compatData = value;
            }
        }

        public List<LoaderConfigWrapper> Configuration
        {
            get { return this.deviceConfiguration; }
            set
            {
                this.deviceConfiguration = value;
            }
        }

        public List<DeviceStructure> SubDevices
        {
            get { return this.subDevices; }
            set
            {
                this.subDevices = value;
            }
        }
    }

    /// <summary>
    /// For example, HexaStringToByteArray turns 0A1F into the bytes 0x0A and 0x1F. With an odd
    /// length, the last character is ignored, because nbValue is the length divided by 2.
    /// </summary>
    public static class HexaTool
    {
        public static byte[] HexaStringToByteArray(string hexaString)
        {
            int nbValue =  hexaString.Length / 2;
            byte[] result = new byte[nbValue];
            for (int i = 0; i < nbValue; i++)
            {
                result[i] = byte.Parse(hexaString.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier);
            }

            return result;
        }
        
        public static string ByteArrayToHexaString(byte[] byteArray)
        {
            string result = "";
            byte[] b = new byte[1];
         
            int nb = byteArray.Length;
            for (int i = 0; i < nb; i++)
            {
                b[0] = byteArray[i];
                // BitConverter.ToString on a one-byte array gives two uppercase hex digits with no
                // separator, so the bytes 0x0A and 0x1F give 0A1F.
                result += BitConverter.ToString(b);
            }
            return result;
        }

       
    }

}
