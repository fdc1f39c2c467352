// Stand-in for the host tool library's schema-validation callback holder (Tools.Xml.ValidationEventHandlerState):
// gives a ValidationEventHandler that turns a schema error into an exception carrying the caller's message.
using System.Xml.Schema;

namespace Tools.Xml
{
    /// <summary>
    /// Holder of a validation callback. Errors throw an <see cref="XmlSchemaValidationException"/> whose message is
    /// <see cref="UserMessage"/> followed by the validator's message; warnings are ignored.
    /// </summary>
    public class ValidationEventHandlerState
    {
        /// <summary>Creates a holder with no user message.</summary>
        public ValidationEventHandlerState()
        {
            ValidationEventHandler = OnValidation;
        }

        /// <summary>Message put in front of the validator's message in the thrown exception.</summary>
        public string UserMessage { get; set; }

        /// <summary>The callback to give to the XML reader settings or to XmlDocument.Validate.</summary>
        public ValidationEventHandler ValidationEventHandler { get; private set; }

        private void OnValidation(object sender, ValidationEventArgs e)
        {
            if (e.Severity == XmlSeverityType.Warning)
            {
                return;
            }

            string message = string.IsNullOrEmpty(UserMessage) ? e.Message : UserMessage + " : " + e.Message;
            XmlSchemaException cause = e.Exception;
            if (cause != null)
            {
                throw new XmlSchemaValidationException(message, cause, cause.LineNumber, cause.LinePosition);
            }

            throw new XmlSchemaValidationException(message);
        }
    }
}
