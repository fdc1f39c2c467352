/*
 * Switches the system device's working protocol to the one named by the protocolId attribute,
 * after optional schema validation. The reply is a SetCurrentProtocolRet element with an XML
 * declaration, whose accepted attribute is "true" or "false" from SetWorkingProtocol. A missing
 * protocolId makes decoding return null, so the base pipeline replies accepted="false" without
 * touching the device.
 */
using System;
using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;
using System.Xml;
using System.Globalization;
using ConsoleSimulation;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute]
    class SetCurrentProtocolService : InputService
    {
        private const string _SERVICE_SCHEMA_FILE = @".\data\Schemas\DtmFmk\Interface_DD_TL\DDTechnoInt\Services\Internal\Comm\SetCurrentProtocolArgs.xsd";
        private const string _XpathProtocolIdSelect = "./SetCurrentProtocolArgs/@protocolId";
        private const String _SetCurrentProtocolRetNodeName = "SetCurrentProtocolRet";
        private const String _AcceptedAttributeName = "accepted";
        private const String DefaultCultureName = "en-US";

        private SystemDeviceBrick systemDevice;

        public SetCurrentProtocolService(SystemDeviceBrick serviceOwner)
            : base("SetCurrentProtocol", serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
			String content = (String)parameters[0];
            document.LoadXml(content);

            object[] retVal = null;

            // Schema validation happens only for an unzipped data folder, and a failure throws
            // from the shared handler.
            if ((systemDevice != null)
                && (!systemDevice.Kernel.FilesManager.DataFolderZipped))
            {
                document.Schemas.Add(null, systemDevice.Kernel.GetFullAbsoluteDataPath(null, _SERVICE_SCHEMA_FILE));
                document.Validate(new global::System.Xml.Schema.ValidationEventHandler(_OnSchemaValidationFailed));
            }

            XmlAttribute protocolIdAttribute = document.SelectSingleNode(_XpathProtocolIdSelect) as XmlAttribute;
            if (protocolIdAttribute != null)
            {
                // The id is lower-cased before use, so protocolId="RS232" reaches
                // SetWorkingProtocol as "rs232". ToLower uses the current culture.
                retVal = new object[] { protocolIdAttribute.Value.ToLower() };
            }

			return retVal;
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            bool retVal = systemDevice.SetWorkingProtocol((string)parameters[0]);
			
            return new object[] { retVal };
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateNode(XmlNodeType.XmlDeclaration, null, null);
            doc.AppendChild(docNode);

            XmlElement root = doc.CreateElement(_SetCurrentProtocolRetNodeName);
            CultureInfo invariantCultureInfo = new CultureInfo(DefaultCultureName);
            // Convert.ToString of a bool ignores the culture argument, so only ToLower shapes the
            // output into "true" or "false".
            root.SetAttribute(_AcceptedAttributeName, Convert.ToString(parameters[0], invariantCultureInfo).ToLower());
                       
            doc.AppendChild(root);

            return new object[] { doc.InnerXml };
        }
    }
}
