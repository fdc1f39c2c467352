/*
 * Handles an export request given as one XML string. DecodeParameters pulls the formatId attribute
 * from the request's root element. ExecuteService runs the owning device's ExportLoaderData
 * service only when that id is "Loader". EncodeResult then wraps the returned success flag and
 * data in an ExportRet element.
 */
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;
using Tools.Xml;
using System.Xml;
using System.Xml.Schema;
using System.Text;

namespace RENLAVO.SysDev.System
{
    [DefaultService(true)]
    class Export : InputService
    {
        private readonly SystemDeviceBrick systemDevice;

        public Export(SystemDeviceBrick serviceOwner) : base("Export", serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        /// <summary>
        /// Requires exactly one parameter: an XML string whose root carries a formatId attribute.
        /// Any other count yields null. For the input &lt;Req formatId="Loader"/&gt; the result is
        /// {"Loader"}.
        /// </summary>
        protected override object[] DecodeParameters(object[] parameters)
        {
            // format id - topology or console recovery
            object[] result;
            if (parameters.Length == 1)
            {
                result = new object[1];

                XmlDocument myXmlDoc = new XmlDocument();
                myXmlDoc.LoadXml((string)parameters[0]);

                result[0] = myXmlDoc.DocumentElement.Attributes["formatId"].Value;
            }
            else
            {
                result = null;
            }
            return result;
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            object[] result = null;

            // Any other format id leaves result null, so only "Loader" produces export data.
            if (parameters[0].ToString() == "Loader")
            {
                result = systemDevice.ExecuteSynchronousDeviceService("ExportLoaderData");
            }

            return result;
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            object[] result = new object[1];

            string success = parameters[0].ToString();
            // Element 0 becomes the success attribute, and element 1, when present, becomes the
            // element's content.
            string data = parameters.Length > 1 ? parameters[1].ToString() : string.Empty;

            StringBuilder output = new StringBuilder();
            XmlWriter endWriter = Writing.CreateXmlWriter(true, true, output);

            Writing.StartBuffer(endWriter, "ExportRet");
            endWriter.WriteAttributeString("success", success);
            // WriteRaw inserts the data unescaped, so it must already be well-formed XML, such as
            // the document ExportLoaderData returns.
            endWriter.WriteRaw(data);
            Writing.CloseBuffer(endWriter);

            result[0] = output.ToString();

            return result;
        }
    }
}
