/*
 * Base class for request services that follow a decode, execute, encode sequence over object
 * arrays, run synchronously through DoExecute. Each stage's output is the next stage's input. A
 * null from any stage is turned into an encoded false, so a reply is still produced.
 */
using System;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;
using System.Xml;

namespace RENLAVO.SysDev.System
{
    public abstract class InputService : SynchronousService
    {
        protected DeviceBrick serviceOwner;
        private const string _XML_SCHEMA_ERROR = "XML_SCHEMA_ERROR";

        protected InputService(string serviceId, DeviceBrick serviceOwner)
            : base(serviceId, serviceOwner)
        {
            this.serviceOwner = serviceOwner;
        }

        protected abstract object[] DecodeParameters(object[] parameters);
        protected abstract object[] ExecuteService(object[] parameters);
        protected abstract object[] EncodeResult(object[] parameters);

		/// <summary>
		/// ExecuteService only runs on non-null decoded parameters. EncodeResult is called a second
		/// time with { false } if its first result is null. Because of this, every subclass's
		/// EncodeResult can receive a lone boxed false instead of its usual execution result.
		/// </summary>
		protected override object[] DoExecute(params object[] arguments)
		{
            object[] retResult;
            // Decode passed parameters
            object[] decodedParameters = DecodeParameters(arguments);
            if (decodedParameters != null)
            {
                // Execute service
                object[] result = ExecuteService(decodedParameters);
                if (result != null)
                {
                    // Encode service execution results
                    retResult = EncodeResult(result);
                    if (retResult == null)
                    {
                        retResult = EncodeResult(new object[] { false });
                    }
                }
                else
                {
                    retResult = EncodeResult(new object[] { false });
                }
            }
            else
            {
                retResult = EncodeResult(new object[] { false });
            }

            return retResult;
		}

        /// <summary>
        /// Shared schema handler for subclasses. It throws on every event it receives, warnings
        /// included, with the message prefixed by XML_SCHEMA_ERROR.
        /// </summary>
        protected static void _OnSchemaValidationFailed(Object sender, global::System.Xml.Schema.ValidationEventArgs e)
        {
            throw new global::System.Xml.Schema.XmlSchemaValidationException(_XML_SCHEMA_ERROR + e.Exception);
        }
	}
}
