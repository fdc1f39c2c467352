// Stand-in for the host parameters manager's models (ParametersManager.Valorizations.Model):
// IModel and its implementation, root configurations and groups, and resolution of model-relative paths.
using System.Collections.Generic;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Valorizations.Model
{
    /// <summary>
    /// A parameters model: root configurations and groups.
    /// </summary>
    public interface IModel : IElement
    {
        /// <summary>The root configuration of that id, else the first configuration of that id at any depth, or null.</summary>
        IConfiguration GetConfiguration(string id);

        /// <summary>The root configurations, in declaration order.</summary>
        IList<IConfiguration> GetRootConfigurations();

        /// <summary>The group of that id at any depth, or null.</summary>
        IGroup GetGroup(string id);
    }

    /// <summary>
    /// Model of the stand-in parameters manager.
    /// </summary>
    public class ParametersModel : IModel
    {
        private readonly List<Configuration> configurations = new List<Configuration>();
        private readonly List<Group> groups = new List<Group>();

        /// <summary>Creates an empty model.</summary>
        public ParametersModel(string id, string groupId)
        {
            Id = id;
            GroupId = groupId;
        }

        /// <inheritdoc />
        public string Id { get; private set; }

        /// <summary>Group id given when the model was first loaded (may be null).</summary>
        public string GroupId { get; private set; }

        /// <inheritdoc />
        public IConfiguration GetConfiguration(string id)
        {
            Configuration root = FindRootConfiguration(id);
            if (root != null)
            {
                return root;
            }
            foreach (IConfiguration configuration in GetRootConfigurations())
            {
                Configuration found = ((Configuration)configuration).FindDescendant(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <inheritdoc />
        public IList<IConfiguration> GetRootConfigurations()
        {
            lock (configurations)
            {
                return configurations.ConvertAll<IConfiguration>(c => c);
            }
        }

        /// <inheritdoc />
        public IGroup GetGroup(string id)
        {
            foreach (Group group in GetRootGroups())
            {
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

        /// <summary>The root groups, in declaration order.</summary>
        public IList<Group> GetRootGroups()
        {
            lock (groups)
            {
                return groups.ToArray();
            }
        }

        /// <summary>The root configuration of that id, or null.</summary>
        public Configuration FindRootConfiguration(string id)
        {
            lock (configurations)
            {
                return configurations.Find(c => c.Id == id);
            }
        }

        /// <summary>The root group of that id, or null.</summary>
        public Group FindRootGroup(string id)
        {
            lock (groups)
            {
                return groups.Find(g => g.Id == id);
            }
        }

        /// <summary>Adds a root configuration, or returns the existing one of that id.</summary>
        public Configuration AddConfiguration(Configuration configuration)
        {
            return ElementList.AddOrGet(configurations, configuration, c => c.Parent = this);
        }

        /// <summary>Adds a root group, or returns the existing one of that id.</summary>
        public Group AddGroup(Group group)
        {
            return ElementList.AddOrGet(groups, group, g => { g.Parent = this; g.ParameterResolver = path => ResolvePath(path) as IParameter; });
        }

        /// <summary>
        /// Resolves a model-relative path ("CFG#a|CFG#b|PRM#p|ATB#v|PRP#Enable", "GRP#g|ATB#label") to a configuration,
        /// group, parameter, attribute or property; null when any node is missing. A first GRP node names a root group or,
        /// when there is none of that id, the group of that id at any depth (as <see cref="GetGroup"/>).
        /// </summary>
        public object ResolvePath(string path)
        {
            object current = this;
            foreach (string node in ElementPath._GetNodes(path))
            {
                string kind;
                string id;
                ElementPath._SplitNode(node, out kind, out id);
                current = Step(current, kind, id);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        private object Step(object current, string kind, string id)
        {
            switch (kind)
            {
                case "CFG":
                    if (current is ParametersModel)
                    {
                        return ((ParametersModel)current).FindRootConfiguration(id);
                    }
                    Configuration parentConfiguration = current as Configuration;
                    return parentConfiguration != null ? parentConfiguration.FindSubConfiguration(id) : null;
                case "GRP":
                    if (current is ParametersModel)
                    {
                        // A group right under the model node: a root group, else the group of that id at any depth
                        return ((ParametersModel)current).FindRootGroup(id) ?? ((ParametersModel)current).GetGroup(id);
                    }
                    Group parentGroup = current as Group;
                    if (parentGroup == null)
                    {
                        return null;
                    }
                    foreach (IGroup sub in parentGroup.GetSubgroups())
                    {
                        if (sub.Id == id)
                        {
                            return sub;
                        }
                    }
                    return null;
                case "PRM":
                    Configuration configuration = current as Configuration;
                    if (configuration != null)
                    {
                        return configuration.FindParameter(id);
                    }
                    Group group = current as Group;
                    if (group != null)
                    {
                        foreach (IParameter parameter in group.GetParameters())
                        {
                            if (parameter.Id == id)
                            {
                                return parameter;
                            }
                        }
                    }
                    return null;
                case "ATB":
                    if (current is Configuration)
                    {
                        return ((Configuration)current).GetAttribute(id);
                    }
                    if (current is Parameter)
                    {
                        return ((Parameter)current).GetAttribute(id);
                    }
                    if (current is Group)
                    {
                        return ((Group)current).GetAttribute(id);
                    }
                    return null;
                case "PRP":
                    IExtendedAttribute attribute = current as IExtendedAttribute;
                    return attribute != null ? attribute.GetProperty(id) : null;
                default:
                    return null;
            }
        }
    }
}
