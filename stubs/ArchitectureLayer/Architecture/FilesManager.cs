// Stand-in for the host framework's files manager (ArchitectureLayer.Architecture): access to the data files,
// which here are plain files on disk (the data folder is never zipped).
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace ArchitectureLayer.Architecture
{
    /// <summary>
    /// Access to the data files of the application (plain files on disk).
    /// </summary>
    public class FilesManager
    {
        /// <summary>Whether the data folder is a zip archive; always false here.</summary>
        public bool DataFolderZipped
        {
            get { return false; }
        }

        /// <summary>Text of the file.</summary>
        public string BuildStringReader(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>Loads the file into the document (a new one when null) and returns it.</summary>
        public XmlDocument BuildXmlDocument(string path, XmlDocument document)
        {
            XmlDocument result = document ?? new XmlDocument();
            result.XmlResolver = null;
            result.Load(path);
            return result;
        }

        /// <summary>Reader settings validating against the schema file, reporting to the handler.</summary>
        public XmlReaderSettings BuildXmlReaderSettings(string xsdPath, ValidationEventHandler validationEventHandler)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            if (!string.IsNullOrEmpty(xsdPath))
            {
                settings.Schemas.Add(null, xsdPath);
                settings.ValidationType = ValidationType.Schema;
            }
            if (validationEventHandler != null)
            {
                settings.ValidationEventHandler += validationEventHandler;
            }
            return settings;
        }

        /// <summary>Whether the file exists.</summary>
        public bool IsFileExist(string path)
        {
            return File.Exists(path);
        }

        /// <summary>Paths of the files in the folder (the data folder is a plain folder).</summary>
        public string[] GetAbsoulteDataPathFromZip(string folder)
        {
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }

        /// <summary>Path of a file readable from disk: the file itself, since nothing is zipped.</summary>
        public string[] ExtractFileToIsoLatedStorage(string path)
        {
            return File.Exists(path) ? new[] { path } : new string[0];
        }

        /// <summary>Releases the data archive; nothing to release here.</summary>
        public void DisposeZipFile()
        {
        }
    }
}
