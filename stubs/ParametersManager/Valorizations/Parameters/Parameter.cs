// Stand-in for the host parameters manager's parameters (ParametersManager.Valorizations.Parameters):
// IParameter and its implementation, a named set of attributes ("Value", "editing", ...).
using System.Collections.Generic;
using ParametersManager.Valorizations.Attributes;

namespace ParametersManager.Valorizations.Parameters
{
    /// <summary>
    /// A parameter: a named set of attributes.
    /// </summary>
    public interface IParameter : IElement
    {
        /// <summary>Whether the parameter belongs to the saved project data.</summary>
        bool Persisted { get; }

        /// <summary>The attribute of that id, or null.</summary>
        IExtendedAttribute GetAttribute(string id);

        /// <summary>The attributes by id.</summary>
        Dictionary<string, IExtendedAttribute> GetAttributes();
    }

    /// <summary>
    /// Parameter of the stand-in parameters manager.
    /// </summary>
    public class Parameter : IParameter
    {
        private readonly AttributeSet attributes;

        /// <summary>Creates a parameter with no attribute.</summary>
        public Parameter(string id, bool persisted)
        {
            Id = id;
            Persisted = persisted;
            attributes = new AttributeSet(this);
        }

        /// <inheritdoc />
        public string Id { get; private set; }

        /// <inheritdoc />
        public bool Persisted { get; set; }

        /// <summary>The configuration holding the parameter.</summary>
        public IElement Parent { get; internal set; }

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

        /// <summary>The attributes, in declaration order.</summary>
        public IList<AttributeBase> GetAttributeList()
        {
            return attributes.All();
        }

        /// <summary>Adds (or replaces) an attribute.</summary>
        public AttributeBase AddAttribute(AttributeBase attribute)
        {
            return attributes.Add(attribute);
        }

        /// <summary>Deep copy, with no subscriber.</summary>
        public Parameter Clone()
        {
            Parameter copy = new Parameter(Id, Persisted);
            foreach (AttributeBase attribute in GetAttributeList())
            {
                copy.AddAttribute(attribute.Clone(attribute.Id));
            }
            return copy;
        }
    }
}
