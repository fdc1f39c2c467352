// Stand-in for the host framework's kernel (ArchitectureLayer.Architecture): the object a host creates to load
// modules of bricks, drive their lifecycle, save and open projects, and give the bricks the kernel services
// (services, files, elements, informations, states, modules, paths, PS3 database, user level).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ArchitectureLayer.Architecture.ElementsProvider;
using ArchitectureLayer.Informations;
using ArchitectureLayer.Services;
using KernelInterfaces.Architecture;

namespace ArchitectureLayer.Architecture
{
    /// <summary>
    /// The stand-in kernel. Typical use by a host:
    /// <code>
    /// Kernel kernel = new Kernel(root);                    // root holds data/ (Informations.xml, PS3DB.xml, modules)
    /// kernel.LoadModule(@"data\Host\module.config", @"data\Host\module.context");
    /// kernel.LoadModule(@"data\SystemDevice\module.config", @"data\SystemDevice\module.context");
    /// kernel.OpenProject("project.xml");                   // optional, before Start: LoadingData runs before Initializing
    /// kernel.Start();                                      // LoadingData, Initializing, Start
    /// kernel.AnnounceDomain("FDT");                        // NotifyDomainAdded on the information subscribers
    /// kernel.SaveProject("project.xml");                   // Saving
    /// kernel.Release();                                    // BeforeRelease, Stop, Releasing
    /// </code>
    /// Paths given to the host API are absolute or relative to the application root ('\' and '/' both separate).
    /// </summary>
    public class Kernel : IKernel
    {
        private readonly object outputLock = new object();
        private readonly string rootFolder;
        private readonly string binFolder;
        private readonly ServicesManager servicesManager;
        private readonly FilesManager filesManager = new FilesManager();
        private readonly ElementsRegistry elements = new ElementsRegistry();
        private readonly InformationsManager informationsManager;
        private readonly StatesManager statesManager = new StatesManager();
        private readonly ModulesManager modulesManager;
        private readonly PS3Database ps3Database;
        private readonly string domainId;
        private readonly string systemTag;
        private XmlElement pendingProjectData;
        private volatile UserLevel userLevel = UserLevel.APPLICATIVE_OBSERVER_ON_ACCESIT;

        /// <summary>
        /// Creates a kernel for an application root folder. The kernel's domain id, DTM id and system tag and the remote
        /// domains' informations come from data/Informations.xml, the PS3 database from data/PS3DB.xml (both optional).
        /// Binaries are looked for next to the kernel's assembly.
        /// </summary>
        public Kernel(string applicationRoot)
        {
            rootFolder = Path.GetFullPath(applicationRoot);
            binFolder = Path.GetDirectoryName(typeof(Kernel).Assembly.Location);
            Output = Console.Out;
            servicesManager = new ServicesManager(this);
            modulesManager = new ModulesManager(this);
            informationsManager = new InformationsManager(this, Path.Combine(rootFolder, Path.Combine("data", "Informations.xml")));
            ps3Database = new PS3Database(Path.Combine(rootFolder, Path.Combine("data", "PS3DB.xml")));
            domainId = informationsManager.DomainIdSetting ?? "Domain";
            systemTag = informationsManager.SystemTagSetting ?? (domainId + ".ModulesData");
        }

        /// <summary>Where the kernel and the stand-in bricks write what they show (one line each); Console.Out by default.</summary>
        public TextWriter Output { get; set; }

        /// <summary>Whether Start has been called (and Release not yet).</summary>
        internal bool IsStarted { get; private set; }

        /// <summary>Services of all bricks.</summary>
        public IServicesManager ServicesManager
        {
            get { return servicesManager; }
        }

        /// <summary>Access to the data files.</summary>
        public FilesManager FilesManager
        {
            get { return filesManager; }
        }

        /// <summary>Objects shared by key; every module and brick is there under its FullId.</summary>
        public IElementsProvider ElementsProvider
        {
            get { return elements; }
        }

        /// <summary>Informations of the local and remote domains.</summary>
        public InformationsManager InformationsManager
        {
            get { return informationsManager; }
        }

        /// <summary>Conditions and states.</summary>
        public StatesManager StatesManager
        {
            get { return statesManager; }
        }

        /// <summary>Loaded modules.</summary>
        public ModulesManager ModulesManager
        {
            get { return modulesManager; }
        }

        /// <summary>Level of the current user.</summary>
        public UserLevel UserLevel
        {
            get { return userLevel; }
            set { userLevel = value; }
        }

        /// <summary>Tag of this kernel instance (systemTag of data/Informations.xml, else DomainId + ".ModulesData").</summary>
        public string SystemTag
        {
            get { return systemTag; }
        }

        /// <summary>Id of the kernel's domain (domainId of data/Informations.xml, else "Domain").</summary>
        public string DomainId
        {
            get { return domainId; }
        }

        internal ElementsRegistry Elements
        {
            get { return elements; }
        }

        /// <summary>
        /// Loads a module: creates its bricks (kernel and owner set, Loading), registers their provided services, ports and
        /// informations, links the consumed ports its links (and the links of the modules loaded before) name, then calls
        /// OnLoadContext with each brick's context. After Start, the module is also initialized and started at once.
        /// </summary>
        /// <param name="moduleConfigurationPath">The module configuration file (see <see cref="ModulesManager"/>).</param>
        /// <param name="contextPath">The module context file, or null.</param>
        public IModule LoadModule(string moduleConfigurationPath, string contextPath)
        {
            return modulesManager.LoadStaticModule(
                ResolveRootPath(moduleConfigurationPath),
                string.IsNullOrEmpty(contextPath) ? null : ResolveRootPath(contextPath));
        }

        /// <summary>
        /// Starts the kernel: gives the opened project's data to the host-loaded modules (LoadingData, OnPostLoadData),
        /// calls Initializing on every brick, then Start on every brick, modules in load order.
        /// </summary>
        public void Start()
        {
            IsStarted = true;
            XmlElement projectData = pendingProjectData;
            pendingProjectData = null;
            if (projectData != null)
            {
                LoadProjectData(projectData);
            }
            foreach (Module module in modulesManager.Snapshot())
            {
                modulesManager.InitializeModule(module);
            }
            foreach (Module module in modulesManager.Snapshot())
            {
                modulesManager.StartModule(module);
            }
        }

        /// <summary>
        /// Saves the project: <c>&lt;SavedData name="DtmId" version="1.0.0.0"&gt;</c> holding one ModuleData per
        /// host-loaded module (the dynamic modules are saved by the bricks that create them).
        /// </summary>
        public XmlDocument SaveProject()
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("SavedData");
            root.SetAttribute("name", informationsManager.GetDtmId() ?? domainId);
            root.SetAttribute("version", "1.0.0.0");
            document.AppendChild(root);
            foreach (Module module in modulesManager.Snapshot())
            {
                if (!module.IsDynamic)
                {
                    module.Save(root);
                }
            }
            return document;
        }

        /// <summary>Saves the project to a file.</summary>
        public void SaveProject(string path)
        {
            SaveProject().Save(ResolveRootPath(path));
        }

        /// <summary>
        /// Opens a project saved by SaveProject: before Start, the data is kept for Start (LoadingData before
        /// Initializing); after Start, LoadingData and OnPostLoadData are called at once.
        /// </summary>
        public void OpenProject(XmlElement savedData)
        {
            if (IsStarted)
            {
                LoadProjectData(savedData);
            }
            else
            {
                pendingProjectData = savedData;
            }
        }

        /// <summary>Opens a project file saved by SaveProject.</summary>
        public void OpenProject(string path)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(ResolveRootPath(path));
            OpenProject(document.DocumentElement);
        }

        /// <summary>
        /// Makes a remote domain of data/Informations.xml visible: RemoteDomainAdded on every brick, then NotifyDomainAdded
        /// on every brick that is an IInformationSubscriber, with the ids of the domain's informations.
        /// </summary>
        public void AnnounceDomain(string remoteDomainId)
        {
            List<string> informations = informationsManager.AnnounceDomain(remoteDomainId) ?? new List<string>();
            foreach (Brick brick in modulesManager.GetBricks<Brick>())
            {
                brick.KernelRemoteDomainAdded(remoteDomainId, new List<string>(informations));
            }
            foreach (IInformationSubscriber subscriber in modulesManager.GetBricks<IInformationSubscriber>())
            {
                subscriber.NotifyDomainAdded(remoteDomainId, new List<string>(informations));
            }
        }

        /// <summary>Stops the running services, then releases every module (last loaded first): BeforeRelease, Stop, Releasing.</summary>
        public void Release()
        {
            servicesManager.StopAllServices();
            modulesManager.ReleaseModules(modulesManager.Snapshot());
            IsStarted = false;
            TextWriter output = Output;
            if (output != null)
            {
                output.Flush();
            }
        }

        /// <summary>Absolute path of a data file: relative to the owner's module folder, or to the application root when the owner is null (or not a brick or module).</summary>
        public string GetFullAbsoluteDataPath(IArchitectureElement owner, string relativePath)
        {
            string folder = rootFolder;
            Brick brick = owner as Brick;
            Module module = brick != null ? brick.ArchitectureOwner as Module : owner as Module;
            if (module != null && module.DataFolder != null)
            {
                folder = module.DataFolder;
            }
            return Resolve(folder, relativePath);
        }

        /// <summary>Absolute path of a file relative to the binaries folder (the folder of the kernel's assembly).</summary>
        public string GetFullAbsoluteBinPath(string relativePath)
        {
            return Resolve(binFolder, relativePath);
        }

        /// <summary>Absolute path of a file relative to the bitmaps folder (bitmaps/ under the application root).</summary>
        public string GetFullAbsoluteBitmapsPath(string relativePath)
        {
            return Resolve(Path.Combine(rootFolder, "bitmaps"), relativePath);
        }

        /// <summary>Value of a root key of data/PS3DB.xml; null when absent.</summary>
        public string ReadPS3DBValueFromRoot(string key)
        {
            return ps3Database.ReadValue(key);
        }

        /// <summary>Full keys (parent key, '\', sub-key name) of the sub-keys of a key of data/PS3DB.xml.</summary>
        public IEnumerable<string> GetPS3DBSubPropertiesKeys(string key)
        {
            return ps3Database.GetSubKeys(key);
        }

        /// <summary>Value of a key path of data/PS3DB.xml; null when absent.</summary>
        public string ReadPS3DBValue(string key)
        {
            return ps3Database.ReadValue(key);
        }

        /// <summary>Writes the list of loaded modules on the output.</summary>
        public void NotifyArchitectureUpdated()
        {
            List<string> ids = new List<string>();
            foreach (Module module in modulesManager.Snapshot())
            {
                ids.Add(module.Id);
            }
            WriteOutput("ARCHITECTURE " + string.Join(",", ids.ToArray()));
        }

        /// <summary>Writes one line on the output (thread-safe).</summary>
        public void WriteOutput(string line)
        {
            TextWriter output = Output;
            if (output == null)
            {
                return;
            }
            lock (outputLock)
            {
                output.WriteLine(line);
                output.Flush();
            }
        }

        private void LoadProjectData(XmlElement savedData)
        {
            foreach (XmlNode node in savedData.SelectNodes("ModuleData"))
            {
                XmlElement moduleData = (XmlElement)node;
                Module module = modulesManager.FindModule(moduleData.GetAttribute("moduleId"));
                if (module != null && !module.IsDynamic)
                {
                    module.LoadData(moduleData);
                }
            }
        }

        private string ResolveRootPath(string path)
        {
            return Resolve(rootFolder, path);
        }

        private static string Resolve(string folder, string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                return folder;
            }
            string normalized = relativePath.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            return Path.GetFullPath(Path.IsPathRooted(normalized) ? normalized : Path.Combine(folder, normalized));
        }
    }
}
