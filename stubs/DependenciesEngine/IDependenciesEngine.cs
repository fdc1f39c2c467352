// Stand-in for the host's dependencies engine port (DependenciesEngine.IDependenciesEngine).
using ArchitectureLayer.Architecture;
using ParametersManager.Architecture;

namespace DependenciesEngine
{
    /// <summary>
    /// Port of the dependencies engine: rules that set attributes of the registered parameters managers when other
    /// attributes change, loaded from files by group.
    /// </summary>
    public interface IDependenciesEngine : IFunctionalPort
    {
        /// <summary>Adds a parameters manager whose attributes the rules may read and set.</summary>
        void RegisterAttributeProvider(IParametersManagerPort provider);

        /// <summary>Removes a parameters manager; the rules stop watching its attributes.</summary>
        void UnregisterAttributeProvider(IParametersManagerPort provider);

        /// <summary>Loads a rules file under the kernel's domain id as group; with apply, its sets and rules are applied at once.</summary>
        void LoadDependenciesFile(string path, bool apply);

        /// <summary>Loads a rules file under a group id; with apply, its sets and rules are applied at once.</summary>
        void LoadDependencies(string groupId, string path, bool apply, object reserved);

        /// <summary>Removes every rule loaded under the group id.</summary>
        void UnloadDependenciesFromGroup(string groupId);
    }
}
