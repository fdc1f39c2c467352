// Stand-in for the host framework's modules manager (ArchitectureLayer.Architecture): loads modules from module
// configurations (creating their bricks by reflection, registering their provided services, ports and informations,
// linking their consumed ports), adds and removes dynamic modules, and saves and restores the modules' data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Informations;
using ArchitectureLayer.Services;

namespace ArchitectureLayer.Architecture
{
    /// <summary>
    /// Modules manager of the stand-in kernel.
    /// <para>Module configuration (module.config):</para>
    /// <code>
    /// &lt;ModuleConfiguration id="ModuleId"&gt;                       (id: used when the host loads the file; dynamic modules get the id of their Module element)
    ///   &lt;Bricks&gt;
    ///     &lt;Brick id="BrickId" class="Namespace.Class" assembly="SystemDevice.dll"&gt; (any content, handed to Loading) &lt;/Brick&gt;
    ///   &lt;/Bricks&gt;
    ///   &lt;Links&gt;
    ///     &lt;Link&gt;
    ///       &lt;ProvidedPort ownerId="ModuleA" functionalPortId="ModuleA.PortName.0"/&gt;
    ///       &lt;ConsumedPort ownerId="ModuleB" functionalPortId="ModuleB.PortName.0"/&gt;
    ///     &lt;/Link&gt;
    ///   &lt;/Links&gt;
    /// &lt;/ModuleConfiguration&gt;
    /// </code>
    /// <para>
    /// "{moduleId}" in the file is replaced by the module id. A port id is <c>&lt;moduleId&gt;.&lt;portName&gt;.&lt;n&gt;</c>, n counting
    /// the fields of that port name in the module (bricks in order, base-class fields first), from 0.
    /// </para>
    /// <para>Module context: <c>&lt;ModuleContext moduleId="ModuleId"&gt;&lt;BrickContext brickId="BrickId"&gt;...&lt;/BrickContext&gt;...&lt;/ModuleContext&gt;</c>;
    /// the BrickContext element is handed to the brick's OnLoadContext (null when absent).</para>
    /// </summary>
    public class ModulesManager
    {
        private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private readonly Kernel kernel;
        private readonly object modulesLock = new object();
        private readonly List<Module> modules = new List<Module>();
        private readonly List<PortLink> links = new List<PortLink>();
        private readonly List<ProvidedPortEntry> providedPorts = new List<ProvidedPortEntry>();
        private readonly List<ConsumedPortEntry> consumedPorts = new List<ConsumedPortEntry>();
        private readonly HashSet<Brick> initializedBricks = new HashSet<Brick>();
        private readonly HashSet<Brick> startedBricks = new HashSet<Brick>();

        internal ModulesManager(Kernel kernel)
        {
            this.kernel = kernel;
        }

        /// <summary>
        /// Saves the data of every module: a document whose root text is the compressed
        /// <c>&lt;ModulesData&gt;&lt;ModuleData moduleId="..."&gt;...&lt;/ModuleData&gt;...&lt;/ModulesData&gt;</c>.
        /// </summary>
        public XmlDocument SaveModulesData()
        {
            XmlDocument modulesData = new XmlDocument();
            XmlElement root = modulesData.CreateElement("ModulesData");
            modulesData.AppendChild(root);
            foreach (Module module in Snapshot())
            {
                module.Save(root);
            }
            XmlDocument result = new XmlDocument();
            XmlElement compressed = result.CreateElement("SavedModulesData");
            result.AppendChild(compressed);
            compressed.InnerText = CommonTools.IO.FilesManager.Compress(modulesData.OuterXml);
            return result;
        }

        /// <summary>Gives each loaded module its ModuleData element (matched by moduleId) of an uncompressed ModulesData document.</summary>
        public void LoadModulesData(XmlDocument modulesData)
        {
            if (modulesData == null || modulesData.DocumentElement == null)
            {
                return;
            }
            foreach (XmlNode node in modulesData.DocumentElement.SelectNodes("ModuleData"))
            {
                XmlElement moduleData = (XmlElement)node;
                Module module = FindModule(moduleData.GetAttribute("moduleId"));
                if (module != null)
                {
                    module.LoadData(moduleData);
                }
            }
        }

        /// <summary>
        /// Releases the modules whose ids are in toRemove, then creates, links, loads (OnLoadContext) and initializes the
        /// modules of modulesXml (<c>&lt;DynamicTopology&gt;&lt;Modules&gt;&lt;Module id module.config/&gt;&lt;/Modules&gt;&lt;Links&gt;...&lt;/Links&gt;&lt;/DynamicTopology&gt;</c>)
        /// with their contexts from contextXml (<c>&lt;Context name&gt;&lt;ModuleContext moduleId&gt;...&lt;/Context&gt;</c>), all before it returns.
        /// The new modules are started by PostInitializeDynamicModules.
        /// </summary>
        public void UpdateDynamicModules(List<string> toRemove, string modulesXml, string contextXml)
        {
            lock (modulesLock)
            {
                if (toRemove != null && toRemove.Count > 0)
                {
                    ReleaseModules(modules.FindAll(m => toRemove.Contains(m.Id)));
                }
                if (string.IsNullOrEmpty(modulesXml))
                {
                    return;
                }

                XmlDocument modulesDocument = new XmlDocument();
                modulesDocument.XmlResolver = null;
                modulesDocument.LoadXml(modulesXml);
                List<XmlElement> contexts = new List<XmlElement>();
                if (!string.IsNullOrEmpty(contextXml))
                {
                    XmlDocument contextDocument = new XmlDocument();
                    contextDocument.XmlResolver = null;
                    contextDocument.LoadXml(contextXml);
                    foreach (XmlNode node in contextDocument.DocumentElement.ChildNodes)
                    {
                        if (node is XmlElement)
                        {
                            contexts.Add((XmlElement)node);
                        }
                    }
                }

                List<Module> added = new List<Module>();
                XmlNodeList moduleNodes = modulesDocument.DocumentElement.SelectNodes("Modules/Module");
                for (int i = 0; i < moduleNodes.Count; i++)
                {
                    XmlElement moduleElement = (XmlElement)moduleNodes[i];
                    string moduleId = moduleElement.GetAttribute("id");
                    string configPath = kernel.GetFullAbsoluteDataPath(null, moduleElement.GetAttribute("module.config"));
                    XmlElement context = FindModuleContext(contexts, moduleId, i);
                    added.Add(CreateModule(moduleId, configPath, context, true));
                }
                AddLinks(modulesDocument.DocumentElement.SelectSingleNode("Links"), true);
                ApplyLinks();
                foreach (Module module in added)
                {
                    LoadContexts(module);
                }
                foreach (Module module in added)
                {
                    InitializeModule(module);
                }
            }
        }

        /// <summary>Starts the bricks of the dynamic modules created since the kernel started that are not started yet.</summary>
        public void PostInitializeDynamicModules()
        {
            if (!kernel.IsStarted)
            {
                return;
            }
            foreach (Module module in Snapshot())
            {
                if (module.IsDynamic)
                {
                    StartModule(module);
                }
            }
        }

        internal List<Module> Snapshot()
        {
            lock (modulesLock)
            {
                return new List<Module>(modules);
            }
        }

        internal List<T> GetBricks<T>() where T : class
        {
            List<T> result = new List<T>();
            foreach (Module module in Snapshot())
            {
                foreach (Brick brick in module.Bricks)
                {
                    T typed = brick as T;
                    if (typed != null)
                    {
                        result.Add(typed);
                    }
                }
            }
            return result;
        }

        internal Module FindModule(string moduleId)
        {
            lock (modulesLock)
            {
                return modules.Find(m => m.Id == moduleId);
            }
        }

        /// <summary>Loads a module for the host: create, link, load the contexts (the kernel initializes it on Start).</summary>
        internal Module LoadStaticModule(string configPath, string contextPath)
        {
            lock (modulesLock)
            {
                XmlDocument configuration = ReadConfiguration(configPath, null);
                string moduleId = configuration.DocumentElement.GetAttribute("id");
                if (string.IsNullOrEmpty(moduleId))
                {
                    moduleId = Path.GetFileNameWithoutExtension(configPath);
                }
                XmlElement context = null;
                if (!string.IsNullOrEmpty(contextPath))
                {
                    XmlDocument contextDocument = new XmlDocument();
                    contextDocument.XmlResolver = null;
                    contextDocument.LoadXml(File.ReadAllText(contextPath).Replace("{moduleId}", moduleId));
                    context = contextDocument.DocumentElement;
                    if (context.Name != "ModuleContext")
                    {
                        List<XmlElement> contexts = new List<XmlElement>();
                        foreach (XmlNode node in context.ChildNodes)
                        {
                            if (node is XmlElement)
                            {
                                contexts.Add((XmlElement)node);
                            }
                        }
                        context = FindModuleContext(contexts, moduleId, 0);
                    }
                }
                Module module = CreateModule(moduleId, configPath, context, false);
                ApplyLinks();
                LoadContexts(module);
                if (kernel.IsStarted)
                {
                    InitializeModule(module);
                    StartModule(module);
                }
                return module;
            }
        }

        internal void InitializeModule(Module module)
        {
            foreach (Brick brick in module.Bricks)
            {
                bool first;
                lock (modulesLock)
                {
                    first = initializedBricks.Add(brick);
                }
                if (first)
                {
                    brick.KernelInitializing();
                }
            }
        }

        internal void StartModule(Module module)
        {
            foreach (Brick brick in module.Bricks)
            {
                bool first;
                lock (modulesLock)
                {
                    first = startedBricks.Add(brick);
                }
                if (first)
                {
                    brick.Start();
                }
            }
        }

        /// <summary>
        /// Releases the modules (given in load order): BeforeRelease and Stop on all their bricks, PortReleasing on the
        /// consumers that stay, then Releasing, last loaded brick first.
        /// </summary>
        internal void ReleaseModules(List<Module> released)
        {
            lock (modulesLock)
            {
                List<Brick> bricks = new List<Brick>();
                foreach (Module module in released)
                {
                    bricks.AddRange(module.Bricks);
                }
                foreach (Brick brick in bricks)
                {
                    brick.BeforeRelease();
                }
                foreach (Brick brick in bricks)
                {
                    brick.Stop();
                }

                // Consumers that stay lose the ports of the released bricks.
                foreach (ConsumedPortEntry consumed in consumedPorts)
                {
                    if (consumed.LinkedTo != null && bricks.Contains(consumed.LinkedTo.Brick) && !bricks.Contains(consumed.Brick))
                    {
                        consumed.Brick.KernelPortReleasing(consumed.PortId, consumed.LinkedTo.Value as IFunctionalPort);
                        consumed.Field.SetValue(consumed.Brick, null);
                        consumed.LinkedTo = null;
                    }
                }

                for (int i = bricks.Count - 1; i >= 0; i--)
                {
                    Brick brick = bricks[i];
                    brick.KernelReleasing();
                    IServiceOwner owner = brick as IServiceOwner;
                    if (owner != null)
                    {
                        kernel.ServicesManager.UnregisterServices(owner);
                    }
                    kernel.InformationsManager.UnregisterInformations(brick);
                    kernel.Elements.UnregisterElement(brick.FullId, brick);
                    initializedBricks.Remove(brick);
                    startedBricks.Remove(brick);
                }

                HashSet<string> releasedIds = new HashSet<string>();
                foreach (Module module in released)
                {
                    releasedIds.Add(module.Id);
                    kernel.Elements.UnregisterElement(module.FullId, module);
                    modules.Remove(module);
                }
                providedPorts.RemoveAll(p => bricks.Contains(p.Brick));
                consumedPorts.RemoveAll(c => bricks.Contains(c.Brick));
                foreach (ConsumedPortEntry consumed in consumedPorts)
                {
                    if (consumed.LinkedTo != null && bricks.Contains(consumed.LinkedTo.Brick))
                    {
                        consumed.LinkedTo = null;
                    }
                }
                links.RemoveAll(l => l.Dynamic && (releasedIds.Contains(l.ProvidedOwnerId) || releasedIds.Contains(l.ConsumedOwnerId)));
            }
        }

        private Module CreateModule(string moduleId, string configPath, XmlElement moduleContext, bool isDynamic)
        {
            XmlDocument configuration = ReadConfiguration(configPath, moduleId);
            Module module = new Module(kernel, moduleId, Path.GetDirectoryName(Path.GetFullPath(configPath)), isDynamic);
            module.Context = moduleContext;
            modules.Add(module);
            kernel.Elements.RegisterElement(module.FullId, module);

            foreach (XmlNode node in configuration.DocumentElement.SelectNodes("Bricks/Brick"))
            {
                XmlElement brickElement = (XmlElement)node;
                Brick brick = CreateBrick(brickElement);
                brick.Attach(kernel, module, brickElement.GetAttribute("id"));
                module.Bricks.Add(brick);
                kernel.Elements.RegisterElement(brick.FullId, brick);
            }
            foreach (Brick brick in module.Bricks)
            {
                XmlDocument brickConfiguration = new XmlDocument();
                XmlElement brickElement = FindBrickElement(configuration, brick.Id);
                brickConfiguration.AppendChild(brickConfiguration.ImportNode(brickElement, true));
                brick.KernelLoading(brickConfiguration);
                RegisterProvidedFields(module, brick);
            }
            AddLinks(configuration.DocumentElement.SelectSingleNode("Links"), isDynamic);
            return module;
        }

        private static XmlElement FindBrickElement(XmlDocument configuration, string brickId)
        {
            foreach (XmlNode node in configuration.DocumentElement.SelectNodes("Bricks/Brick"))
            {
                XmlElement element = (XmlElement)node;
                if (element.GetAttribute("id") == brickId)
                {
                    return element;
                }
            }
            return null;
        }

        private static XmlDocument ReadConfiguration(string configPath, string moduleId)
        {
            string text = File.ReadAllText(configPath);
            if (moduleId != null)
            {
                text = text.Replace("{moduleId}", moduleId);
            }
            XmlDocument configuration = new XmlDocument();
            configuration.XmlResolver = null;
            configuration.LoadXml(text);
            return configuration;
        }

        private Brick CreateBrick(XmlElement brickElement)
        {
            string className = brickElement.GetAttribute("class");
            string assemblyName = brickElement.GetAttribute("assembly");
            Assembly assembly = FindAssembly(assemblyName);
            Type type = assembly.GetType(className, true);
            Brick brick = Activator.CreateInstance(type) as Brick;
            if (brick == null)
            {
                throw new InvalidOperationException(className + " is not a brick");
            }
            return brick;
        }

        private Assembly FindAssembly(string assemblyName)
        {
            string simpleName = assemblyName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
                || assemblyName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                ? Path.GetFileNameWithoutExtension(assemblyName)
                : assemblyName;
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(loaded.GetName().Name, simpleName, StringComparison.OrdinalIgnoreCase))
                {
                    return loaded;
                }
            }
            string path = kernel.GetFullAbsoluteBinPath(assemblyName);
            if (File.Exists(path))
            {
                return Assembly.LoadFrom(path);
            }
            return Assembly.Load(simpleName);
        }

        private static List<FieldInfo> GetFields(Type type)
        {
            List<Type> hierarchy = new List<Type>();
            for (Type current = type; current != null && current != typeof(Brick); current = current.BaseType)
            {
                hierarchy.Insert(0, current);
            }
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach (Type current in hierarchy)
            {
                fields.AddRange(current.GetFields(FieldFlags));
            }
            return fields;
        }

        private void RegisterProvidedFields(Module module, Brick brick)
        {
            foreach (FieldInfo field in GetFields(brick.GetType()))
            {
                if (field.IsDefined(typeof(ProvidedServiceAttribute), true))
                {
                    RegisterService(field.GetValue(brick) as Service);
                }
                if (field.IsDefined(typeof(ProvidedInformationAttribute), true))
                {
                    Information information = field.GetValue(brick) as Information;
                    if (information != null)
                    {
                        kernel.InformationsManager.RegisterInformation(information);
                    }
                }
                ProvidedPortAttribute provided = (ProvidedPortAttribute)Attribute.GetCustomAttribute(field, typeof(ProvidedPortAttribute));
                if (provided != null)
                {
                    ProvidedPortEntry entry = new ProvidedPortEntry();
                    entry.Module = module;
                    entry.Brick = brick;
                    entry.Value = field.GetValue(brick);
                    entry.PortId = NextPortId(module, provided.PortName, true);
                    providedPorts.Add(entry);
                }
                ConsumedPortAttribute consumed = (ConsumedPortAttribute)Attribute.GetCustomAttribute(field, typeof(ConsumedPortAttribute));
                if (consumed != null)
                {
                    ConsumedPortEntry entry = new ConsumedPortEntry();
                    entry.Module = module;
                    entry.Brick = brick;
                    entry.Field = field;
                    entry.PortId = NextPortId(module, consumed.PortName, false);
                    consumedPorts.Add(entry);
                }
            }
        }

        private void RegisterService(Service service)
        {
            if (service is SynchronousService)
            {
                kernel.ServicesManager.RegisterSynchronousService((SynchronousService)service);
            }
            else if (service is AsynchronousService)
            {
                kernel.ServicesManager.RegisterAsynchronousService((AsynchronousService)service);
            }
            else if (service is GraphicalService)
            {
                kernel.ServicesManager.RegisterGraphicalService((GraphicalService)service);
            }
        }

        private string NextPortId(Module module, string portName, bool provided)
        {
            string prefix = module.Id + "." + portName + ".";
            int index = 0;
            if (provided)
            {
                foreach (ProvidedPortEntry entry in providedPorts)
                {
                    if (entry.Module == module && entry.PortId.StartsWith(prefix, StringComparison.Ordinal))
                    {
                        index++;
                    }
                }
            }
            else
            {
                foreach (ConsumedPortEntry entry in consumedPorts)
                {
                    if (entry.Module == module && entry.PortId.StartsWith(prefix, StringComparison.Ordinal))
                    {
                        index++;
                    }
                }
            }
            return prefix + index;
        }

        private void AddLinks(XmlNode linksNode, bool dynamic)
        {
            if (linksNode == null)
            {
                return;
            }
            foreach (XmlNode node in linksNode.SelectNodes("Link"))
            {
                XmlElement provided = node.SelectSingleNode("ProvidedPort") as XmlElement;
                XmlElement consumed = node.SelectSingleNode("ConsumedPort") as XmlElement;
                if (provided == null || consumed == null)
                {
                    continue;
                }
                PortLink link = new PortLink();
                link.ProvidedOwnerId = provided.GetAttribute("ownerId");
                link.ProvidedPortId = provided.GetAttribute("functionalPortId");
                link.ConsumedOwnerId = consumed.GetAttribute("ownerId");
                link.ConsumedPortId = consumed.GetAttribute("functionalPortId");
                link.Dynamic = dynamic;
                links.Add(link);
            }
        }

        /// <summary>Links every consumed port named by a link whose two ends are loaded and that is not linked yet.</summary>
        private void ApplyLinks()
        {
            foreach (PortLink link in new List<PortLink>(links))
            {
                ProvidedPortEntry provided = providedPorts.Find(p => p.Module.Id == link.ProvidedOwnerId && p.PortId == link.ProvidedPortId);
                ConsumedPortEntry consumed = consumedPorts.Find(c => c.Module.Id == link.ConsumedOwnerId && c.PortId == link.ConsumedPortId);
                if (provided == null || consumed == null || consumed.LinkedTo != null)
                {
                    continue;
                }
                if (provided.Value == null || !consumed.Field.FieldType.IsInstanceOfType(provided.Value))
                {
                    kernel.ServicesManager.NotifyError(ErrorLevel.Error, "link " + link.ProvidedPortId + " -> " + link.ConsumedPortId
                        + ": the provided port does not fit the consumed port");
                    continue;
                }
                consumed.Field.SetValue(consumed.Brick, provided.Value);
                consumed.LinkedTo = provided;
                consumed.Brick.KernelPortInitialized(consumed.PortId, provided.Value as IFunctionalPort);
            }
        }

        private static void LoadContexts(Module module)
        {
            foreach (Brick brick in module.Bricks)
            {
                XmlElement brickContext = null;
                if (module.Context != null)
                {
                    foreach (XmlNode node in module.Context.ChildNodes)
                    {
                        XmlElement element = node as XmlElement;
                        if (element != null && element.Name == "BrickContext" && element.GetAttribute("brickId") == brick.Id)
                        {
                            brickContext = element;
                            break;
                        }
                    }
                }
                brick.KernelLoadContext(brickContext);
            }
        }

        private static XmlElement FindModuleContext(List<XmlElement> contexts, string moduleId, int position)
        {
            foreach (XmlElement context in contexts)
            {
                if (context.GetAttribute("moduleId") == moduleId)
                {
                    return context;
                }
            }
            if (position < contexts.Count && !contexts[position].HasAttribute("moduleId"))
            {
                return contexts[position];
            }
            return null;
        }

        private sealed class ProvidedPortEntry
        {
            public Module Module;
            public Brick Brick;
            public object Value;
            public string PortId;
        }

        private sealed class ConsumedPortEntry
        {
            public Module Module;
            public Brick Brick;
            public FieldInfo Field;
            public string PortId;
            public ProvidedPortEntry LinkedTo;
        }

        private sealed class PortLink
        {
            public string ProvidedOwnerId;
            public string ProvidedPortId;
            public string ConsumedOwnerId;
            public string ConsumedPortId;
            public bool Dynamic;
        }
    }
}
