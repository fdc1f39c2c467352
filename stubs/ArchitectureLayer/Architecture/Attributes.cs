// Stand-in for the host framework's architecture attributes (ArchitectureLayer.Architecture.Attributes):
// they mark the fields of a brick that the kernel registers (provided services, ports, informations) or links (consumed ports).
using System;

namespace ArchitectureLayer.Architecture.Attributes
{
    /// <summary>
    /// When a consumed port must be linked: before the brick initializes, lazily, or not at all.
    /// </summary>
    public enum InitializationRequired
    {
        False,
        Immediate,
        Lazy
    }

    /// <summary>
    /// Marks a field holding a service the kernel registers in the services manager once Loading has run.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class ProvidedServiceAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a field holding a functional port the brick provides under the given port name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class ProvidedPortAttribute : Attribute
    {
        /// <summary>Creates the attribute for the port name.</summary>
        public ProvidedPortAttribute(string portName)
        {
            PortName = portName;
        }

        /// <summary>Name of the provided port.</summary>
        public string PortName { get; private set; }
    }

    /// <summary>
    /// Marks a field holding an information the kernel registers in the informations manager once Loading has run.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class ProvidedInformationAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a public field the kernel sets to the provided port that the module configuration links to it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class ConsumedPortAttribute : Attribute
    {
        /// <summary>Creates the attribute for the port name and its initialization requirement.</summary>
        public ConsumedPortAttribute(string portName, InitializationRequired initializationRequired)
        {
            PortName = portName;
            InitializationRequired = initializationRequired;
        }

        /// <summary>Name of the consumed port.</summary>
        public string PortName { get; private set; }

        /// <summary>When the port must be linked.</summary>
        public InitializationRequired InitializationRequired { get; private set; }
    }

    /// <summary>
    /// Marks a class as a default service (or not); carried only, the kernel does not act on it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class DefaultServiceAttribute : Attribute
    {
        /// <summary>Marks the class as a default service.</summary>
        public DefaultServiceAttribute()
            : this(true)
        {
        }

        /// <summary>Marks the class as a default service or not.</summary>
        public DefaultServiceAttribute(bool isDefault)
        {
            IsDefault = isDefault;
        }

        /// <summary>Whether the class is a default service.</summary>
        public bool IsDefault { get; private set; }
    }
}
