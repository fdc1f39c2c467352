// Stand-in for the host tool library's XML writing helpers (Tools.Xml.Writing): writers into a StringBuilder,
// start/close of a reply buffer, and attribute copy from a reader to a writer.
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Tools.Xml
{
    /// <summary>
    /// Creation of XML writers and small writing helpers.
    /// </summary>
    public static class Writing
    {
        private const string XmlnsNamespace = "http://www.w3.org/2000/xmlns/";

        /// <summary>
        /// Writer into <paramref name="output"/>; the text is there once the writer is flushed or closed
        /// (<see cref="CloseBuffer"/> does both).
        /// </summary>
        /// <param name="omitXmlDeclaration">True to write no XML declaration.</param>
        /// <param name="indent">True to indent the elements.</param>
        /// <param name="output">Where the text goes.</param>
        public static XmlWriter CreateXmlWriter(bool omitXmlDeclaration, bool indent, StringBuilder output)
        {
            if (output == null)
            {
                throw new ArgumentNullException("output");
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = omitXmlDeclaration;
            settings.Indent = indent;
            settings.Encoding = Encoding.UTF8;
            settings.ConformanceLevel = ConformanceLevel.Document;
            return XmlWriter.Create(output, settings);
        }

        /// <summary>Opens the root element of a buffer.</summary>
        public static void StartBuffer(XmlWriter writer, string rootName)
        {
            writer.WriteStartElement(rootName);
        }

        /// <summary>
        /// Opens the root element of a buffer in the default namespace <paramref name="defaultNamespace"/> and declares
        /// each (prefix, namespace) pair on it.
        /// </summary>
        public static void StartBuffer(XmlWriter writer, string rootName, string defaultNamespace,
            KeyValuePair<string, string>[] prefixes)
        {
            writer.WriteStartElement(string.Empty, rootName, defaultNamespace ?? string.Empty);
            if (prefixes != null)
            {
                foreach (KeyValuePair<string, string> prefix in prefixes)
                {
                    writer.WriteAttributeString("xmlns", prefix.Key, XmlnsNamespace, prefix.Value);
                }
            }
        }

        /// <summary>Closes every element still open, then flushes and closes the writer.</summary>
        public static void CloseBuffer(XmlWriter writer)
        {
            WriteState state = writer.WriteState;
            if (state == WriteState.Element || state == WriteState.Content || state == WriteState.Attribute)
            {
                writer.WriteEndDocument();
            }

            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Writes the attribute <paramref name="sourceAttribute"/> of the reader's current element as attribute
        /// <paramref name="destinationAttribute"/> of the writer's current element; nothing when the reader's element
        /// has no such attribute.
        /// </summary>
        public static void CopyAnAttribute(XmlReader reader, XmlWriter writer, string sourceAttribute,
            string destinationAttribute)
        {
            string value = reader.GetAttribute(sourceAttribute);
            if (value != null)
            {
                writer.WriteAttributeString(destinationAttribute, value);
            }
        }
    }
}
