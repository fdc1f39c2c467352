// Stand-in for the host parameters manager's port (ParametersManager.Architecture.IParametersManagerPort).
using System.Collections.Generic;
using ArchitectureLayer.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Model;

namespace ParametersManager.Architecture
{
    /// <summary>
    /// Port of a parameters manager: models loaded from XML, elements found by path, model values saved and restored.
    /// Paths: "[PMId|]MDL#model|CFG#conf|CFG#sub|PRM#param|ATB#attribute[|PRP#property]" or "[PMId|]MDL#model|GRP#group|ATB#attribute".
    /// </summary>
    public interface IParametersManagerPort : IFunctionalPort
    {
        /// <summary>Identifier of this parameters manager, accepted as the first node of a path.</summary>
        string PMId { get; }

        /// <summary>Id of the brick providing the port.</summary>
        string Id { get; }

        /// <summary>The attribute (or attribute property) at that path, or null.</summary>
        IAttribute GetAttribute(string path);

        /// <summary>The model, configuration, group, parameter, attribute or property at that path, or null.</summary>
        object GetElement(string path);

        /// <summary>The model of that id, or null.</summary>
        IModel GetModel(string id);

        /// <summary>The loaded models, in load order.</summary>
        IEnumerable<IModel> GetModels();

        /// <summary>Loads models and/or saved model values from a file path or an XML text, tagging new models with the group id.</summary>
        void LoadModelFromResource(string groupId, string resource, object reserved);

        /// <summary>Two-argument form; either argument may be the resource (file path or XML text), the other the group id.</summary>
        void LoadModelFromResource(string first, string second);

        /// <summary>Loads each resource (file path or XML text) of the list.</summary>
        void LoadModelsFromFiles(string groupId, IList<string> resources);

        /// <summary>XML text of the current values of every attribute of a model (a ModelData element); null for an unknown model.</summary>
        string SaveModelData(string modelId);
    }
}
