/*
 * Stores user and project information, sent as attributes of a SetUserInfoArgs element, into
 * parameters of the system device's extra-data parameters manager. Decoding does all the work. It
 * looks up the target parameters by path, parses and optionally schema-validates the XML, and
 * writes the values through ChangeFromString with this service as the source. ExecuteService then
 * returns true without further checks, so the reply is a SetUserInfoRet element with
 * successed="true" whenever decoding finishes without an exception.
 */
using System;
using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;
using System.Xml;
using ParametersManager.Valorizations.Attributes;

namespace RENLAVO.SysDev.System
{
    [DefaultService]
    class SetUserInfoService : InputService
    {
        private const string _SERVICE_SCHEMA_FILE = @".\data\Schemas\DtmFmk\Interface_DD_TL\DDTechnoInt\Services\Internal\App\SetUserInfoArgs.xsd";

        // Argument parser consts
        private const string _SetUserInfoArgsLoginTimeAttribute = "./SetUserInfoArgs/@loginTime";
        private const string _SetUserInfoArgsAdministratorAttribute = "./SetUserInfoArgs/@administrator";
        private const string _SetUserInfoArgsProjectNameAttribute = "./SetUserInfoArgs/@projectName";
        private const string _SetUserInfoArgsUserNameAttribute = "./SetUserInfoArgs/@userName";
        private const string _SetUserInfoArgsUserLevelAttribute = "./SetUserInfoArgs/@userLevel";
        private const string _SetUserInfoArgsOemServiceAttribute = "./SetUserInfoArgs/@oemService";
        private const string _SetUserInfoArgsLoginLocationAttribute = "./SetUserInfoArgs/@loginLocation";

        // Return values consts
        // XML Element names
        private const String _SuccessAttributeName = "successed";
        private const String _SetUserInfoRetNodeName = "SetUserInfoRet";

        private SystemDeviceBrick systemDevice;

        public SetUserInfoService(DeviceBrick serviceOwner)
            : base("SetUserInfo", serviceOwner)
        {
            // The cast requires the owner to be a SystemDeviceBrick. Any other DeviceBrick makes
            // construction throw InvalidCastException.
            systemDevice = (SystemDeviceBrick)serviceOwner;
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            // Getting parameters
            IAttribute userLevelAttribute = systemDevice.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#ProjectInformation|PRM#UserInformation|ATB#UserLevel");
            // Each lookup uses a path of MDL, CFG, PRM and ATB segments separated by "|". The user
            // fields sit under UserInformation, and the login and project fields under
            // ProjectInformation.
            IAttribute userNameAttribute = systemDevice.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#ProjectInformation|PRM#UserInformation|ATB#UserName");
            IAttribute isAdministratorAttribute = systemDevice.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#ProjectInformation|PRM#UserInformation|ATB#IsAdministrator");
            IAttribute hasOEMRightsAttribute = systemDevice.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#ProjectInformation|PRM#UserInformation|ATB#HasOEMRights");
            IAttribute loginLocationAttribute = systemDevice.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#ProjectInformation|PRM#ProjectInformation|ATB#LoginLocation");
            IAttribute loginTimeAttribute = systemDevice.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#ProjectInformation|PRM#ProjectInformation|ATB#LoginTime");
            IAttribute projectNameAttribute = systemDevice.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#ProjectInformation|PRM#ProjectInformation|ATB#ProjectName");
            IAttribute sessionDescriptionAttribute = systemDevice.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#ProjectInformation|PRM#ProjectInformation|ATB#SessionDescription");

            // Parsinng ags
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
			String content = (String)parameters[0];
            document.LoadXml(content);

            // Validation runs only when the data folder is not zipped. It throws from the shared
            // handler on any schema error, before any parameter is changed.
            if ((systemDevice != null)
                && (!kernel.FilesManager.DataFolderZipped))
            {
                document.Schemas.Add(null, kernel.GetFullAbsoluteDataPath(null, _SERVICE_SCHEMA_FILE));
                document.Validate(new global::System.Xml.Schema.ValidationEventHandler(_OnSchemaValidationFailed));
            }

            // Get projectName
            XmlAttribute projectNameXmlAttribute = document.SelectSingleNode(_SetUserInfoArgsProjectNameAttribute) as XmlAttribute;
            // Get userName
            XmlAttribute userNameXmlAttribute = document.SelectSingleNode(_SetUserInfoArgsUserNameAttribute) as XmlAttribute;
            // Get userLevel
            XmlAttribute userLevelXmlAttribute = document.SelectSingleNode(_SetUserInfoArgsUserLevelAttribute) as XmlAttribute;

            // projectName, userName and userLevel are all required. If any one is missing nothing
            // is written, yet the method still returns an empty array, so the reply still reports
            // success.
            if ((projectNameXmlAttribute != null)
                && (userNameXmlAttribute != null)
                && (userLevelXmlAttribute != null))
            {
                // Get loginTime
                XmlAttribute loginTimeXmlAttribute = document.SelectSingleNode(_SetUserInfoArgsLoginTimeAttribute) as XmlAttribute;
                // loginTime and administrator are written before the three required values, and
                // oemService and loginLocation after them. Each optional value is written only
                // when its attribute is present; otherwise the stored parameter is left untouched.
                if (loginTimeXmlAttribute != null)
                {
                    loginTimeAttribute.ChangeFromString(this, loginTimeXmlAttribute.Value);
                }

                // Get isAdministrator
                XmlAttribute administratorXmlAttribute = document.SelectSingleNode(_SetUserInfoArgsAdministratorAttribute) as XmlAttribute;
                if (administratorXmlAttribute != null)
                {
                    isAdministratorAttribute.ChangeFromString(this, administratorXmlAttribute.Value);
                }

                // The three required values are written unconditionally inside this branch, in the
                // order project name, user name, user level.
                projectNameAttribute.ChangeFromString(this, projectNameXmlAttribute.Value);
                userNameAttribute.ChangeFromString(this, userNameXmlAttribute.Value);
                userLevelAttribute.ChangeFromString(this, userLevelXmlAttribute.Value);

                // Get oemService
                XmlAttribute oemServiceXmlAttribute = document.SelectSingleNode(_SetUserInfoArgsOemServiceAttribute) as XmlAttribute;
                // The oemService attribute is stored in the HasOEMRights parameter, just as
                // administrator goes to IsAdministrator, so argument and parameter names differ
                // here.
                if (oemServiceXmlAttribute != null)
                {
                    hasOEMRightsAttribute.ChangeFromString(this, oemServiceXmlAttribute.Value);
                }

                // Get loginLocation
                XmlAttribute loginLocationXmlAttribute = document.SelectSingleNode(_SetUserInfoArgsLoginLocationAttribute) as XmlAttribute;
                if (loginLocationXmlAttribute != null)
                {
                    loginLocationAttribute.ChangeFromString(this, loginLocationXmlAttribute.Value);
                }
            }

            // Returns an empty array, never null, so the base pipeline always runs ExecuteService
            // and encodes its true.
            return new object[] { };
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

            XmlElement root = doc.CreateElement(_SetUserInfoRetNodeName);
            // Lower-cased so the attribute reads successed="true".
            root.SetAttribute(_SuccessAttributeName, Convert.ToString(parameters[0], global::System.Globalization.CultureInfo.InvariantCulture).ToLower());
                       
            doc.AppendChild(root);

            return new object[] { doc.InnerXml };
        }
    }
}
