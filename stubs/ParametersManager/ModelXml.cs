// Stand-in for the host parameters manager's model file reader and writer (ParametersManager): reads the stand-in's own
// model XML format (Model/Configuration/Parameter/Group/Attribute/Property/Item) and the saved-values format (ModelData/Value).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager
{
    /// <summary>
    /// Reads model definitions and saved values, writes saved values.
    /// </summary>
    internal static class ModelXml
    {
        /// <summary>Name of the element holding the saved values of one model.</summary>
        public const string ModelDataElement = "ModelData";

        /// <summary>Creates an attribute of a type name of the model format (case-insensitive); throws for an unknown type.</summary>
        public static AttributeBase CreateAttribute(string type, string id)
        {
            switch ((type ?? "String").Trim().ToLowerInvariant())
            {
                case "boolean":
                case "bool":
                    return new BooleanAttribute(id);
                case "string":
                    return new StringAttribute(id);
                case "double":
                    return new DoubleAttribute(id);
                case "int16":
                    return new Int16Attribute(id);
                case "int32":
                case "int":
                    return new Int32Attribute(id);
                case "int64":
                    return new Int64Attribute(id);
                case "uint16":
                    return new UInt16Attribute(id);
                case "uint32":
                case "uint":
                    return new UInt32Attribute(id);
                case "uint64":
                    return new UInt64Attribute(id);
                case "listofstrings":
                    return new ListOfStringsAttribute(id);
                case "uint32enum":
                    return new UInt32EnumAttribute(id);
                case "int32enum":
                    return new Int32EnumAttribute(id);
                case "uint16enum":
                    return new UInt16EnumAttribute(id);
                case "circularqueueofpairdouble":
                    return new CircularQueueOfPairDoubleAttribute(id);
                default:
                    throw new FormatException("Unknown attribute type '" + type + "' for attribute '" + id + "'");
            }
        }

        /// <summary>Reads every Model element of the document (the root or below it) into the repository's models.</summary>
        public static IList<ParametersModel> ReadModels(XmlDocument document, string groupId, Func<string, string, ParametersModel> getOrCreateModel)
        {
            List<ParametersModel> result = new List<ParametersModel>();
            foreach (XmlElement modelElement in SelfAndDescendants(document.DocumentElement, "Model"))
            {
                ParametersModel model = getOrCreateModel(RequiredId(modelElement), groupId);
                foreach (XmlElement child in ChildElements(modelElement))
                {
                    if (child.Name == "Configuration")
                    {
                        ReadConfiguration(child, model.AddConfiguration(new Configuration(RequiredId(child))));
                    }
                    else if (child.Name == "Group")
                    {
                        ReadGroup(child, model.AddGroup(new Group(RequiredId(child))));
                    }
                }
                result.Add(model);
            }
            return result;
        }

        /// <summary>The ModelData elements of the document (the root or below it).</summary>
        public static IList<XmlElement> FindModelData(XmlDocument document)
        {
            return SelfAndDescendants(document.DocumentElement, ModelDataElement);
        }

        /// <summary>Applies the Value children of a ModelData element to the model; values whose path is missing are skipped.</summary>
        public static void ApplyModelData(XmlElement modelData, ParametersModel model, object sender)
        {
            foreach (XmlElement value in ChildElements(modelData))
            {
                if (value.Name != "Value")
                {
                    continue;
                }
                IAttribute attribute = model.ResolvePath(value.GetAttribute("path")) as IAttribute;
                if (attribute != null)
                {
                    attribute.ChangeFromString(sender, value.GetAttribute("value"));
                }
            }
        }

        /// <summary>
        /// Writes the values of a model's attributes as a ModelData element. With persistedOnly, only the attributes of
        /// parameters marked persisted and the configuration attributes marked persisted are written.
        /// </summary>
        public static string WriteModelData(ParametersModel model, bool persistedOnly)
        {
            StringBuilder text = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = false };
            using (XmlWriter writer = XmlWriter.Create(text, settings))
            {
                writer.WriteStartElement(ModelDataElement);
                writer.WriteAttributeString("modelId", model.Id);
                foreach (IConfiguration configuration in model.GetRootConfigurations())
                {
                    WriteConfigurationValues(writer, (Configuration)configuration, ElementPath._CreateNode("CFG", configuration.Id), persistedOnly);
                }
                if (!persistedOnly)
                {
                    foreach (Group group in model.GetRootGroups())
                    {
                        WriteGroupValues(writer, group, ElementPath._CreateNode("GRP", group.Id));
                    }
                }
                writer.WriteEndElement();
            }
            return text.ToString();
        }

        private static void WriteConfigurationValues(XmlWriter writer, Configuration configuration, string path, bool persistedOnly)
        {
            WriteValues(writer, configuration.GetAttributeList().Where(a => !persistedOnly || configuration.PersistedAttributeIds.Contains(a.Id)), path);
            foreach (IParameter parameter in configuration.GetParameters())
            {
                if (!persistedOnly || parameter.Persisted)
                {
                    WriteValues(writer, ((Parameter)parameter).GetAttributeList(), ElementPath._CreatePathFromNodes(path, ElementPath._CreateNode("PRM", parameter.Id)));
                }
            }
            foreach (IConfiguration sub in configuration.GetSubConfigurations())
            {
                WriteConfigurationValues(writer, (Configuration)sub, ElementPath._CreatePathFromNodes(path, ElementPath._CreateNode("CFG", sub.Id)), persistedOnly);
            }
        }

        private static void WriteGroupValues(XmlWriter writer, Group group, string path)
        {
            WriteValues(writer, group.GetAttributeList(), path);
            foreach (IGroup sub in group.GetSubgroups())
            {
                WriteGroupValues(writer, (Group)sub, ElementPath._CreatePathFromNodes(path, ElementPath._CreateNode("GRP", sub.Id)));
            }
        }

        private static void WriteValues(XmlWriter writer, IEnumerable<AttributeBase> attributes, string path)
        {
            foreach (AttributeBase attribute in attributes)
            {
                writer.WriteStartElement("Value");
                writer.WriteAttributeString("path", ElementPath._CreatePathFromNodes(path, ElementPath._CreateNode("ATB", attribute.Id)));
                writer.WriteAttributeString("value", attribute.AsString());
                writer.WriteEndElement();
            }
        }

        private static void ReadConfiguration(XmlElement element, Configuration configuration)
        {
            foreach (XmlElement child in ChildElements(element))
            {
                switch (child.Name)
                {
                    case "Attribute":
                        MergeAttribute(child, configuration.GetAttribute(RequiredId(child)) as AttributeBase, a => configuration.AddAttribute(a));
                        if (ReadBool(child, "persisted", false))
                        {
                            configuration.PersistedAttributeIds.Add(RequiredId(child));
                        }
                        break;
                    case "Parameter":
                        Parameter parameter = configuration.AddParameter(new Parameter(RequiredId(child), ReadBool(child, "persisted", false)));
                        if (child.HasAttribute("persisted"))
                        {
                            parameter.Persisted = ReadBool(child, "persisted", false);
                        }
                        foreach (XmlElement attributeElement in ChildElements(child))
                        {
                            if (attributeElement.Name == "Attribute")
                            {
                                MergeAttribute(attributeElement, parameter.GetAttribute(RequiredId(attributeElement)) as AttributeBase, a => parameter.AddAttribute(a));
                            }
                        }
                        break;
                    case "Configuration":
                        ReadConfiguration(child, configuration.AddSubConfiguration(new Configuration(RequiredId(child))));
                        break;
                }
            }
        }

        private static void ReadGroup(XmlElement element, Group group)
        {
            foreach (XmlElement child in ChildElements(element))
            {
                switch (child.Name)
                {
                    case "Attribute":
                        MergeAttribute(child, group.GetAttribute(RequiredId(child)) as AttributeBase, a => group.AddAttribute(a));
                        break;
                    case "ParameterRef":
                        group.AddParameterPath(child.GetAttribute("path"));
                        break;
                    case "Group":
                        ReadGroup(child, group.AddSubgroup(new Group(RequiredId(child))));
                        break;
                }
            }
        }

        /// <summary>
        /// Defines an attribute from its element. An existing attribute of the same type keeps its identity (and its
        /// subscribers) and gets the new definition; otherwise a new attribute is added.
        /// </summary>
        private static void MergeAttribute(XmlElement element, AttributeBase existing, Action<AttributeBase> add)
        {
            AttributeBase attribute = CreateAttribute(element.GetAttribute("type"), RequiredId(element));
            DefineAttribute(element, attribute);
            if (existing != null && existing.TypeName == attribute.TypeName)
            {
                existing.Redefine(attribute, existing);
                return;
            }
            add(attribute);
        }

        private static void DefineAttribute(XmlElement element, AttributeBase attribute)
        {
            foreach (XmlElement child in ChildElements(element))
            {
                if (child.Name == "Item")
                {
                    AddEnumItem(attribute, child);
                }
                else if (child.Name == "Property")
                {
                    AttributeBase property = CreateAttribute(child.GetAttribute("type"), RequiredId(child));
                    DefineAttribute(child, property);
                    attribute.AddProperty(property);
                }
            }
            CircularQueueOfPairDoubleAttribute queue = attribute as CircularQueueOfPairDoubleAttribute;
            if (queue != null && element.HasAttribute("capacity"))
            {
                queue.Capacity = int.Parse(element.GetAttribute("capacity"), CultureInfo.InvariantCulture);
            }
            string defaultText = element.HasAttribute("default") ? element.GetAttribute("default") : element.GetAttribute("value");
            attribute.SetDefaultFromString(defaultText);
        }

        private static void AddEnumItem(AttributeBase attribute, XmlElement item)
        {
            string name = item.GetAttribute("name");
            string label = item.GetAttribute("label");
            string value = item.GetAttribute("value");
            if (attribute is EnumAttribute<uint>)
            {
                ((EnumAttribute<uint>)attribute).AddItem(name, uint.Parse(value, CultureInfo.InvariantCulture), label);
            }
            else if (attribute is EnumAttribute<int>)
            {
                ((EnumAttribute<int>)attribute).AddItem(name, int.Parse(value, CultureInfo.InvariantCulture), label);
            }
            else if (attribute is EnumAttribute<ushort>)
            {
                ((EnumAttribute<ushort>)attribute).AddItem(name, ushort.Parse(value, CultureInfo.InvariantCulture), label);
            }
            else
            {
                throw new FormatException("Attribute '" + attribute.Id + "' of type " + attribute.TypeName + " cannot have items");
            }
        }

        private static bool ReadBool(XmlElement element, string name, bool defaultValue)
        {
            return element.HasAttribute(name) ? AttributeBase.ParseBoolean(element.GetAttribute(name)) : defaultValue;
        }

        private static string RequiredId(XmlElement element)
        {
            string id = element.GetAttribute("id");
            if (string.IsNullOrEmpty(id))
            {
                throw new FormatException("Element <" + element.Name + "> has no id attribute");
            }
            return id;
        }

        private static IEnumerable<XmlElement> ChildElements(XmlElement element)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child != null)
                {
                    yield return child;
                }
            }
        }

        private static IList<XmlElement> SelfAndDescendants(XmlElement root, string name)
        {
            List<XmlElement> result = new List<XmlElement>();
            if (root == null)
            {
                return result;
            }
            if (root.Name == name)
            {
                result.Add(root);
                return result;
            }
            foreach (XmlNode node in root.GetElementsByTagName(name))
            {
                XmlElement element = (XmlElement)node;
                if (element.ParentNode != null && !HasAncestor(element, name))
                {
                    result.Add(element);
                }
            }
            return result;
        }

        private static bool HasAncestor(XmlElement element, string name)
        {
            for (XmlNode parent = element.ParentNode; parent != null; parent = parent.ParentNode)
            {
                if (parent.Name == name)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
