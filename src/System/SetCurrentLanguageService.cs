/*
 * Sets the current language from a numeric languageId attribute. The argument is read with a
 * forward-only reader, and the id goes to the languages manager. Once those steps finish without
 * throwing, the reply always carries accepted="True".
 */
using System;
using System.Text;
using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;
using Tools.Xml;
using System.Xml;
using ConsoleSimulation;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute]
    class SetCurrentLanguageService : InputService
    {
        private SystemDeviceBrick systemDevice;

        public SetCurrentLanguageService(SystemDeviceBrick serviceOwner)
            :base("SetCurrentLanguage", serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            XmlReader reader = Reading.CreateXmlReader((string)parameters[0]);
            reader.ReadToFollowing("SetCurrentLanguageArgs");
            // Int32.Parse uses the current culture. It throws if the element or attribute is
            // missing, which gives null, or if the text is not a number, so bad input fails with
            // an exception rather than a false reply.
            int languageId = Int32.Parse(reader.GetAttribute("languageId"));
            object[] retVal = new object[] { languageId };
            reader.Close();

            return retVal;
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            systemDevice.languagesManager.SetCurrentLanguage((int)parameters[0]);
            return new object[] { };
        }

        protected override object[] EncodeResult(object[] parameters)
        {
			StringBuilder stReader = new StringBuilder();
			XmlWriter xmlWriter = Writing.CreateXmlWriter(true, true, stReader);
            Writing.StartBuffer(xmlWriter, "SetCurrentLanguageRet");
            xmlWriter.WriteAttributeString("accepted", true.ToString());
            Writing.CloseBuffer(xmlWriter);

			return new object[] { stReader.ToString() };
        }
    }
}
