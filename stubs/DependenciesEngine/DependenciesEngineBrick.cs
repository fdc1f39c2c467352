// Stand-in for the host's dependencies engine brick (DependenciesEngine): provides the port "DependenciesEngine",
// loads rule files of the stand-in's own format and applies them to the attributes of the registered parameters managers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace DependenciesEngine
{
    /// <summary>
    /// Dependencies engine brick. Rules file format:
    /// <code>
    /// &lt;Dependencies&gt;
    ///   &lt;Set attribute="PATH" value="W"/&gt;                       unconditional: applied at load (when apply) or as soon as PATH exists
    ///   &lt;Rule attribute="PATH_A" [equals="V" | notEquals="V"]&gt;   when A changes (and, if given, A's value equals / differs from V,
    ///     &lt;Set attribute="PATH_B" value="W"/&gt;                     case-insensitive), set B to W; "{value}" in W is A's value
    ///   &lt;/Rule&gt;
    /// &lt;/Dependencies&gt;
    /// </code>
    /// Paths are parameters-manager paths ("[PMId|]MDL#...|ATB#..."[|PRP#property]); "{group}" in a path or value is replaced
    /// by the group id the file is loaded under. A path without PMId is looked up in the providers in registration order.
    /// With apply, each rule is also evaluated once at load against A's current value.
    /// Context element (any name): descendants &lt;DependenciesFile file="brick-relative path" group="id"/&gt; loaded in order.
    /// </summary>
    public class DependenciesEngineBrick : Brick, IDependenciesEngine
    {
        private const int MaximumDepth = 32;

        /// <summary>The provided port (this brick), set in Loading.</summary>
        [ProvidedPort("DependenciesEngine")]
        public IDependenciesEngine port;

        private readonly object sync = new object();
        private readonly List<IParametersManagerPort> providers = new List<IParametersManagerPort>();
        private readonly List<Rule> rules = new List<Rule>();
        private readonly List<PendingSet> pendingSets = new List<PendingSet>();
        [ThreadStatic]
        private static int depth;

        /// <inheritdoc />
        public void RegisterAttributeProvider(IParametersManagerPort provider)
        {
            if (provider == null)
            {
                return;
            }
            lock (sync)
            {
                if (providers.Contains(provider))
                {
                    return;
                }
                providers.Add(provider);
            }
            ParametersManagerBrick brick = provider as ParametersManagerBrick;
            if (brick != null)
            {
                brick.ModelsLoaded += OnModelsLoaded;
            }
            BindAll();
        }

        /// <inheritdoc />
        public void UnregisterAttributeProvider(IParametersManagerPort provider)
        {
            if (provider == null)
            {
                return;
            }
            List<Rule> bound;
            lock (sync)
            {
                if (!providers.Remove(provider))
                {
                    return;
                }
                bound = rules.FindAll(r => ReferenceEquals(r.Provider, provider));
            }
            ParametersManagerBrick brick = provider as ParametersManagerBrick;
            if (brick != null)
            {
                brick.ModelsLoaded -= OnModelsLoaded;
            }
            foreach (Rule rule in bound)
            {
                Unbind(rule);
            }
        }

        /// <inheritdoc />
        public void LoadDependenciesFile(string path, bool apply)
        {
            LoadDependencies(kernel != null ? kernel.DomainId : string.Empty, path, apply, null);
        }

        /// <inheritdoc />
        public void LoadDependencies(string groupId, string path, bool apply, object reserved)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(ReadFile(path));
            string group = groupId ?? string.Empty;

            List<Rule> loadedRules = new List<Rule>();
            List<PendingSet> loadedSets = new List<PendingSet>();
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }
                if (element.Name == "Set")
                {
                    loadedSets.Add(new PendingSet(group, ReadAssignment(element, group)));
                }
                else if (element.Name == "Rule")
                {
                    loadedRules.Add(ReadRule(element, group));
                }
                else
                {
                    throw new FormatException("Dependencies file " + path + ": unknown element <" + element.Name + ">");
                }
            }

            lock (sync)
            {
                rules.AddRange(loadedRules);
                if (apply)
                {
                    pendingSets.AddRange(loadedSets);
                }
            }
            BindAll();
            if (apply)
            {
                foreach (Rule rule in loadedRules)
                {
                    if (rule.Attribute != null)
                    {
                        Evaluate(rule, this);
                    }
                }
            }
        }

        /// <inheritdoc />
        public void UnloadDependenciesFromGroup(string groupId)
        {
            List<Rule> removed;
            lock (sync)
            {
                removed = rules.FindAll(r => r.Group == (groupId ?? string.Empty));
                rules.RemoveAll(r => r.Group == (groupId ?? string.Empty));
                pendingSets.RemoveAll(s => s.Group == (groupId ?? string.Empty));
            }
            foreach (Rule rule in removed)
            {
                Unbind(rule);
            }
        }

        /// <summary>Sets the provided port.</summary>
        protected override void Loading(XmlDocument architectureElementConfiguration)
        {
            port = this;
        }

        /// <summary>Loads the rule files named by the context.</summary>
        protected override void OnLoadContext(XmlElement elementContext)
        {
            if (elementContext == null)
            {
                return;
            }
            foreach (XmlNode node in elementContext.SelectNodes(".//DependenciesFile"))
            {
                XmlElement file = (XmlElement)node;
                string path = kernel != null ? kernel.GetFullAbsoluteDataPath(this, file.GetAttribute("file")) : file.GetAttribute("file");
                LoadDependencies(file.HasAttribute("group") ? file.GetAttribute("group") : (kernel != null ? kernel.DomainId : string.Empty), path, true, null);
            }
        }

        private void OnModelsLoaded(object sender, EventArgs e)
        {
            BindAll();
        }

        /// <summary>Subscribes the unbound rules whose attribute now exists and applies the pending sets whose target now exists.</summary>
        private void BindAll()
        {
            List<Rule> unbound;
            List<PendingSet> sets;
            lock (sync)
            {
                unbound = rules.FindAll(r => r.Attribute == null);
                sets = new List<PendingSet>(pendingSets);
            }
            foreach (Rule rule in unbound)
            {
                IParametersManagerPort provider;
                IAttribute attribute = Resolve(rule.Path, out provider);
                if (attribute == null)
                {
                    continue;
                }
                lock (sync)
                {
                    if (rule.Attribute != null || !rules.Contains(rule))
                    {
                        continue;
                    }
                    rule.Attribute = attribute;
                    rule.Provider = provider;
                }
                attribute.ValueChanged += rule.Handler;
            }
            foreach (PendingSet set in sets)
            {
                IParametersManagerPort provider;
                IAttribute target = Resolve(set.Assignment.Path, out provider);
                if (target == null)
                {
                    continue;
                }
                lock (sync)
                {
                    if (!pendingSets.Remove(set))
                    {
                        continue;
                    }
                }
                Assign(target, set.Assignment.Value, null, this);
            }
        }

        private void Unbind(Rule rule)
        {
            IAttribute attribute;
            lock (sync)
            {
                attribute = rule.Attribute;
                rule.Attribute = null;
                rule.Provider = null;
            }
            if (attribute != null)
            {
                attribute.ValueChanged -= rule.Handler;
            }
        }

        private void Evaluate(Rule rule, object sender)
        {
            IAttribute source = rule.Attribute;
            if (source == null || !rule.Matches(source))
            {
                return;
            }
            if (depth >= MaximumDepth)
            {
                Report("dependencies engine: rules on " + rule.Path + " nest deeper than " + MaximumDepth + " levels, stopped");
                return;
            }
            depth++;
            try
            {
                foreach (Assignment assignment in rule.Assignments)
                {
                    IParametersManagerPort provider;
                    IAttribute target = Resolve(assignment.Path, out provider);
                    if (target == null)
                    {
                        Report("dependencies engine: no attribute " + assignment.Path + " (rule on " + rule.Path + ")");
                        continue;
                    }
                    Assign(target, assignment.Value, source, sender);
                }
            }
            finally
            {
                depth--;
            }
        }

        private void Assign(IAttribute target, string value, IAttribute source, object sender)
        {
            string text = source != null ? value.Replace("{value}", source.AsString()) : value;
            try
            {
                target.ChangeFromString(this, text);
            }
            catch (FormatException e)
            {
                Report("dependencies engine: " + e.Message);
            }
        }

        private IAttribute Resolve(string path, out IParametersManagerPort provider)
        {
            IParametersManagerPort[] snapshot;
            lock (sync)
            {
                snapshot = providers.ToArray();
            }
            foreach (IParametersManagerPort candidate in snapshot)
            {
                IAttribute attribute = candidate.GetAttribute(path);
                if (attribute != null)
                {
                    provider = candidate;
                    return attribute;
                }
            }
            provider = null;
            return null;
        }

        private Rule ReadRule(XmlElement element, string group)
        {
            Rule rule = new Rule(this, group, Expand(Required(element, "attribute"), group));
            if (element.HasAttribute("equals"))
            {
                rule.ExpectedValue = Expand(element.GetAttribute("equals"), group);
            }
            else if (element.HasAttribute("notEquals"))
            {
                rule.ExpectedValue = Expand(element.GetAttribute("notEquals"), group);
                rule.Negated = true;
            }
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child == null)
                {
                    continue;
                }
                if (child.Name != "Set")
                {
                    throw new FormatException("Dependencies rule on " + rule.Path + ": unknown element <" + child.Name + ">");
                }
                rule.Assignments.Add(ReadAssignment(child, group));
            }
            return rule;
        }

        private static Assignment ReadAssignment(XmlElement element, string group)
        {
            return new Assignment(Expand(Required(element, "attribute"), group), Expand(element.GetAttribute("value"), group));
        }

        private static string Required(XmlElement element, string name)
        {
            string value = element.GetAttribute(name);
            if (string.IsNullOrEmpty(value))
            {
                throw new FormatException("Dependencies element <" + element.Name + "> has no " + name + " attribute");
            }
            return value;
        }

        private static string Expand(string text, string group)
        {
            return text.Replace("{group}", group);
        }

        private string ReadFile(string path)
        {
            string found = path;
            if (!File.Exists(found) && File.Exists(path.Replace('\\', '/')))
            {
                found = path.Replace('\\', '/');
            }
            var files = kernel != null ? kernel.FilesManager : null;
            return files != null ? files.BuildStringReader(found) : File.ReadAllText(found);
        }

        private void Report(string message)
        {
            IServicesManager services = kernel != null ? kernel.ServicesManager : null;
            if (services != null)
            {
                services.NotifyError(ErrorLevel.Warning, message);
            }
        }

        /// <summary>Assignment of a value (text form) to the attribute at a path.</summary>
        private sealed class Assignment
        {
            public Assignment(string path, string value)
            {
                Path = path;
                Value = value;
            }

            public string Path { get; private set; }

            public string Value { get; private set; }
        }

        /// <summary>Unconditional assignment waiting for its target to exist.</summary>
        private sealed class PendingSet
        {
            public PendingSet(string group, Assignment assignment)
            {
                Group = group;
                Assignment = assignment;
            }

            public string Group { get; private set; }

            public Assignment Assignment { get; private set; }
        }

        /// <summary>A rule watching one attribute.</summary>
        private sealed class Rule
        {
            public Rule(DependenciesEngineBrick engine, string group, string path)
            {
                Group = group;
                Path = path;
                Assignments = new List<Assignment>();
                Handler = (sender, attribute) => engine.Evaluate(this, sender);
            }

            public string Group { get; private set; }

            public string Path { get; private set; }

            public string ExpectedValue { get; set; }

            public bool Negated { get; set; }

            public List<Assignment> Assignments { get; private set; }

            public IAttributeValueChangedHandler Handler { get; private set; }

            public IAttribute Attribute { get; set; }

            public IParametersManagerPort Provider { get; set; }

            public bool Matches(IAttribute source)
            {
                if (ExpectedValue == null)
                {
                    return true;
                }
                bool equal = string.Equals(source.AsString(), ExpectedValue, StringComparison.OrdinalIgnoreCase);
                return Negated ? !equal : equal;
            }
        }
    }
}
