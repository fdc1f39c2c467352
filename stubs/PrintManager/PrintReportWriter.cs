// Stand-in for the host print manager's report output (PrintManager.Report): writes what the providers give into an
// XML report file.
// Format: <PrintReport>{<Group label>…</Group> | <Model id owner>
//           <Data id provider context title>(the provider's XML, or its text when not XML) | <Error message/></Data>*
//         </Model>}*</PrintReport>
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace PrintManager.Report
{
    /// <summary>
    /// Writes a print report file.
    /// </summary>
    public sealed class PrintReportWriter : IDisposable
    {
        private readonly XmlWriter writer;
        private bool closed;

        /// <summary>Creates the file (and its folder) and opens the PrintReport root.</summary>
        public PrintReportWriter(string outputPath)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(outputPath));
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = new UTF8Encoding(false);
            writer = XmlWriter.Create(outputPath, settings);
            writer.WriteStartDocument();
            writer.WriteStartElement("PrintReport");
        }

        /// <summary>Opens a group of the printable data hierarchy.</summary>
        public void BeginGroup(string label)
        {
            writer.WriteStartElement("Group");
            writer.WriteAttributeString("label", label ?? string.Empty);
        }

        /// <summary>Closes the current group.</summary>
        public void EndGroup()
        {
            writer.WriteEndElement();
        }

        /// <summary>Opens the part of one model.</summary>
        public void BeginModel(string modelId, string ownerId)
        {
            writer.WriteStartElement("Model");
            writer.WriteAttributeString("id", modelId ?? string.Empty);
            writer.WriteAttributeString("owner", ownerId ?? string.Empty);
        }

        /// <summary>Closes the current model.</summary>
        public void EndModel()
        {
            writer.WriteEndElement();
        }

        /// <summary>Writes one printable data: the provider's content, or the error met while getting it.</summary>
        public void WriteData(string id, string providerId, string context, string title, string content, string error)
        {
            writer.WriteStartElement("Data");
            writer.WriteAttributeString("id", id ?? string.Empty);
            writer.WriteAttributeString("provider", providerId ?? string.Empty);
            writer.WriteAttributeString("context", context ?? string.Empty);
            writer.WriteAttributeString("title", title ?? string.Empty);
            if (error != null)
            {
                writer.WriteStartElement("Error");
                writer.WriteAttributeString("message", error);
                writer.WriteEndElement();
            }
            else if (!string.IsNullOrEmpty(content))
            {
                string body = WithoutDeclaration(content);
                if (IsXmlFragment(body))
                {
                    writer.WriteRaw(body);
                }
                else
                {
                    writer.WriteString(content);
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>Closes every open element and the file.</summary>
        public void Dispose()
        {
            if (closed)
            {
                return;
            }
            closed = true;
            writer.WriteEndDocument();
            writer.Close();
        }

        private static string WithoutDeclaration(string content)
        {
            string trimmed = content.TrimStart();
            if (trimmed.StartsWith("<?xml", StringComparison.Ordinal))
            {
                int end = trimmed.IndexOf("?>", StringComparison.Ordinal);
                if (end >= 0)
                {
                    return trimmed.Substring(end + 2);
                }
            }
            return content;
        }

        private static bool IsXmlFragment(string content)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(content), settings))
                {
                    bool hasElement = false;
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            hasElement = true;
                        }
                    }
                    return hasElement;
                }
            }
            catch (XmlException)
            {
                return false;
            }
        }
    }
}
