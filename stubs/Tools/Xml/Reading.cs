// Stand-in for the host tool library's XML reading helpers (Tools.Xml.Reading): XML readers over a string or a
// data file, optionally validated against XSD files, and a "mandatory element" lookup.
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Tools.Xml
{
    /// <summary>
    /// Creation of XML readers and small reading helpers.
    /// </summary>
    /// <remarks>
    /// The three flags of <c>CreateXmlReader</c> are, in order: ignore whitespace, ignore comments, ignore processing
    /// instructions. When schema paths are given, the reader validates against them while it reads and throws an
    /// <see cref="XmlSchemaValidationException"/> on the first error; null or empty paths are ignored; a path naming
    /// no file throws a <see cref="FileNotFoundException"/>.
    /// </remarks>
    public static class Reading
    {
        /// <summary>Reader over an XML text, whitespace, comments and processing instructions kept.</summary>
        public static XmlReader CreateXmlReader(string xml)
        {
            return CreateXmlReader(xml, false, false, false, null);
        }

        /// <summary>Reader over an XML text.</summary>
        public static XmlReader CreateXmlReader(string xml, bool ignoreWhitespace, bool ignoreComments,
            bool ignoreProcessingInstructions)
        {
            return CreateXmlReader(xml, ignoreWhitespace, ignoreComments, ignoreProcessingInstructions, null);
        }

        /// <summary>Reader over an XML text, validated against the given schema files.</summary>
        public static XmlReader CreateXmlReader(string xml, bool ignoreWhitespace, bool ignoreComments,
            bool ignoreProcessingInstructions, string[] xsdPaths)
        {
            if (xml == null)
            {
                throw new ArgumentNullException("xml");
            }

            XmlReaderSettings settings = CreateSettings(ignoreWhitespace, ignoreComments, ignoreProcessingInstructions, xsdPaths);
            return XmlReader.Create(new StringReader(xml), settings);
        }

        /// <summary>
        /// Reader over a data file. When the files manager says the data folder is zipped, the text comes from the
        /// files manager and no validation is done (as everywhere else in the host); otherwise the file is read from
        /// disk and validated against the given schema files.
        /// </summary>
        public static XmlReader CreateXmlReaderFromFile(global::ArchitectureLayer.Architecture.FilesManager filesManager,
            string path, bool ignoreWhitespace, bool ignoreComments, string[] xsdPaths)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            if (filesManager != null && filesManager.DataFolderZipped)
            {
                string text = filesManager.BuildStringReader(path);
                if (text == null)
                {
                    throw new FileNotFoundException("XML file not found in the data folder.", path);
                }
                return XmlReader.Create(new StringReader(text), CreateSettings(ignoreWhitespace, ignoreComments, true, null));
            }

            string filePath = ExistingPath(path);
            if (filePath == null)
            {
                throw new FileNotFoundException("XML file not found.", path);
            }

            XmlReaderSettings settings = CreateSettings(ignoreWhitespace, ignoreComments, true, xsdPaths);
            settings.CloseInput = true;
            return XmlReader.Create(new StreamReader(filePath, true), settings);
        }

        /// <summary>
        /// Moves the reader to the element of that name: stays on it when the reader is already there, otherwise
        /// reads forward to the next one. Throws an <see cref="XmlException"/> when there is none.
        /// </summary>
        public static void ReadToMandatoryElement(XmlReader reader, string elementName)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            if (reader.NodeType == XmlNodeType.Attribute)
            {
                reader.MoveToElement();
            }

            if (reader.NodeType == XmlNodeType.Element && reader.Name == elementName)
            {
                return;
            }

            if (!reader.ReadToFollowing(elementName))
            {
                throw new XmlException(string.Format("Mandatory element \"{0}\" not found.", elementName));
            }
        }

        /// <summary>The path itself when a file is there, else the path with '\' turned into the platform separator when that one exists, else null.</summary>
        internal static string ExistingPath(string path)
        {
            if (File.Exists(path))
            {
                return path;
            }

            string converted = path.Replace('\\', Path.DirectorySeparatorChar);
            return File.Exists(converted) ? converted : null;
        }

        private static XmlReaderSettings CreateSettings(bool ignoreWhitespace, bool ignoreComments,
            bool ignoreProcessingInstructions, string[] xsdPaths)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = ignoreWhitespace;
            settings.IgnoreComments = ignoreComments;
            settings.IgnoreProcessingInstructions = ignoreProcessingInstructions;
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;

            if (xsdPaths != null)
            {
                foreach (string xsdPath in xsdPaths)
                {
                    if (string.IsNullOrEmpty(xsdPath))
                    {
                        continue;
                    }

                    string schemaPath = ExistingPath(xsdPath);
                    if (schemaPath == null)
                    {
                        throw new FileNotFoundException("XML schema not found.", xsdPath);
                    }

                    settings.Schemas.Add(null, Path.GetFullPath(schemaPath));
                }

                if (settings.Schemas.Count > 0)
                {
                    settings.ValidationType = ValidationType.Schema;
                }
            }

            return settings;
        }
    }
}
