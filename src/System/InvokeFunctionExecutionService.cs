/*
 * Forwards a function execution request to the system device's function manager. The XML argument
 * gives a required integer functionId and an optional operationPhase label. ExecuteService passes
 * both to RequestFunctionExecution, and the manager's returned string becomes the reply unchanged.
 */
using System;
using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;
using Tools.Xml;
using System.Xml;
using System.Globalization;
using ConsoleSimulation;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute]
    class InvokeFunctionExecutionService : InputService
    {
        private const string _SERVICE_SCHEMA_FILE = @".\data\Schemas\DtmFmk\Interface_DD_TL\DDTechnoInt\Services\Internal\App\InvokeFunctionArgs.xsd";
        private const string _InvokeFunctionArgsFunctionIdAttribute = "./InvokeFunctionArgs/@functionId";
        private const string _InvokeFunctionArgsOperationPhaseAttribute = "./InvokeFunctionArgs/@operationPhase";
        private const int _INDEX_OPERATION_PHASE = 2;

        private SystemDeviceBrick systemDevice;

        public InvokeFunctionExecutionService(SystemDeviceBrick serviceOwner)
            : base("InvokeFunctionRequest", serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
			String content = (String)parameters[0];
            document.LoadXml(content);

            // Validation is skipped when the data folder is zipped. Otherwise a schema error
            // throws from the shared handler before any attribute is read.
            if ((systemDevice != null)
                && (!systemDevice.Kernel.FilesManager.DataFolderZipped))
            {
                document.Schemas.Add(null, systemDevice.Kernel.GetFullAbsoluteDataPath(null, _SERVICE_SCHEMA_FILE));
                document.Validate(new global::System.Xml.Schema.ValidationEventHandler(_OnSchemaValidationFailed));
            }

            object[] retVal;

            XmlAttribute functionIdAttribute = document.SelectSingleNode(_InvokeFunctionArgsFunctionIdAttribute) as XmlAttribute;
            XmlAttribute operationPhaseAttribute = document.SelectSingleNode(_InvokeFunctionArgsOperationPhaseAttribute) as XmlAttribute;
            // Without functionId the method returns null, and the base pipeline then replies with
            // the text "False".
            if (functionIdAttribute != null)
            {
                // Parsed with the invariant culture, so functionId="12" gives 12. Non-numeric text
                // throws FormatException, and a value beyond Int32 range throws OverflowException.
                int functionId = Convert.ToInt32(functionIdAttribute.Value, CultureInfo.InvariantCulture);
                if (operationPhaseAttribute == null)
                {
                    // The second slot is kept even when empty, so ExecuteService can always read
                    // index 1.
                    retVal = new object[] { functionId, null };
                }
                else
                {
                    retVal = new object[] { functionId, operationPhaseAttribute.Value };
                }
            }
            else
            {
                retVal = null;
            }

            return retVal;
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            int functionId = (int)parameters[0];
            // A missing phase reaches the function manager as an empty string, never as null.
            String operationPhaseLabel = String.Empty;
            if (parameters[1] != null)
            {
                operationPhaseLabel = (String)parameters[1];
            }
			
            String ret = systemDevice.functionManager.RequestFunctionExecution(functionId, operationPhaseLabel);

            return new object[] { ret };
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            // Convert.ToString returns String.Empty for a null manager result, so the reply is
            // then an empty string.
            return new object[] { Convert.ToString(parameters[0], CultureInfo.InvariantCulture) };
        }
    }
}
