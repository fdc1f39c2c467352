// Stand-in for the host command panel's command tools (DeviceView.CommandPanel.Commands.Generic): what a command
// loop and its components use to reach the kernel, the data paths and the data shared with the command services.
using System.Collections.Generic;
using System.IO;
using ArchitectureLayer.Architecture;

namespace DeviceView.CommandPanel.Commands.Generic
{
    /// <summary>
    /// Tool given to a command loop and its components.
    /// </summary>
    public interface ICommandTool
    {
        /// <summary>Data shared with the command services (given to them as their argument), by id.</summary>
        Dictionary<string, object> CommandData { get; }

        /// <summary>Absolute path of a data file, relative to the owner's data folder, or to the application root when owner is null; null without a kernel.</summary>
        string GetFullAbsoluteDataPath(IArchitectureElement owner, string relativePath);

        /// <summary>Absolute path of a file of the command panel owner's data folder; null when there is no such file.</summary>
        string GetFullAbsoluteDataPathFromCommandPanelOwner(string relativePath);
    }

    /// <summary>
    /// Command tool working with the kernel and the element owning the command panel.
    /// </summary>
    public class DefaultCommandTool : ICommandTool
    {
        /// <summary>Creates a tool with no kernel, no owner and no data.</summary>
        public DefaultCommandTool()
        {
        }

        /// <summary>The kernel used to resolve the paths.</summary>
        public IKernel Kernel { get; set; }

        /// <summary>The element owning the command panel (its data folder holds the panel's files).</summary>
        public IArchitectureElement ArchitectureElementOwner { get; set; }

        /// <inheritdoc />
        public Dictionary<string, object> CommandData { get; set; }

        /// <inheritdoc />
        public string GetFullAbsoluteDataPath(IArchitectureElement owner, string relativePath)
        {
            IKernel kernel = Kernel;
            return kernel != null ? kernel.GetFullAbsoluteDataPath(owner, relativePath) : null;
        }

        /// <inheritdoc />
        public string GetFullAbsoluteDataPathFromCommandPanelOwner(string relativePath)
        {
            IKernel kernel = Kernel;
            if (kernel == null || ArchitectureElementOwner == null)
            {
                return null;
            }

            string path = kernel.GetFullAbsoluteDataPath(ArchitectureElementOwner, relativePath);
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            global::ArchitectureLayer.Architecture.FilesManager filesManager = kernel.FilesManager;
            bool exists = filesManager != null && filesManager.DataFolderZipped
                ? filesManager.IsFileExist(path)
                : File.Exists(path) || File.Exists(path.Replace('\\', Path.DirectorySeparatorChar));
            return exists ? path : null;
        }
    }
}
