// Stand-in for the host framework's architecture interfaces (ArchitectureLayer.Architecture): the functional port
// marker, the architecture element, the module and the kernel as the bricks see them.
using System.Collections.Generic;
using System.Xml;
using ArchitectureLayer.Services;
using KernelInterfaces.Architecture;

namespace ArchitectureLayer.Architecture
{
    /// <summary>
    /// Marker of every port interface a brick provides or consumes.
    /// </summary>
    public interface IFunctionalPort
    {
    }

    /// <summary>
    /// An element of the architecture (a brick or a module).
    /// </summary>
    public interface IArchitectureElement
    {
        /// <summary>Id of the element in the kernel: DomainId#ModuleId[#BrickId].</summary>
        string FullId { get; }
    }

    /// <summary>
    /// A module: a set of bricks loaded from one module configuration.
    /// </summary>
    public interface IModule : IArchitectureElement
    {
        /// <summary>Appends a ModuleData element holding the saved data of every brick of the module.</summary>
        void Save(XmlElement parent);

        /// <summary>Gives each brick its saved data from a ModuleData element (or an element holding one).</summary>
        void LoadData(XmlElement moduleData);
    }

    /// <summary>
    /// The kernel as the bricks see it.
    /// </summary>
    public interface IKernel
    {
        /// <summary>Services of all bricks.</summary>
        IServicesManager ServicesManager { get; }

        /// <summary>Access to the data files.</summary>
        FilesManager FilesManager { get; }

        /// <summary>Objects shared by key (every brick is there under its FullId).</summary>
        ElementsProvider.IElementsProvider ElementsProvider { get; }

        /// <summary>Informations of the local and remote domains.</summary>
        InformationsManager InformationsManager { get; }

        /// <summary>Conditions and states of the kernel.</summary>
        StatesManager StatesManager { get; }

        /// <summary>Loaded modules.</summary>
        ModulesManager ModulesManager { get; }

        /// <summary>Level of the current user.</summary>
        UserLevel UserLevel { get; set; }

        /// <summary>Tag of this kernel instance.</summary>
        string SystemTag { get; }

        /// <summary>Id of the kernel's domain.</summary>
        string DomainId { get; }

        /// <summary>Absolute path of a data file, relative to the owner brick's data folder, or to the application root when owner is null.</summary>
        string GetFullAbsoluteDataPath(IArchitectureElement owner, string relativePath);

        /// <summary>Absolute path of a file relative to the binaries folder.</summary>
        string GetFullAbsoluteBinPath(string relativePath);

        /// <summary>Absolute path of a file relative to the bitmaps folder.</summary>
        string GetFullAbsoluteBitmapsPath(string relativePath);

        /// <summary>Value of a root key of the PS3 database; null when absent.</summary>
        string ReadPS3DBValueFromRoot(string key);

        /// <summary>Keys of the sub-properties of a PS3 database key.</summary>
        IEnumerable<string> GetPS3DBSubPropertiesKeys(string key);

        /// <summary>Value of a PS3 database key (a path of keys separated by '\' or '/'); null when absent.</summary>
        string ReadPS3DBValue(string key);

        /// <summary>Tells the kernel the set of modules has changed.</summary>
        void NotifyArchitectureUpdated();
    }
}
