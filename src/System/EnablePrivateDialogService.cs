/*
 * Answers an EnablePrivateDialog request. The XML argument string is parsed and optionally
 * schema-checked, and its enabled attribute is read as a bool. ExecuteService does not use the
 * decoded flag and returns a fixed true, which EncodeResult wraps in an EnablePrivateDialogRet
 * element. The reply differs only when decoding yields null, and then the base pipeline encodes
 * false.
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
    class EnablePrivateDialogService : InputService
    {
        private const string _SERVICE_SCHEMA_FILE = @".\data\Schemas\DtmFmk\Interface_DD_TL\DDTechnoInt\Services\Internal\App\EnablePrivateDialogArgs.xsd";
        private const string _XpathEnabledSelect = "./EnablePrivateDialogArgs/@enabled";
        private const String DefaultCultureName = "en-US";

        // XML Element names
        private const String _SuccessAttributeName = "successed";
        private const String _RetElementName = "EnablePrivateDialogRet";

        private SystemDeviceBrick systemDevice;

        public EnablePrivateDialogService(SystemDeviceBrick serviceOwner)
            : base("EnablePrivateDialog", serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            XmlDocument document = new XmlDocument();
            // A null resolver keeps LoadXml from fetching any external DTD or entity that the
            // argument string refers to.
            document.XmlResolver = null;
			String content = (String)parameters[0];
            document.LoadXml(content);

            object[] retVal = null;

            // Schema validation runs only when the owner is set and the data folder is not zipped.
            // A validation error makes the shared handler throw, so the call fails with an
            // exception instead of a false reply.
            if ((systemDevice != null)
                && (!systemDevice.Kernel.FilesManager.DataFolderZipped))
            {
                document.Schemas.Add(null, systemDevice.Kernel.GetFullAbsoluteDataPath(null, _SERVICE_SCHEMA_FILE));
                document.Validate(new global::System.Xml.Schema.ValidationEventHandler(_OnSchemaValidationFailed));
            }

            XmlAttribute enabledAttribute = document.SelectSingleNode(_XpathEnabledSelect) as XmlAttribute;
            CultureInfo invariantCultureInfo = new CultureInfo(DefaultCultureName);
            if (enabledAttribute != null)
            {
                // Boolean conversion accepts "true" or "false" in any letter case. A value such as
                // "1" throws FormatException.
                retVal = new object[] { Convert.ToBoolean(enabledAttribute.Value, invariantCultureInfo) };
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

            XmlElement root = doc.CreateElement(_RetElementName);
            // Lower-cased so that a true result is written as successed="true" rather than "True".
            root.SetAttribute(_SuccessAttributeName, Convert.ToString(parameters[0], CultureInfo.InvariantCulture).ToLower());

            doc.AppendChild(root);

            return new object[] { doc.InnerXml };
        }
    }
}
