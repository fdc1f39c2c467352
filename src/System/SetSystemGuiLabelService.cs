/*
 * Accepts a GUI label given as the label attribute of a SetSystemGuiLabelArgs element. The label
 * is decoded after optional schema validation, but ExecuteService does not use it and returns
 * true. The reply is a SetSystemGuiLabelRet element with an XML declaration and success="true".
 * When the label attribute is absent, decoding returns null and the reply is success="false".
 */
using System;
using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;
using System.Xml;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute]
    class SetSystemGuiLabelService : InputService
    {
        private const string _SERVICE_SCHEMA_FILE = @".\data\Schemas\DtmFmk\Interface_DD_TL\DDTechnoInt\Services\Internal\App\SetSystemGuiLabelArgs.xsd";
        private const string _XpathLabelSelect = "./SetSystemGuiLabelArgs/@label";

        private const String _SetSystemGuiLabelRetNodeName = "SetSystemGuiLabelRet";
        private const String _SuccessAttributeName = "success";

        private SystemDeviceBrick systemDevice;

        public SetSystemGuiLabelService(SystemDeviceBrick serviceOwner)
            : base("SetSystemGuiLabel", serviceOwner)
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

            // Validation only applies to an unzipped data folder, and it throws from the shared
            // handler on any schema error.
            if ((systemDevice != null)
                && (!systemDevice.Kernel.FilesManager.DataFolderZipped))
            {
                document.Schemas.Add(null, systemDevice.Kernel.GetFullAbsoluteDataPath(null, _SERVICE_SCHEMA_FILE));
                document.Validate(new global::System.Xml.Schema.ValidationEventHandler(_OnSchemaValidationFailed));
            }

            XmlAttribute labelAttribute = document.SelectSingleNode(_XpathLabelSelect) as XmlAttribute;
            // An empty label="" still counts as present, since only a missing attribute leaves the
            // result null.
            if (labelAttribute != null)
            {
                retVal = new object[] { labelAttribute.Value };
            }
			
			return retVal;
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            return new object[] { true };
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateNode(XmlNodeType.XmlDeclaration, null, null);
            doc.AppendChild(docNode);

            XmlElement root = doc.CreateElement(_SetSystemGuiLabelRetNodeName);
            // ToLower turns the bool text into lowercase "true" or "false".
            root.SetAttribute(_SuccessAttributeName, Convert.ToString(parameters[0], global::System.Globalization.CultureInfo.InvariantCulture).ToLower());
                       
            doc.AppendChild(root);

            return new object[] { doc.InnerXml };
        }
	}
}
