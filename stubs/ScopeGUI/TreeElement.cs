// Stand-in for the host oscilloscope plug-in's tools (ScopeGUI.tools): the tree of the devices' parameters managers that
// the system device gives to the oscilloscope (each node: an ident "slot,deviceId" and that device's parameters manager).
using System;
using System.Collections.Generic;
using ParametersManager.Architecture;

namespace ScopeGUI.tools
{
    /// <summary>
    /// A node of the devices' parameters managers tree.
    /// </summary>
    public interface ITreeElement
    {
        /// <summary>Ident of the node ("slot,deviceId"); null until set.</summary>
        string Ident { get; }

        /// <summary>Parameters manager of the node's device.</summary>
        IParametersManagerPort ParametersManager { get; }

        /// <summary>Keys of the children, in the order they were added.</summary>
        IList<string> ChildKeys { get; }

        /// <summary>The child added under the key, or null.</summary>
        ITreeElement GetChild(string key);

        /// <summary>This node or a descendant whose ident (or child key) is the given one, depth first; null when none.</summary>
        ITreeElement Find(string ident);
    }

    /// <summary>
    /// A node of the devices' parameters managers tree, with its children keyed by device id.
    /// </summary>
    public class TreeElement : ITreeElement
    {
        private readonly object childrenLock = new object();
        private readonly List<KeyValuePair<string, TreeElement>> children = new List<KeyValuePair<string, TreeElement>>();
        private string ident;
        private IParametersManagerPort parametersManager;

        /// <summary>Ident of the node ("slot,deviceId"); null until set.</summary>
        public string Ident
        {
            get { return ident; }
        }

        /// <summary>Parameters manager of the node's device.</summary>
        public IParametersManagerPort ParametersManager
        {
            get { return parametersManager; }
        }

        /// <summary>Keys of the children, in the order they were added.</summary>
        public IList<string> ChildKeys
        {
            get
            {
                lock (childrenLock)
                {
                    return children.ConvertAll(c => c.Key);
                }
            }
        }

        /// <summary>Sets the node's ident and parameters manager.</summary>
        public void SetElement(string ident, IParametersManagerPort pm)
        {
            this.ident = ident;
            this.parametersManager = pm;
        }

        /// <summary>Adds (or replaces) the child under the key; a node cannot be its own child or contain an ancestor.</summary>
        public void AddChild(string ident, TreeElement child)
        {
            if (child == null || child == this || child.Contains(this))
            {
                throw new ArgumentException("a tree element cannot contain itself", "child");
            }
            lock (childrenLock)
            {
                int index = children.FindIndex(c => c.Key == ident);
                KeyValuePair<string, TreeElement> entry = new KeyValuePair<string, TreeElement>(ident, child);
                if (index >= 0)
                {
                    children[index] = entry;
                }
                else
                {
                    children.Add(entry);
                }
            }
        }

        /// <summary>Removes the child added under the key, or whose ident is the given one; true when one was removed.</summary>
        public bool RemoveChild(string ident)
        {
            lock (childrenLock)
            {
                int index = children.FindIndex(c => c.Key == ident);
                if (index < 0)
                {
                    index = children.FindIndex(c => c.Value.Ident == ident);
                }
                if (index < 0)
                {
                    return false;
                }
                children.RemoveAt(index);
                return true;
            }
        }

        /// <summary>Removes every child.</summary>
        public void RemoveAllChilds()
        {
            lock (childrenLock)
            {
                children.Clear();
            }
        }

        /// <summary>The child added under the key, or null.</summary>
        public ITreeElement GetChild(string key)
        {
            lock (childrenLock)
            {
                int index = children.FindIndex(c => c.Key == key);
                return index < 0 ? null : children[index].Value;
            }
        }

        /// <summary>This node or a descendant whose ident (or child key) is the given one, depth first; null when none.</summary>
        public ITreeElement Find(string ident)
        {
            if (this.ident == ident)
            {
                return this;
            }
            foreach (KeyValuePair<string, TreeElement> child in Snapshot())
            {
                if (child.Key == ident)
                {
                    return child.Value;
                }
                ITreeElement found = child.Value.Find(ident);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private bool Contains(TreeElement node)
        {
            foreach (KeyValuePair<string, TreeElement> child in Snapshot())
            {
                if (child.Value == node || child.Value.Contains(node))
                {
                    return true;
                }
            }
            return false;
        }

        private List<KeyValuePair<string, TreeElement>> Snapshot()
        {
            lock (childrenLock)
            {
                return new List<KeyValuePair<string, TreeElement>>(children);
            }
        }
    }
}
