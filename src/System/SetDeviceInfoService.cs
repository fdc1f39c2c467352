/*
 * Accepts device information as attributes of a SetDeviceInfoArgs element. Name is required, while
 * vendor, version, date and descriptor are optional. Decoding fills a five-slot array in that
 * order, with null for each absent optional attribute, but ExecuteService ignores it and returns
 * true. The reply is a SetDeviceInfoRet element with an XML declaration. Its accepted attribute is
 * "true" when name exists and "false" when name is missing, because decoding then returns null and
 * the base pipeline encodes false.
 */
using System;
using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;
using System.Xml;
using System.Globalization;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute]
    class SetDeviceInfoService : InputService
    {
        private const string _SERVICE_SCHEMA_FILE = @".\data\Schemas\DtmFmk\Interface_DD_TL\DDTechnoInt\Services\Internal\App\SetDeviceInfoArgs.xsd";
        private const string _XpathRootSelect = "./SetDeviceInfoArgs";

        // Argument parser consts
        private const string _SetDeviceInfoArgsNameAttribute = "./SetDeviceInfoArgs/@name";
        private const string _SetDeviceInfoArgsVendorAttribute = "./SetDeviceInfoArgs/@vendor";
        private const string _SetDeviceInfoArgsVersionAttribute = "./SetDeviceInfoArgs/@version";
        private const string _SetDeviceInfoArgsDateAttribute = "./SetDeviceInfoArgs/@date";
        private const string _SetDeviceInfoArgsDescriptorAttribute = "./SetDeviceInfoArgs/@descriptor";

        // Return values consts
        // XML Element names
        private const String _SetDeviceInfoRetNodeName = "SetDeviceInfoRet";
        private const String _AcceptedAttributeName = "accepted";

        private SystemDeviceBrick systemDevice;

        public SetDeviceInfoService(SystemDeviceBrick serviceOwner)
            : base("SetDeviceInfo", serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
			String content = (String)parameters[0];
            document.LoadXml(content);

            // Slot layout is 0 name, 1 vendor, 2 version, 3 date, 4 descriptor. For example,
            // name="X" with only version="2" yields { "X", null, "2", null, null }.
            object[] retVal = new object[5];

            // Skipped for a zipped data folder. Otherwise any schema error throws through the
            // shared handler before attributes are read.
            if ((systemDevice != null)
                && (!systemDevice.Kernel.FilesManager.DataFolderZipped))
            {
                document.Schemas.Add(null, systemDevice.Kernel.GetFullAbsoluteDataPath(null, _SERVICE_SCHEMA_FILE));
                document.Validate(new global::System.Xml.Schema.ValidationEventHandler(_OnSchemaValidationFailed));
            }

            XmlAttribute nameAttribute = document.SelectSingleNode(_SetDeviceInfoArgsNameAttribute) as XmlAttribute;
            // Optional attributes are looked up only once name is found, so without name none of
            // them is read.
            if (nameAttribute != null)
            {
                retVal[0] = nameAttribute.Value;

                XmlAttribute vendorAttribute = document.SelectSingleNode(_SetDeviceInfoArgsVendorAttribute) as XmlAttribute;
                if (vendorAttribute != null)
                {
                    retVal[1] = vendorAttribute.Value;
                }
                else
                {
                    retVal[1] = null;
                }

                XmlAttribute versionAttribute = document.SelectSingleNode(_SetDeviceInfoArgsVersionAttribute) as XmlAttribute;
                if (versionAttribute != null)
                {
                    retVal[2] = versionAttribute.Value;
                }
                else
                {
                    retVal[2] = null;
                }

                XmlAttribute dateAttribute = document.SelectSingleNode(_SetDeviceInfoArgsDateAttribute) as XmlAttribute;
                if (dateAttribute != null)
                {
                    retVal[3] = dateAttribute.Value;
                }
                else
                {
                    retVal[3] = null;
                }

                XmlAttribute descriptorAttribute = document.SelectSingleNode(_SetDeviceInfoArgsDescriptorAttribute) as XmlAttribute;
                if (descriptorAttribute != null)
                {
                    retVal[4] = descriptorAttribute.Value;
                }
                else
                {
                    retVal[4] = null;
                }
            }
            else
            {
                // Discarding the partly built array lets the base pipeline see the missing name as
                // a null decode.
                retVal = null;
            }

            return retVal;
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            // The decoded values are not used, so any successful decode leads to accepted="true".
            return new object[] { true };
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateNode(XmlNodeType.XmlDeclaration, null, null);
            doc.AppendChild(docNode);

            XmlElement root = doc.CreateElement(_SetDeviceInfoRetNodeName);
            // Lower-cased so the attribute is "true" or "false". A bool's text does not depend on
            // the culture argument.
            root.SetAttribute(_AcceptedAttributeName, Convert.ToString(parameters[0], CultureInfo.InvariantCulture).ToLower());
                       
            doc.AppendChild(root);

            return new object[] { doc.InnerXml };
        }
    }
}
