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

        /// <summary>Keys of the children, in the order they were added.</summary>
        public IList<string> ChildKeys
        {
            get { return Snapshot().ConvertAll(c => c.Key); }
        }

        /// <summary>Removes the child added under the key, if any.</summary>
        public void RemoveChild(string ident)
        {
            lock (childrenLock)
            {
                children.RemoveAll(c => c.Key == ident);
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
