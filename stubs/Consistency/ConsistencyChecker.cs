// Stand-in for the host's installation consistency library (Consistency): checks the components data of an installation
// (the "ComponentsDatas" value of the project database) with plain rules and lists the errors and warnings found.
//
// Input: any XML document. The components are its descendant elements named "Component"; when there is none, the element
// children of the root. Rules (codes below 100 are errors, from 100 warnings, as the brick reads them):
//   001 component without id                    args: position of the component (1-based)
//   002 id used by several components           args: id, number of components using it
//   003 component without type                  args: id
//   101 no component at all                     no argument
//   102 same address used twice under a parent  args: address, first component id, second component id
// Dump format: <ConsistencyErrors count="n"><Error code="001" level="Error|Warning"><Argument value="…"/>*</Error>*</ConsistencyErrors>
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Consistency
{
    /// <summary>
    /// An XML document handed to the consistency checker.
    /// </summary>
    public class XmlDocumentCom : XmlDocument
    {
        /// <summary>Creates an empty document that resolves no external resource.</summary>
        public XmlDocumentCom()
        {
            XmlResolver = null;
        }
    }

    /// <summary>
    /// One error or warning: a numeric code and up to three arguments.
    /// </summary>
    public class ConsistencyError
    {
        /// <summary>Creates the error.</summary>
        public ConsistencyError(int code, params string[] arguments)
        {
            Code = code;
            Arguments = arguments ?? new string[0];
        }

        /// <summary>Numeric code (below 100: error; otherwise warning).</summary>
        public int Code { get; private set; }

        /// <summary>Arguments of the message.</summary>
        public string[] Arguments { get; private set; }

        /// <summary>Whether the entry is an error rather than a warning.</summary>
        public bool IsError
        {
            get { return Code < 100; }
        }
    }

    /// <summary>
    /// The errors and warnings found by a check.
    /// </summary>
    public class ErrorList
    {
        private readonly List<ConsistencyError> errors = new List<ConsistencyError>();

        /// <summary>Whether anything (error or warning) was found.</summary>
        public bool hasErrors
        {
            get { return errors.Count > 0; }
        }

        /// <summary>Adds an entry.</summary>
        public void Add(int code, params string[] arguments)
        {
            errors.Add(new ConsistencyError(code, arguments));
        }

        /// <summary>Replaces the content of the document with the list (format in the file header).</summary>
        public void DumpToXml(XmlDocument document)
        {
            document.RemoveAll();
            XmlElement root = document.CreateElement("ConsistencyErrors");
            root.SetAttribute("count", errors.Count.ToString(CultureInfo.InvariantCulture));
            document.AppendChild(root);
            foreach (ConsistencyError error in errors)
            {
                XmlElement errorElement = document.CreateElement("Error");
                errorElement.SetAttribute("code", error.Code.ToString("000", CultureInfo.InvariantCulture));
                errorElement.SetAttribute("level", error.IsError ? "Error" : "Warning");
                foreach (string argument in error.Arguments)
                {
                    XmlElement argumentElement = document.CreateElement("Argument");
                    argumentElement.SetAttribute("value", argument ?? string.Empty);
                    errorElement.AppendChild(argumentElement);
                }
                root.AppendChild(errorElement);
            }
        }
    }

    /// <summary>
    /// Checks the components data of an installation (rules in the file header).
    /// </summary>
    public class ConsistencyChecker
    {
        /// <summary>Error: component without id.</summary>
        public const int MissingId = 1;

        /// <summary>Error: id used by several components.</summary>
        public const int DuplicateId = 2;

        /// <summary>Error: component without type.</summary>
        public const int MissingType = 3;

        /// <summary>Warning: no component.</summary>
        public const int NoComponent = 101;

        /// <summary>Warning: same address used twice under one parent.</summary>
        public const int DuplicateAddress = 102;

        /// <summary>Runs every rule on the document.</summary>
        public ErrorList CheckConsistency(XmlDocumentCom document)
        {
            ErrorList result = new ErrorList();
            List<XmlElement> components = FindComponents(document);
            if (components.Count == 0)
            {
                result.Add(NoComponent);
                return result;
            }

            Dictionary<string, int> idCounts = new Dictionary<string, int>();
            List<string> idOrder = new List<string>();
            for (int i = 0; i < components.Count; i++)
            {
                XmlElement component = components[i];
                string id = component.GetAttribute("id");
                if (id.Length == 0)
                {
                    result.Add(MissingId, (i + 1).ToString(CultureInfo.InvariantCulture));
                    continue;
                }
                if (idCounts.ContainsKey(id))
                {
                    idCounts[id]++;
                }
                else
                {
                    idCounts.Add(id, 1);
                    idOrder.Add(id);
                }
                if (component.GetAttribute("type").Length == 0)
                {
                    result.Add(MissingType, id);
                }
            }
            foreach (string id in idOrder)
            {
                if (idCounts[id] > 1)
                {
                    result.Add(DuplicateId, id, idCounts[id].ToString(CultureInfo.InvariantCulture));
                }
            }

            // Addresses are compared between components of the same parent.
            Dictionary<XmlNode, Dictionary<string, string>> addressesByParent = new Dictionary<XmlNode, Dictionary<string, string>>();
            foreach (XmlElement component in components)
            {
                string address = component.GetAttribute("address");
                if (address.Length == 0)
                {
                    continue;
                }
                Dictionary<string, string> addresses;
                if (!addressesByParent.TryGetValue(component.ParentNode, out addresses))
                {
                    addresses = new Dictionary<string, string>();
                    addressesByParent.Add(component.ParentNode, addresses);
                }
                string firstId;
                if (addresses.TryGetValue(address, out firstId))
                {
                    result.Add(DuplicateAddress, address, firstId, component.GetAttribute("id"));
                }
                else
                {
                    addresses.Add(address, component.GetAttribute("id"));
                }
            }
            return result;
        }

        private static List<XmlElement> FindComponents(XmlDocument document)
        {
            List<XmlElement> components = new List<XmlElement>();
            if (document == null || document.DocumentElement == null)
            {
                return components;
            }
            foreach (XmlNode node in document.DocumentElement.GetElementsByTagName("Component"))
            {
                components.Add((XmlElement)node);
            }
            if (components.Count == 0)
            {
                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {
                    XmlElement element = node as XmlElement;
                    if (element != null)
                    {
                        components.Add(element);
                    }
                }
            }
            return components;
        }
    }
}
