// Stand-in for the host parameters manager's groups (ParametersManager.Valorizations.Groups):
// IGroup and its implementation, a view over parameters of the model's configurations, with attributes and subgroups.
using System.Collections.Generic;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Valorizations.Groups
{
    /// <summary>
    /// A group: attributes (labels...), subgroups and references to parameters of the model.
    /// </summary>
    public interface IGroup : IElement
    {
        /// <summary>Whether the group is a root group of its model.</summary>
        bool IsRoot { get; }

        /// <summary>The subgroups, in declaration order.</summary>
        IList<IGroup> GetSubgroups();

        /// <summary>The referenced parameters that exist, in declaration order.</summary>
        IList<IParameter> GetParameters();

        /// <summary>The group's attribute of that id, or null.</summary>
        IExtendedAttribute GetAttribute(string id);
    }

    /// <summary>
    /// Group of the stand-in parameters manager. Parameters are referenced by model-relative paths
    /// ("CFG#a|CFG#b|PRM#p"), resolved on each call through the resolver given by the model.
    /// </summary>
    public class Group : IGroup
    {
        private readonly AttributeSet attributes;
        private readonly List<Group> subgroups = new List<Group>();
        private readonly List<string> parameterPaths = new List<string>();
        private System.Func<string, IParameter> parameterResolver;

        /// <summary>Creates an empty group.</summary>
        public Group(string id)
        {
            Id = id;
            attributes = new AttributeSet(this);
        }

        /// <inheritdoc />
        public string Id { get; private set; }

        /// <inheritdoc />
        public bool IsRoot
        {
            get { return !(Parent is Group); }
        }

        /// <summary>The model or group holding this group.</summary>
        public IElement Parent { get; internal set; }

        /// <summary>Resolves a model-relative parameter path (set by the model).</summary>
        internal System.Func<string, IParameter> ParameterResolver
        {
            get
            {
                return parameterResolver;
            }
            set
            {
                parameterResolver = value;
                foreach (IGroup sub in GetSubgroups())
                {
                    ((Group)sub).ParameterResolver = value;
                }
            }
        }

        /// <inheritdoc />
        public IList<IGroup> GetSubgroups()
        {
            lock (subgroups)
            {
                return subgroups.ConvertAll<IGroup>(g => g);
            }
        }

        /// <inheritdoc />
        public IList<IParameter> GetParameters()
        {
            List<IParameter> result = new List<IParameter>();
            System.Func<string, IParameter> resolver = ParameterResolver;
            if (resolver == null)
            {
                return result;
            }
            foreach (string path in GetParameterPaths())
            {
                IParameter parameter = resolver(path);
                if (parameter != null)
                {
                    result.Add(parameter);
                }
            }
            return result;
        }

        /// <inheritdoc />
        public IExtendedAttribute GetAttribute(string id)
        {
            return attributes.Get(id);
        }

        /// <summary>The attributes, in declaration order.</summary>
        public IList<AttributeBase> GetAttributeList()
        {
            return attributes.All();
        }

        /// <summary>The model-relative paths of the referenced parameters.</summary>
        public IList<string> GetParameterPaths()
        {
            lock (parameterPaths)
            {
                return parameterPaths.ToArray();
            }
        }

        /// <summary>Adds (or replaces) an attribute.</summary>
        public AttributeBase AddAttribute(AttributeBase attribute)
        {
            return attributes.Add(attribute);
        }

        /// <summary>Adds a subgroup, or returns the existing one of that id.</summary>
        public Group AddSubgroup(Group group)
        {
            return ElementList.AddOrGet(subgroups, group, g => { g.Parent = this; g.ParameterResolver = ParameterResolver; });
        }

        /// <summary>Adds a reference to a parameter (model-relative path).</summary>
        public void AddParameterPath(string path)
        {
            lock (parameterPaths)
            {
                if (!parameterPaths.Contains(path))
                {
                    parameterPaths.Add(path);
                }
            }
        }

        /// <summary>The subgroup of that id at any depth below this group, or null.</summary>
        public Group FindDescendant(string id)
        {
            foreach (IGroup sub in GetSubgroups())
            {
                Group group = (Group)sub;
                if (group.Id == id)
                {
                    return group;
                }
                Group found = group.FindDescendant(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
