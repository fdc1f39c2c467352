/*
 * Detects the format of an import buffer and reports it back as XML. DecodeParameters parses the
 * first argument with GetImportFormat and shows an error dialog when the XML is malformed.
 * ExecuteService passes its input through, and EncodeResult writes the detected format id into an
 * ImportFormat element. GetExportFormat is a separate static helper that reads an export buffer's
 * format attribute.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.FM;
using RENLAVO.SysDev.Architecture;
using Tools.Xml;

namespace RENLAVO.SysDev.System
{
    [DefaultService(true)]
    class GetImportExportFormat : InputService
    {
        private const string FORMAT_UNKNOWN = "FORMAT_UNKNWOWN";
        private const string DEFAULT_IMPORT_EXPORT_FORMAT = "DefaultFormat";
        private const string MULTILOADER_FORMAT = "Loader";
        private const string CONVERSION_FORMAT = "Conversion";
        private const string PS2_IMPORT_FORMAT = "PS2Import";

        
        /// <summary>
        /// Import and export buffers both carry their format in the same root attribute name.
        /// </summary>
        private const String IMPORT_FORMATID_ARGS = "formatId";
        private const String EXPORT_FORMATID_ARGS = "formatId";

        private readonly SystemDeviceBrick systemDevice;

        public GetImportExportFormat(SystemDeviceBrick serviceOwner) : base("GetImportExportFormat", serviceOwner)
        {
            this.systemDevice = serviceOwner;
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            bool isFormatOk = false;
            string formatId = string.Empty;
            // Without a string first argument, the result is false with an empty format and no
            // dialog is shown.
            if (parameters.Length != 0 && parameters[0] is string)
            {
                string buffer = (string)parameters[0];
                // Only XML parse errors are caught; they are reported with the whole buffer at
                // development level and then shown to the user in a dialog. Other exceptions
                // propagate.
                try
                {
                    formatId = GetImportFormat(buffer);
                    isFormatOk = true;
                }
                catch (XmlException e)
                {
                    this.kernel.ServicesManager.NotifyError(ArchitectureLayer.Services.ErrorLevel.NOTIFY_DEVELOPMENT_INFORMATION, e.Message + "\tBUFFER IMPORT : " + buffer);
                }

                if (!isFormatOk)
                {
                    MsgConf messageConf = new MsgConf(MsgIco.Error, MsgStyle.AUTOCLOSE, MsgBt.Ok, Properties.Resources.MESSAGE_IMPORT_ERROR_TITLE);
                    systemDevice.functionManager.DisplayMessageDialogBox(messageConf, new List<string> { Properties.Resources.MESSAGE_IMPORT_ERROR });
                }
            }

            return new object[] { isFormatOk, formatId };
        }
	    
        /// <summary>
        /// Gets the import format.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <returns></returns>
        public static String GetImportFormat(String buffer)
        {
            // This value is returned only when the parsed document has no root element.
            string formatId = FORMAT_UNKNOWN;
            XmlDocument document = new XmlDocument();
            // Clearing the resolver stops the parser from fetching external DTDs or entities.
            document.XmlResolver = null;
            document.LoadXml(buffer);
            if (document.DocumentElement != null)
            {
                String importFormat = String.Empty;
                XmlNode importNsNode = document.DocumentElement.Attributes.GetNamedItem(IMPORT_FORMATID_ARGS);
                if (importNsNode != null)
                {
                    importFormat = importNsNode.Value;
                }
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                // The root's inner markup is parsed again as a document of its own, so it must
                // hold a single element; otherwise an XmlException reaches DecodeParameters.
                doc.InnerXml = document.DocumentElement.InnerXml;
                // Loader takes priority over the attribute: a root with formatId "Conversion"
                // whose inner element is in the loader configuration namespace is still reported
                // as "Loader". A missing or unknown formatId with no such namespace yields
                // "DefaultFormat".
                if ((importFormat == MULTILOADER_FORMAT)
                    || (doc.DocumentElement.NamespaceURI.StartsWith("http://schemas.devicevendor.example/ML/configuration/")))
                {
                    formatId = MULTILOADER_FORMAT;
                }
                else if (importFormat == CONVERSION_FORMAT)
                {
                    formatId = CONVERSION_FORMAT;
                }
                else if (importFormat == PS2_IMPORT_FORMAT)
                {
                    formatId = PS2_IMPORT_FORMAT;
                }
                else
                {
                    formatId = DEFAULT_IMPORT_EXPORT_FORMAT;
                }
            }
            return formatId;
        }

        /// <summary>
        /// Gets the export format.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <returns></returns>
        public static String GetExportFormat(String buffer)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(buffer);

            String formatId;
            // GetAttribute returns an empty string when the attribute is absent, so a missing or
            // empty formatId gives "DefaultFormat". Any other value is returned as given, without
            // checking it against the known formats.
            String formatAttr = document.DocumentElement.GetAttribute(EXPORT_FORMATID_ARGS);
            if (!string.IsNullOrEmpty(formatAttr))
            {
                formatId = formatAttr;
            }
            else
            {
                // Export format is unknown take the default format
                formatId = DEFAULT_IMPORT_EXPORT_FORMAT;
            }
            return formatId;
        }

        protected override object[] ExecuteService(object[] parameters)
        {          
            return parameters;
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            object[] results = new object[1];
            // parameters[1] is the format id from DecodeParameters; after a parse failure it is
            // the empty string.
            String format = parameters[1].ToString();

            StringBuilder sb = new StringBuilder();
            XmlWriter writer = Writing.CreateXmlWriter(true, true, sb);

            Writing.StartBuffer(writer, "ImportFormat");
            // The attribute named success holds the format id, not a bool, for example
            // success="Loader".
            writer.WriteAttributeString("success", format);

            Writing.CloseBuffer(writer);

            results[0] = sb.ToString();
            return results;
        }
    }
}
