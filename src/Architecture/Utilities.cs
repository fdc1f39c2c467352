using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace RENLAVO.SysDev.Architecture
{
    /// <summary>
    /// Helpers of the device bricks: reading attribute values of context XML nodes and
    /// instantiating the classes of an assembly.
    /// </summary>
    public static class Utilities
    {
        #region XML

        /// <summary>
        /// Gets, for each requested attribute name, the list of its values over the child nodes selected by an XPath,
        /// in document order. The dictionary holds every requested name, with an empty list when no node was selected;
        /// a selected node without the attribute gives an empty string, so that the lists stay aligned per node.
        /// </summary>
        /// <param name="parentNode">The node the XPath is applied to (may be null).</param>
        /// <param name="childNodesXPath">The XPath selecting the child nodes.</param>
        /// <param name="attributeNames">The names of the attributes to read.</param>
        /// <returns>The values of each attribute, keyed by attribute name.</returns>
        public static IDictionary<string, IList<string>> _GetXmlNodeAttributesValues(
            XmlNode parentNode,
            string childNodesXPath,
            params string[] attributeNames)
        {
            // A repeated name keeps a single list, so duplicates in attributeNames add no extra
            // entries.
            IDictionary<string, IList<string>> values = new Dictionary<string, IList<string>>();
            if (attributeNames == null)
            {
                return values;
            }
            foreach (string attributeName in attributeNames)
            {
                if (!values.ContainsKey(attributeName))
                {
                    values.Add(attributeName, new List<string>());
                }
            }
            // Every requested name is already present here, so a null parent or an empty XPath
            // still returns each name with an empty list.
            if ((parentNode == null) || string.IsNullOrEmpty(childNodesXPath))
            {
                return values;
            }
            // An XPath that does not parse throws from SelectNodes, and nothing here catches it.
            XmlNodeList childNodes = parentNode.SelectNodes(childNodesXPath);
            if (childNodes == null)
            {
                return values;
            }
            foreach (XmlNode childNode in childNodes)
            {
                foreach (KeyValuePair<string, IList<string>> attributeValues in values)
                {
                    // Nodes such as text or comments have no attribute collection. They still add
                    // an empty string, so every list holds one entry per selected node.
                    XmlAttribute attribute = (childNode.Attributes != null) ? childNode.Attributes[attributeValues.Key] : null;
                    attributeValues.Value.Add((attribute != null) ? attribute.Value : string.Empty);
                }
            }
            return values;
        }

        #endregion

        #region Assemblies

        /// <summary>
        /// Loads an assembly (or reuses it when an assembly with the same location is already loaded) and creates an
        /// instance of every public non-abstract class of it assignable to <typeparamref name="T"/> which has a public
        /// constructor accepting the given arguments. Classes without such a constructor are skipped.
        /// </summary>
        /// <typeparam name="T">The type of the instances.</typeparam>
        /// <param name="absoluteAssemblyPath">The absolute path of the assembly.</param>
        /// <param name="constructionParameters">The arguments of the constructors.</param>
        /// <returns>The created instances.</returns>
        public static IEnumerable<T> _GetClassTypeInstancesFromAssembly<T>(
            string absoluteAssemblyPath,
            object[] constructionParameters)
        {
            List<T> instances = new List<T>();
            Assembly assembly = _GetAssembly(absoluteAssemblyPath);
            if (assembly == null)
            {
                return instances;
            }
            // Null arguments are treated as an empty array, which selects a public parameterless
            // constructor.
            object[] arguments = constructionParameters ?? new object[0];
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                // When some types fail to load, the loadable ones are still used. The failed
                // entries are null in this array and the loop skips them.
                types = exception.Types;
            }
            foreach (Type type in types)
            {
                // Open generic types cannot be instantiated, so they are excluded along with
                // abstract and non-public classes.
                if ((type == null) || !type.IsClass || type.IsAbstract || type.ContainsGenericParameters
                    || !(type.IsPublic || type.IsNestedPublic) || !typeof(T).IsAssignableFrom(type))
                {
                    continue;
                }
                ConstructorInfo constructor = _FindConstructor(type, arguments);
                if (constructor != null)
                {
                    // An exception from a constructor escapes this method, and the instances
                    // already created are not returned.
                    instances.Add((T)constructor.Invoke(arguments));
                }
            }
            return instances;
        }

        private static Assembly _GetAssembly(string absoluteAssemblyPath)
        {
            if (string.IsNullOrEmpty(absoluteAssemblyPath))
            {
                return null;
            }
            // The location match is an exact, case-sensitive string comparison. The same file
            // given with other casing or separators therefore reaches LoadFrom.
            foreach (Assembly loadedAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                string location = string.Empty;
                try
                {
                    location = loadedAssembly.Location;
                }
                catch (NotSupportedException)
                {
                    // Dynamic assemblies have no location.
                }
                if (!string.IsNullOrEmpty(location) && location.Equals(absoluteAssemblyPath))
                {
                    return loadedAssembly;
                }
            }
            return Assembly.LoadFrom(absoluteAssemblyPath);
        }

        private static ConstructorInfo _FindConstructor(Type type, object[] arguments)
        {
            foreach (ConstructorInfo constructor in type.GetConstructors(BindingFlags.Public | BindingFlags.Instance))
            {
                ParameterInfo[] parameters = constructor.GetParameters();
                if (parameters.Length != arguments.Length)
                {
                    continue;
                }
                bool matches = true;
                for (int i = 0; (i < parameters.Length) && matches; i++)
                {
                    Type parameterType = parameters[i].ParameterType;
                    if (arguments[i] == null)
                    {
                        // A null argument fits a reference type or a Nullable<T> parameter, never
                        // a plain value type.
                        matches = !parameterType.IsValueType || (Nullable.GetUnderlyingType(parameterType) != null);
                    }
                    else
                    {
                        matches = parameterType.IsInstanceOfType(arguments[i]);
                    }
                }
                if (matches)
                {
                    // The first matching constructor wins. Reflection does not guarantee
                    // constructor order, so with several compatible overloads the choice is not
                    // fixed.
                    return constructor;
                }
            }
            return null;
        }

        #endregion
    }
}
