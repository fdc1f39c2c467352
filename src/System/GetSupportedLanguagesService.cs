/*
 * Returns the numeric ids of the languages the device supports as a GetSupportedLanguagesRet XML
 * reply. ExecuteService gets the id sequence from the owning brick's languages manager.
 * EncodeResult writes one LanguageId element per id.
 */
using System.Text;
using System.Collections.Generic;
using System.Xml;
using Tools.Xml;
using RENLAVO.SysDev.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute (true)]
    class GetSupportedLanguagesService : InputService
    {
        private SystemDeviceBrick systemDevice;

        public GetSupportedLanguagesService(SystemDeviceBrick serviceOwner) : base("GetSupportedLanguages", serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            return new object[]{};
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            IEnumerable<int> supportedLangs = systemDevice.languagesManager.GetSupportedLanguages();

            return new object[]{supportedLangs};
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            // create result xml document
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlWriter = Writing.CreateXmlWriter(true, true, sb);
            // The sequence produced by ExecuteService. It is enumerated only here, once.
            IEnumerable<int> languages = (IEnumerable<int>) parameters[0];

            Writing.StartBuffer(xmlWriter, "GetSupportedLanguagesRet");

            // An empty sequence produces a root element with no children.
            foreach (int langId in languages)
            {
                xmlWriter.WriteStartElement("LanguageId");
                // Each id is written as the id attribute of its own LanguageId element.
                xmlWriter.WriteAttributeString("id", langId.ToString());
                xmlWriter.WriteEndElement();
            }

            Writing.CloseBuffer(xmlWriter);

            return new object[] {sb.ToString()};
        }
    }
}
