// Stand-in for the host parameters manager's model store (ParametersManager): the models of one parameters manager,
// loading of model files and buffers, saved values, and resolution of element paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Model;

namespace ParametersManager
{
    /// <summary>
    /// The models of one parameters manager. Saved values (ModelData) for a model not loaded yet are kept and applied
    /// when that model is loaded.
    /// </summary>
    internal sealed class ModelRepository
    {
        private readonly List<ParametersModel> models = new List<ParametersModel>();
        private readonly Dictionary<string, List<XmlElement>> pendingModelData = new Dictionary<string, List<XmlElement>>();
        private readonly object owner;

        /// <summary>Creates an empty store; owner is the sender of the value changes made by loading.</summary>
        public ModelRepository(object owner)
        {
            this.owner = owner;
        }

        /// <summary>Reads a file's text (set by the brick to go through the kernel's files manager).</summary>
        public Func<string, string> ReadFile { get; set; }

        /// <summary>Turns a relative path into an absolute one (set by the brick), or null.</summary>
        public Func<string, string> ResolveRelativePath { get; set; }

        public ParametersModel GetModel(string id)
        {
            lock (models)
            {
                return models.Find(m => m.Id == id);
            }
        }

        public IList<ParametersModel> GetModels()
        {
            lock (models)
            {
                return models.ToArray();
            }
        }

        /// <summary>
        /// Resolves "[pmId|]MDL#model|..." to an element; a first node that is not of a known kind must equal ownPMId.
        /// </summary>
        public object Resolve(string path, string ownPMId)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string first = ElementPath._GetFirstNode(path);
            string kind;
            string id;
            ElementPath._SplitNode(first, out kind, out id);
            if (kind == null)
            {
                if (first != ownPMId)
                {
                    return null;
                }
                path = ElementPath._RemoveFirstNode(path);
                ElementPath._SplitNode(ElementPath._GetFirstNode(path), out kind, out id);
            }
            if (kind != "MDL")
            {
                return null;
            }
            ParametersModel model = GetModel(id);
            if (model == null)
            {
                return null;
            }
            string rest = ElementPath._RemoveFirstNode(path);
            return rest.Length == 0 ? model : model.ResolvePath(rest);
        }

        /// <summary>Loads a resource: XML text when it starts with '&lt;', else a file path.</summary>
        public void Load(string groupId, string resource)
        {
            if (string.IsNullOrEmpty(resource))
            {
                throw new ArgumentException("No parameters model resource given");
            }
            string text = resource.TrimStart();
            if (!text.StartsWith("<", StringComparison.Ordinal))
            {
                text = ReadResourceFile(resource);
            }
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(text);

            IList<ParametersModel> loaded = ModelXml.ReadModels(document, groupId, GetOrCreateModel);
            foreach (XmlElement modelData in ModelXml.FindModelData(document))
            {
                ApplyOrKeep(modelData);
            }
            foreach (ParametersModel model in loaded)
            {
                ApplyPending(model);
            }
        }

        /// <summary>Saved values of a model, or null when it is not loaded.</summary>
        public string Save(string modelId, bool persistedOnly)
        {
            ParametersModel model = GetModel(modelId);
            return model == null ? null : ModelXml.WriteModelData(model, persistedOnly);
        }

        /// <summary>Whether the text is a resource (XML or an existing file) rather than a group id.</summary>
        public bool LooksLikeResource(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            return text.TrimStart().StartsWith("<", StringComparison.Ordinal) || FindFile(text) != null;
        }

        private ParametersModel GetOrCreateModel(string id, string groupId)
        {
            lock (models)
            {
                ParametersModel model = models.Find(m => m.Id == id);
                if (model == null)
                {
                    model = new ParametersModel(id, groupId);
                    models.Add(model);
                }
                return model;
            }
        }

        private void ApplyOrKeep(XmlElement modelData)
        {
            string modelId = modelData.GetAttribute("modelId");
            ParametersModel model = GetModel(modelId);
            if (model != null)
            {
                ModelXml.ApplyModelData(modelData, model, owner);
                return;
            }
            lock (pendingModelData)
            {
                List<XmlElement> list;
                if (!pendingModelData.TryGetValue(modelId, out list))
                {
                    list = new List<XmlElement>();
                    pendingModelData[modelId] = list;
                }
                list.Add(modelData);
            }
        }

        private void ApplyPending(ParametersModel model)
        {
            List<XmlElement> list;
            lock (pendingModelData)
            {
                if (!pendingModelData.TryGetValue(model.Id, out list))
                {
                    return;
                }
                pendingModelData.Remove(model.Id);
            }
            foreach (XmlElement modelData in list)
            {
                ModelXml.ApplyModelData(modelData, model, owner);
            }
        }

        private string ReadResourceFile(string path)
        {
            string found = FindFile(path);
            if (found == null)
            {
                throw new FileNotFoundException("Parameters model file not found: " + path, path);
            }
            return ReadFile != null ? ReadFile(found) : File.ReadAllText(found);
        }

        /// <summary>The path as given, with '\' as '/', or resolved by the brick when relative; null when no file exists.</summary>
        private string FindFile(string path)
        {
            List<string> candidates = new List<string> { path, path.Replace('\\', '/') };
            if (ResolveRelativePath != null && !Path.IsPathRooted(path.Replace('\\', '/')))
            {
                string resolved = ResolveRelativePath(path);
                if (resolved != null)
                {
                    candidates.Add(resolved);
                    candidates.Add(resolved.Replace('\\', '/'));
                }
            }
            foreach (string candidate in candidates)
            {
                try
                {
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
                catch (ArgumentException)
                {
                }
            }
            return null;
        }
    }
}
