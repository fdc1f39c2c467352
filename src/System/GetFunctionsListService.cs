/*
 * Returns the list of function identifiers for the operation phase given in a GetFunctionsArgs
 * request. DecodeParameters loads the request XML and validates it against its schema when the
 * data folder is not zipped. It then extracts the operationPhase attribute, which ExecuteService
 * passes to the function manager. EncodeResult turns the returned list into a string for the
 * client.
 */
using System.Xml;
using System.Xml.Schema;
using RENLAVO.SysDev.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute (true)]
    class GetFunctionsListService : InputService
    {
        private SystemDeviceBrick systemDevice;

        //const strings
        private const string _SERVICE_SCHEMA_FILE = @".\data\Schemas\DtmFmk\Interface_DD_TL\DDTechnoInt\Services\Internal\App\GetFunctionsArgs.xsd";
        /// <summary>
        /// Selects the operationPhase attribute on the GetFunctionsArgs root element.
        /// </summary>
        private const string _XpathOperationPhaseSelect = @"./GetFunctionsArgs/@operationPhase";
 
        public GetFunctionsListService(SystemDeviceBrick serviceOwner)
            : base("GetFunctions", serviceOwner)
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
                    // Validation runs only when the data folder is not zipped. Schema errors go to
                    // the _OnSchemaValidationFailed handler provided by the base class.
                    serviceDoc.Schemas.Add(null, kernel.GetFullAbsoluteDataPath(null, _SERVICE_SCHEMA_FILE));
                    serviceDoc.Validate(_OnSchemaValidationFailed);
                }

            XmlAttribute operationPhaseAttribute = serviceDoc.SelectSingleNode(_XpathOperationPhaseSelect) as XmlAttribute;

            if (operationPhaseAttribute != null)
            {
                // When the attribute is missing, returnedParams stays null and null is returned as
                // the decoded parameters.
                returnedParams = new object[] { operationPhaseAttribute.Value };
            }

            return returnedParams;
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            // The operation phase string is the only input to the function manager's list lookup.
            string functionIds = systemDevice.functionManager.GetFunctionsList( (string)parameters[0]);

            return new object[] { functionIds };
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            // Convert.ToString turns a null list into an empty string.
            return new object[] { global::System.Convert.ToString(parameters[0]) };
        }
    }
}
