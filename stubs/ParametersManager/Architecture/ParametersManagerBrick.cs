// Stand-in for the host's parameters manager brick (ParametersManager.Architecture.ParametersManagerBrick): provides the
// port "ParametersManagerPort"; one instance per PM (Topology, Environment/extra data, each device's PM).
using System;
using System.Collections.Generic;
using System.Xml;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Model;

namespace ParametersManager.Architecture
{
    /// <summary>
    /// Parameters manager brick. Its PMId is the context attribute "pmId" when given, else the brick's FullId
    /// (DomainId#ModuleId#BrickId), so the instances of the same brick in different modules differ.
    /// Context element (any name): optional attribute pmId, and any number of descendants
    /// &lt;ModelFile file="brick-relative path" group="optional group id"/&gt; loaded in order.
    /// Saving writes &lt;ParametersManagerData version="1.0.0.0"&gt; with one ModelData per model holding the values of the
    /// persisted parameters and configuration attributes; LoadingData applies them (now, or when the model gets loaded).
    /// </summary>
    public class ParametersManagerBrick : Brick, IParametersManagerPort
    {
        /// <summary>The provided port (this brick), set in Loading.</summary>
        [ProvidedPort("ParametersManagerPort")]
        public IParametersManagerPort parameterManagerPort;

        private readonly ModelRepository repository;
        private string pmId;

        /// <summary>Creates the brick with no model.</summary>
        public ParametersManagerBrick()
        {
            repository = new ModelRepository(this);
            repository.ReadFile = ReadFile;
            repository.ResolveRelativePath = ResolveRelativePath;
        }

        /// <summary>Raised after models or saved values were loaded (lets the dependencies engine bind its rules).</summary>
        internal event EventHandler ModelsLoaded;

        /// <inheritdoc />
        public string PMId
        {
            get { return string.IsNullOrEmpty(pmId) ? FullId : pmId; }
        }

        /// <inheritdoc />
        public IAttribute GetAttribute(string path)
        {
            return repository.Resolve(path, PMId) as IAttribute;
        }

        /// <inheritdoc />
        public object GetElement(string path)
        {
            return repository.Resolve(path, PMId);
        }

        /// <inheritdoc />
        public IModel GetModel(string id)
        {
            return repository.GetModel(id);
        }

        /// <inheritdoc />
        public IEnumerable<IModel> GetModels()
        {
            foreach (ParametersModel model in repository.GetModels())
            {
                yield return model;
            }
        }

        /// <inheritdoc />
        public void LoadModelFromResource(string groupId, string resource, object reserved)
        {
            Load(groupId, resource);
        }

        /// <inheritdoc />
        public void LoadModelFromResource(string first, string second)
        {
            if (repository.LooksLikeResource(first) && !repository.LooksLikeResource(second))
            {
                Load(second, first);
            }
            else
            {
                Load(first, second);
            }
        }

        /// <inheritdoc />
        public void LoadModelsFromFiles(string groupId, IList<string> resources)
        {
            if (resources == null)
            {
                return;
            }
            foreach (string resource in resources)
            {
                Load(groupId, resource);
            }
        }

        /// <inheritdoc />
        public string SaveModelData(string modelId)
        {
            return repository.Save(modelId, false);
        }

        /// <summary>Sets the provided port.</summary>
        protected override void Loading(XmlDocument architectureElementConfiguration)
        {
            parameterManagerPort = this;
        }

        /// <summary>Reads the PMId and loads the model files named by the context.</summary>
        protected override void OnLoadContext(XmlElement elementContext)
        {
            if (elementContext == null)
            {
                return;
            }
            XmlElement withId = elementContext.HasAttribute("pmId")
                ? elementContext
                : elementContext.SelectSingleNode(".//*[@pmId]") as XmlElement;
            if (withId != null)
            {
                pmId = withId.GetAttribute("pmId");
            }
            foreach (XmlNode node in elementContext.SelectNodes(".//ModelFile"))
            {
                XmlElement modelFile = (XmlElement)node;
                string file = modelFile.GetAttribute("file");
                string path = kernel != null ? kernel.GetFullAbsoluteDataPath(this, file) : file;
                Load(modelFile.HasAttribute("group") ? modelFile.GetAttribute("group") : null, path);
            }
        }

        /// <summary>Writes the values of the persisted parameters of every model.</summary>
        protected override void Saving(XmlElement savedDataElement)
        {
            if (savedDataElement == null)
            {
                return;
            }
            XmlDocument document = savedDataElement.OwnerDocument;
            XmlElement data = document.CreateElement("ParametersManagerData");
            data.SetAttribute("version", "1.0.0.0");
            foreach (ParametersModel model in repository.GetModels())
            {
                XmlDocumentFragment fragment = document.CreateDocumentFragment();
                fragment.InnerXml = repository.Save(model.Id, true);
                data.AppendChild(fragment);
            }
            savedDataElement.AppendChild(data);
        }

        /// <summary>Applies saved values (kept for the models not loaded yet).</summary>
        protected override void LoadingData(XmlElement dataElement)
        {
            if (dataElement != null && dataElement.SelectSingleNode(".//ModelData") != null)
            {
                Load(null, dataElement.OuterXml);
            }
        }

        private void Load(string groupId, string resource)
        {
            repository.Load(groupId, resource);
            EventHandler handler = ModelsLoaded;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private string ReadFile(string path)
        {
            var files = kernel != null ? kernel.FilesManager : null;
            return files != null ? files.BuildStringReader(path) : System.IO.File.ReadAllText(path);
        }

        private string ResolveRelativePath(string path)
        {
            try
            {
                return kernel != null ? kernel.GetFullAbsoluteDataPath(this, path) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
