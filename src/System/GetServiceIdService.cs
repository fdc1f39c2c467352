/*
 * Maps a numeric function id from a GetServiceIdArgs request to the name of the service that
 * implements that function. DecodeParameters loads the request, validates it when the data folder
 * is not zipped, and parses the functionId attribute as an integer. ExecuteService looks up the
 * service name through the function manager, and EncodeResult returns it as a culture-invariant
 * string.
 */
using System;
using System.Xml;
using RENLAVO.SysDev.Architecture;
using Tools.Xml;
using System.Globalization;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute (true)]
    class GetServiceIdService : InputService
    {
        private SystemDeviceBrick systemDevice;

        //const strings
        private const string _SERVICE_SCHEMA_FILE = @".\data\Schemas\DtmFmk\Interface_DD_TL\DDTechnoInt\Services\Internal\App\GetServiceIdArgs.xsd";
        /// <summary>
        /// Selects the functionId attribute on the GetServiceIdArgs root element.
        /// </summary>
        private const string _XpathFunctionIdSelect = @"./GetServiceIdArgs/@functionId";


        public GetServiceIdService(SystemDeviceBrick serviceOwner) : base("GetServiceId", serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            // Récupération du document XML -> le loader de service a déjà vérifié sa validité
            XmlDocument serviceDoc = new XmlDocument();
            string serviceDescription = (string)parameters[0];
            serviceDoc.LoadXml(serviceDescription);

            object[] returnedParams = null;

            // Validation du document XML si besoin
            if (systemDevice != null)
                if (!systemDevice.Kernel.FilesManager.DataFolderZipped)
                {
                    // Runs only when the data folder is not zipped. Schema errors go to the base
                    // class handler.
                    serviceDoc.Schemas.Add(null, systemDevice.Kernel.GetFullAbsoluteDataPath(null, _SERVICE_SCHEMA_FILE));
                    serviceDoc.Validate(_OnSchemaValidationFailed);
                }

            XmlAttribute functionIdAttribute = serviceDoc.SelectSingleNode(_XpathFunctionIdSelect) as XmlAttribute;

            if (functionIdAttribute != null)
            {
                CultureInfo ci = new CultureInfo("en-US");
                // Parsed with en-US rules, so a value such as 12 becomes the integer 12. A
                // non-numeric value makes Convert.ToInt32 throw FormatException.
                int functionId = Convert.ToInt32(functionIdAttribute.Value, ci);
                returnedParams = new object[] { functionId };

            }

            // When functionId is missing, null is returned as the decoded parameters.
            return returnedParams;
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            // The boxed integer from DecodeParameters is unboxed and looked up in the function
            // manager.
            string functionName = systemDevice.FunctionManager.GetFunctionService((int)parameters[0]);

            return new object[] { functionName };
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            return new object[] { Convert.ToString(parameters[0], CultureInfo.InvariantCulture) };
        }
    }
}
