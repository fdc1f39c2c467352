// Stand-in for the host command panel's component manager (DeviceView.CommandPanel.Panels.Generic): the set of
// components of a command panel, by id, driven together by the command loop, and found by the panel through the
// element owning it.
using System;
using System.Collections.Generic;
using ArchitectureLayer.Architecture;
using DeviceView.CommandPanel.Commands.Generic;
using DeviceView.CommandPanel.Commands.Generic.Component;

namespace DeviceView.CommandPanel.Panels.Generic
{
    /// <summary>
    /// Components of a command panel, by id.
    /// </summary>
    /// <remarks>
    /// Once given a <see cref="DefaultCommandTool"/> with an owner, the manager is the one the command panel of that
    /// owner shows and sets (<see cref="ForCommandPanelOwner"/>), until its components are released.
    /// </remarks>
    public class ComponentManager
    {
        private static readonly Dictionary<IArchitectureElement, ComponentManager> panels = new Dictionary<IArchitectureElement, ComponentManager>();
        private readonly Dictionary<string, ComponentBase> components = new Dictionary<string, ComponentBase>();
        private readonly List<ComponentBase> order = new List<ComponentBase>();
        private ICommandTool tool;

        /// <summary>Creates an empty manager.</summary>
        public ComponentManager()
        {
        }

        /// <summary>The command tool, given to every component (also to those added later).</summary>
        public ICommandTool Tool
        {
            get
            {
                return tool;
            }

            set
            {
                tool = value;
                foreach (ComponentBase component in order)
                {
                    component.Tool = value;
                }

                DefaultCommandTool defaultTool = value as DefaultCommandTool;
                if (defaultTool != null && defaultTool.ArchitectureElementOwner != null)
                {
                    lock (panels)
                    {
                        panels[defaultTool.ArchitectureElementOwner] = this;
                    }
                }
            }
        }

        /// <summary>The component of that id; null when none.</summary>
        public ComponentBase this[string id]
        {
            get
            {
                ComponentBase component;
                return id != null && components.TryGetValue(id, out component) ? component : null;
            }
        }

        /// <summary>The components the command panel of <paramref name="owner"/> shows and sets; null while no command loop works for it.</summary>
        public static ComponentManager ForCommandPanelOwner(IArchitectureElement owner)
        {
            ComponentManager manager;
            lock (panels)
            {
                return owner != null && panels.TryGetValue(owner, out manager) ? manager : null;
            }
        }

        /// <summary>Adds a component under an id; an id already used throws an <see cref="ArgumentException"/>.</summary>
        public void Add(string id, ComponentBase component)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            components.Add(id, component);
            order.Add(component);
            component.Id = id;
            component.Tool = tool;
        }

        /// <summary>Puts every component back in its initial state.</summary>
        public void InitializeComponents()
        {
            foreach (ComponentBase component in order)
            {
                component.Initialize();
            }
        }

        /// <summary>Enables or disables every component.</summary>
        public void EnabledComponents(bool enabled)
        {
            foreach (ComponentBase component in order)
            {
                component.Enabled = enabled;
            }
        }

        /// <summary>Activates or deactivates every component.</summary>
        public void ActivateComponents(bool activated)
        {
            foreach (ComponentBase component in order)
            {
                component.Activated = activated;
            }
        }

        /// <summary>Releases every component (they stay in the manager); the owner's command panel no longer sees them.</summary>
        public void ReleaseComponents()
        {
            lock (panels)
            {
                DefaultCommandTool defaultTool = tool as DefaultCommandTool;
                ComponentManager shown;
                if (defaultTool != null && defaultTool.ArchitectureElementOwner != null
                    && panels.TryGetValue(defaultTool.ArchitectureElementOwner, out shown) && shown == this)
                {
                    panels.Remove(defaultTool.ArchitectureElementOwner);
                }
            }

            foreach (ComponentBase component in order)
            {
                component.Release();
            }
        }
    }
}
