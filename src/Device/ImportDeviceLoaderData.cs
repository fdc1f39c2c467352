/*
 * Reads an exported device configuration from an XML reader and passes each part to the device it
 * belongs to. DoExecute walks the whole stream. The first non-empty Device element that matches no
 * sub-device is taken as this device, so its ConfigurationSlot elements reach
 * GetDataAndConfigureDevice. A Device element that matches a sub-device by ID and slot goes, as a
 * subtree reader, to the same import service on that sub-device. Later unmatched Device elements
 * are skipped. The base GetDataAndConfigureDevice accepts every slot; a derived class can override
 * it to apply the data.
 */
using System.Xml;

using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.System;

namespace RENLAVO.SysDev.Device
{
    /// <summary>
    /// Implementation of the service to execute the IDeviceService generic load device configuration
    /// </summary>
    [DefaultService((true))]
    public class ImportDeviceLoaderData : SynchronousService
    {
        #region Constants declaration

        /// <summary>
        /// Also used to call the import on sub-devices, so delegation reaches whatever service they
        /// register under this id.
        /// </summary>
        public const string _ServiceId = "ImportDeviceLoaderData";

        private const string _SystemConfigFile = "SystemConfigurationFile";

        private const string _SystemConfigFileAttribute_TransferMode = "SystemCfgTransferMode";

        private const string _SystemConfigFileAttribute_ProductFamilly = "SystemCfgProductID";

        private const string _SystemConfigFileComment = "SystemConfigurationFilecomment";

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

        public ImportDeviceLoaderData(IArchitectureElement serviceOwner)
            : base(_ServiceId, (IServiceOwner)serviceOwner)
        {
            this.deviceBrick = ((IDeviceBrick)serviceOwner);
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            // Argument [0] is the XmlReader; the loop below consumes it to its end.
            XmlReader reader = ((XmlReader)arguments[0]);

            bool importResult = true;
            // Becomes true at the first non-empty Device element; until then an unmatched Device
            // is treated as this device rather than skipped.
            bool deviceNodeRead = false;

            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    //read a device define in the import file device
                    if (reader.Name == _DeviceNode && !reader.IsEmptyElement)
                    {
                        // Null means no sub-device has this element's DeviceID and DeviceSlot.
                        IDeviceBrick currentDevice = findDeviceToConfigure(reader);
                        if (currentDevice != null)
                        {
                            // The sub-device reads only this Device subtree. Because &&
                            // short-circuits, no further sub-device import runs once importResult
                            // is false.
                            importResult = importResult && CallImportDeviceLoaderDataOnSubDevice(currentDevice, reader.ReadSubtree());
                        }
                        else if (deviceNodeRead)
                        {
                            //skip a device that is neither this one nor one of its sub-devices
                            reader.ReadSubtree().Close();
                        }
                        // Also set after a matched sub-device, so any unmatched Device element
                        // that comes later is skipped.
                        deviceNodeRead = true;
                    }
                    else if (reader.Name == _DeviceConfigurationSlot && !reader.IsEmptyElement)
                    {
                        // The reader is still on the ConfigurationSlot start element when passed;
                        // as above, && skips the call once an earlier step has failed.
                        importResult = importResult && GetDataAndConfigureDevice(reader);
                    }
                }
            }
            return new object[] { importResult };
        }

        private bool CallImportDeviceLoaderDataOnSubDevice(IDeviceBrick deviceBrick, params object[] arguments)
        {
            return ((bool)deviceBrick.ExecuteSynchronousDeviceService(_ServiceId, arguments)[0]);
        }

        /// <summary>
        /// Returns the first sub-device whose DeviceId and SlotId equal the attributes by ordinal
        /// string comparison. A missing attribute yields null, which matches only a null id or
        /// slot.
        /// </summary>
        private IDeviceBrick findDeviceToConfigure(XmlReader reader)
        {
            IDeviceBrick deviceToConfigure = null;
            string id = reader.GetAttribute(_DeviceNodeAttribute_DeviceID);
            string slot = reader.GetAttribute(_DeviceNodeAttribute_DeviceSlot);

            foreach (IDeviceBrick subDevice in deviceBrick.SubDevices.Values)
            {
                if ((subDevice.DeviceId == id) && (subDevice.SlotId == slot))
                {
                    deviceToConfigure = subDevice;
                    break;
                }
            }
            return deviceToConfigure;
        }

        /// <summary>
        /// Hook for reading one ConfigurationSlot; this base version reads nothing and reports
        /// success.
        /// </summary>
        protected virtual bool GetDataAndConfigureDevice(XmlReader reader)
        {
            return true;
        }
    }
}
