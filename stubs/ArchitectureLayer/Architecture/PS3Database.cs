// Stand-in for the host framework's PS3 database (read through ArchitectureLayer.Architecture.IKernel): a tree of keys
// read from a plain XML file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace ArchitectureLayer.Architecture
{
    /// <summary>
    /// Key tree read from a file laid out as
    /// <code>
    /// &lt;PS3DB&gt;
    ///   &lt;Key name="ComponentsDatas"&gt;(value: XML or text)&lt;/Key&gt;
    ///   &lt;Key name="Languages"&gt;&lt;Key name="1033"&gt;&lt;Key name="Help" value="..."/&gt;&lt;/Key&gt;&lt;/Key&gt;
    /// &lt;/PS3DB&gt;
    /// </code>
    /// A key's value is its value attribute, else its content other than its sub-keys (null when empty).
    /// Key paths separate names with '\' or '/'.
    /// </summary>
    internal sealed class PS3Database
    {
        private readonly XmlElement root;

        internal PS3Database(string path)
        {
            if (File.Exists(path))
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(path);
                root = document.DocumentElement;
            }
        }

        internal string ReadValue(string keyPath)
        {
            XmlElement key = Find(keyPath);
            if (key == null)
            {
                return null;
            }
            if (key.HasAttribute("value"))
            {
                return key.GetAttribute("value");
            }
            StringBuilder content = new StringBuilder();
            foreach (XmlNode child in key.ChildNodes)
            {
                if (child is XmlElement && child.Name == "Key")
                {
                    continue;
                }
                if (child is XmlText || child is XmlCDataSection)
                {
                    content.Append(child.Value);
                }
                else if (child is XmlElement)
                {
                    content.Append(child.OuterXml);
                }
            }
            string value = content.ToString().Trim();
            return value.Length == 0 ? null : value;
        }

        internal IEnumerable<string> GetSubKeys(string keyPath)
        {
            List<string> result = new List<string>();
            XmlElement key = Find(keyPath);
            if (key == null)
            {
                return result;
            }
            string prefix = string.Join("\\", Split(keyPath));
            foreach (XmlNode child in key.ChildNodes)
            {
                XmlElement subKey = child as XmlElement;
                if (subKey != null && subKey.Name == "Key")
                {
                    result.Add(prefix.Length == 0 ? subKey.GetAttribute("name") : prefix + "\\" + subKey.GetAttribute("name"));
                }
            }
            return result;
        }

        private XmlElement Find(string keyPath)
        {
            if (root == null || keyPath == null)
            {
                return null;
            }
            XmlElement current = root;
            foreach (string name in Split(keyPath))
            {
                XmlElement next = null;
                foreach (XmlNode child in current.ChildNodes)
                {
                    XmlElement element = child as XmlElement;
                    if (element != null && element.Name == "Key" && element.GetAttribute("name") == name)
                    {
                        next = element;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        private static string[] Split(string keyPath)
        {
            return keyPath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
