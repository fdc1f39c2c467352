// Stand-in for the host parameters manager's configurations (ParametersManager.Valorizations.Configurations):
// IConfiguration and its implementation, a named set of attributes, parameters and sub-configurations.
using System.Collections.Generic;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Valorizations.Configurations
{
    /// <summary>
    /// A configuration of a model: attributes, parameters and nested sub-configurations.
    /// </summary>
    public interface IConfiguration : IElement
    {
        /// <summary>The sub-configurations, in declaration order.</summary>
        IList<IConfiguration> GetSubConfigurations();

        /// <summary>The direct sub-configuration of that id, or null.</summary>
        IConfiguration GetSubConfiguration(string id);

        /// <summary>The configuration's own attribute of that id, or null.</summary>
        IExtendedAttribute GetAttribute(string id);

        /// <summary>The configuration's own attributes by id.</summary>
        Dictionary<string, IExtendedAttribute> GetAttributes();

        /// <summary>The parameters, in declaration order.</summary>
        IList<IParameter> GetParameters();

        /// <summary>The parameter of that id, or null.</summary>
        IParameter GetParameter(string id);
    }

    /// <summary>
    /// Configuration of the stand-in parameters manager.
    /// </summary>
    public class Configuration : IConfiguration
    {
        private readonly AttributeSet attributes;
        private readonly List<Configuration> subConfigurations = new List<Configuration>();
        private readonly List<Parameter> parameters = new List<Parameter>();

        /// <summary>Creates an empty configuration.</summary>
        public Configuration(string id)
        {
            Id = id;
            attributes = new AttributeSet(this);
        }

        /// <inheritdoc />
        public string Id { get; private set; }

        /// <summary>The model or configuration holding this configuration.</summary>
        public IElement Parent { get; internal set; }

        /// <inheritdoc />
        public IList<IConfiguration> GetSubConfigurations()
        {
            lock (subConfigurations)
            {
                return subConfigurations.ConvertAll<IConfiguration>(c => c);
            }
        }

        /// <inheritdoc />
        public IConfiguration GetSubConfiguration(string id)
        {
            return FindSubConfiguration(id);
        }

        /// <inheritdoc />
        public IExtendedAttribute GetAttribute(string id)
        {
            return attributes.Get(id);
        }

        /// <inheritdoc />
        public Dictionary<string, IExtendedAttribute> GetAttributes()
        {
            return attributes.AsDictionary();
        }

        /// <inheritdoc />
        public IList<IParameter> GetParameters()
        {
            lock (parameters)
            {
                return parameters.ConvertAll<IParameter>(p => p);
            }
        }

        /// <inheritdoc />
        public IParameter GetParameter(string id)
        {
            return FindParameter(id);
        }

        /// <summary>The direct sub-configuration of that id, or null.</summary>
        public Configuration FindSubConfiguration(string id)
        {
            lock (subConfigurations)
            {
                return subConfigurations.Find(c => c.Id == id);
            }
        }

        /// <summary>The parameter of that id, or null.</summary>
        public Parameter FindParameter(string id)
        {
            lock (parameters)
            {
                return parameters.Find(p => p.Id == id);
            }
        }

        /// <summary>The own attributes, in declaration order.</summary>
        public IList<AttributeBase> GetAttributeList()
        {
            return attributes.All();
        }

        /// <summary>Ids of the own attributes marked persisted="true" (saved with the persisted parameters).</summary>
        internal HashSet<string> PersistedAttributeIds { get; } = new HashSet<string>();

        /// <summary>Adds (or replaces) an attribute.</summary>
        public AttributeBase AddAttribute(AttributeBase attribute)
        {
            return attributes.Add(attribute);
        }

        /// <summary>Adds a sub-configuration, or returns the existing one of that id.</summary>
        public Configuration AddSubConfiguration(Configuration configuration)
        {
            return ElementList.AddOrGet(subConfigurations, configuration, c => c.Parent = this);
        }

        /// <summary>Adds a parameter, or returns the existing one of that id.</summary>
        public Parameter AddParameter(Parameter parameter)
        {
            return ElementList.AddOrGet(parameters, parameter, p => p.Parent = this);
        }

        /// <summary>Depth-first search of a configuration of that id below this one.</summary>
        public Configuration FindDescendant(string id)
        {
            foreach (IConfiguration sub in GetSubConfigurations())
            {
                Configuration configuration = (Configuration)sub;
                if (configuration.Id == id)
                {
                    return configuration;
                }
                Configuration found = configuration.FindDescendant(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Deep copy of the structure, definitions and values, under another id, with no subscriber.</summary>
        public Configuration Clone(string newId, System.Func<string, string> renameSubConfiguration)
        {
            Configuration copy = new Configuration(newId);
            foreach (AttributeBase attribute in GetAttributeList())
            {
                copy.AddAttribute(attribute.Clone(attribute.Id));
            }
            foreach (IParameter parameter in GetParameters())
            {
                copy.AddParameter(((Parameter)parameter).Clone());
            }
            foreach (IConfiguration sub in GetSubConfigurations())
            {
                copy.AddSubConfiguration(((Configuration)sub).Clone(renameSubConfiguration(sub.Id), renameSubConfiguration));
            }
            return copy;
        }
    }
}
