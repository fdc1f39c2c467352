using System.Xml;

namespace RENLAVO.SysDev.Architecture
{
    /// <summary>
    /// A module of the topology which is not a device: it is associated with a device and saves its own data.
    /// </summary>
    public interface IAdditionalModule
    {
        /// <summary>
        /// Gets the identifier of the additional module.
        /// </summary>
        string AdditionalModuleId { get; }

        /// <summary>
        /// Gets the full identifier of the module.
        /// </summary>
        string FullId { get; }

        /// <summary>
        /// Gets or sets the device the module is associated with.
        /// </summary>
        IDeviceBrick AssociatedDevice { get; set; }

        /// <summary>
        /// Saves the data of the module under the given element (as a ModuleData element).
        /// </summary>
        /// <param name="moduleDataElement">The element receiving the data.</param>
        void Save(XmlElement moduleDataElement);

        /// <summary>
        /// Restores the data of the module from a ModuleData element.
        /// </summary>
        /// <param name="moduleDataElement">The saved data.</param>
        void LoadData(XmlElement moduleDataElement);

        /// <summary>
        /// Initializes the module once it is linked in the topology.
        /// </summary>
        void InitializeModule();
    }
}
