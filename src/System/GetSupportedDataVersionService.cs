/*
 * Returns the text of GetSupportedDataVersion.xml, read from the owning brick's data folder, as
 * the reply. Decoding and execution pass no data along; EncodeResult loads the file into an
 * XmlDocument and returns its InnerXml.
 */
using System.Xml.Schema;
using System.Xml;
using System.Xml.XPath;
using RENLAVO.SysDev.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute (true)]
    public class GetSupportedDataVersionService : InputService
    {
        private SystemDeviceBrick systemDevice;

        public GetSupportedDataVersionService(SystemDeviceBrick serviceOwner) : base("GetSupportedDataVersion", serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            return new object[] {};
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            return parameters;
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            string file = @"GetSupportedDataVersion.xml";
            // Builds the file's absolute path under the data folder of the owning brick.
            string stringPath = systemDevice.Kernel.GetFullAbsoluteDataPath(systemDevice,file);         
            XmlDocument xmlDoc = new XmlDocument();

            // When kernel is null, the document stays empty and the reply is an empty string.
            if (kernel != null)
                xmlDoc = kernel.FilesManager.BuildXmlDocument(stringPath, xmlDoc);

            return new object[] { xmlDoc.InnerXml};
        }
    }
}
