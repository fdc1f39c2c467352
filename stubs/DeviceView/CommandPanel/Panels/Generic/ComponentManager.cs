// Stand-in for the host command panel's component manager (DeviceView.CommandPanel.Panels.Generic): the set of
// components of a command panel, by id, driven together by the command loop.
using System;
using System.Collections.Generic;
using DeviceView.CommandPanel.Commands.Generic;
using DeviceView.CommandPanel.Commands.Generic.Component;

namespace DeviceView.CommandPanel.Panels.Generic
{
    /// <summary>
    /// Components of a command panel, by id.
    /// </summary>
    public class ComponentManager
    {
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

        /// <summary>Releases every component (they stay in the manager).</summary>
        public void ReleaseComponents()
        {
            foreach (ComponentBase component in order)
            {
                component.Release();
            }
        }
    }
}
