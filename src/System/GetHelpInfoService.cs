/*
 * Builds a GetHelpInfoRet XML reply that lists the help documents of every configured language.
 * EncodeResult goes through the keys under Languages in the PS3DB property store and reads each
 * language's Help value. Each non-empty value goes to AppendHelpDocumentNode, which turns every
 * FileItem entry into a HelpDocument element with an absolute file path. Decoding and execution
 * carry no data.
 */
using System;
using System.Xml;
using System.Text;
using RENLAVO.SysDev.Architecture;
using Tools.Xml;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute (true)]
    class GetHelpInfoService : InputService
    {
        private const string _RootElementName = "GetHelpInfoRet";

        public GetHelpInfoService(DeviceBrick serviceOwner) : base("GetHelpInfo", serviceOwner)
        {    
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            return new object[] { };
        }
        protected override object[] ExecuteService(object[] parameters)
        {
            return new object[] { };
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            // Get the Help Description for the current language
            string documentationFilesDescription = "";
            
            StringBuilder sb = new StringBuilder();
            XmlWriter writer = Writing.CreateXmlWriter(true, true, sb);
            Writing.StartBuffer(writer, _RootElementName);

            // Read the list of languages
            foreach (string languageKey in kernel.GetPS3DBSubPropertiesKeys("Languages"))
            {
                //Recupere l'id du langage.
                string[] subKeys = languageKey.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                // The language id is the last segment of the key after splitting on both slash
                // kinds, so a key of a/b/fr gives fr.
                string stringLanguageId = subKeys[subKeys.Length - 1];

                // Read the list of Help documents for the current language
                string helpPrefix = @"Languages\" + stringLanguageId + @"\Help";
                // Looks up the Help entry below that language, for example Languages\fr\Help.
                documentationFilesDescription = kernel.ReadPS3DBValue(helpPrefix);

                // Languages with no Help entry or an empty one add nothing to the reply.
                if (!(String.IsNullOrEmpty(documentationFilesDescription)))
                {
                    AppendHelpDocumentNode(writer, documentationFilesDescription, stringLanguageId);
                }
            }

            Writing.CloseBuffer(writer);

            return new object[] { sb.ToString() };
        }

        private void AppendHelpDocumentNode(XmlWriter outputWriter, String helpBuffer, String languageId)
        {
            // Parses the Help value as XML. Every FileItem element in it, at any depth, produces
            // one HelpDocument output element.
            XmlReader reader = Reading.CreateXmlReader(helpBuffer, true, true, true);

            while (reader.ReadToFollowing("FileItem"))
            {
                outputWriter.WriteStartElement("HelpDocument");
                // The FileItem displayedName attribute is written out as the label attribute.
                Writing.CopyAnAttribute(reader, outputWriter, "displayedName", "label");
                outputWriter.WriteAttributeString("languageId", languageId);

                // Copie le sous-noeud File
                outputWriter.WriteStartElement("File");
                string filename = reader.GetAttribute("fileName");
                // The stored fileName is resolved against the data folder to get an absolute path.
                string fullPath = kernel.GetFullAbsoluteDataPath(null, filename);
                outputWriter.WriteAttributeString("path", fullPath);
                outputWriter.WriteEndElement();
                // Closes File first and then HelpDocument, so each document holds exactly one File
                // child.
                outputWriter.WriteEndElement();
            }
            reader.Close();
        }
    }
}
