// Stand-in for the host parameters manager's element path helpers (ParametersManager.Valorizations.ElementPath).
using System;
using System.Collections.Generic;

namespace ParametersManager.Valorizations
{
    /// <summary>
    /// Builds and splits element paths. A path is a list of nodes joined by '|'; a node is "KIND#id"
    /// (MDL model, CFG configuration, GRP group, PRM parameter, ATB attribute, PRP attribute property).
    /// A first node that is not of one of these kinds is the identifier (PMId) of a parameters manager.
    /// </summary>
    public static class ElementPath
    {
        /// <summary>Separator between the nodes of a path.</summary>
        public const char NodeSeparator = '|';

        /// <summary>Separator between the kind and the identifier of a node.</summary>
        public const char KindSeparator = '#';

        private static readonly string[] kinds = { "MDL", "CFG", "GRP", "PRM", "ATB", "PRP" };

        /// <summary>Joins nodes into a path.</summary>
        public static string _CreatePathFromNodes(params string[] nodes)
        {
            List<string> kept = new List<string>();
            foreach (string node in nodes ?? new string[0])
            {
                if (!string.IsNullOrEmpty(node))
                {
                    kept.Add(node);
                }
            }
            return string.Join(NodeSeparator.ToString(), kept.ToArray());
        }

        /// <summary>Builds a node "kind#id".</summary>
        public static string _CreateNode(string kind, string id)
        {
            return kind + KindSeparator + id;
        }

        /// <summary>Returns the first node of a path (the whole path when it has one node).</summary>
        public static string _GetFirstNode(string path)
        {
            if (path == null)
            {
                return null;
            }
            int index = path.IndexOf(NodeSeparator);
            return index < 0 ? path : path.Substring(0, index);
        }

        /// <summary>Returns the path without its first node (empty when it has one node).</summary>
        public static string _RemoveFirstNode(string path)
        {
            if (path == null)
            {
                return null;
            }
            int index = path.IndexOf(NodeSeparator);
            return index < 0 ? string.Empty : path.Substring(index + 1);
        }

        /// <summary>Splits a path into its nodes.</summary>
        public static string[] _GetNodes(string path)
        {
            return string.IsNullOrEmpty(path) ? new string[0] : path.Split(NodeSeparator);
        }

        /// <summary>Splits a node into kind and identifier; the kind is null when the node has no known kind.</summary>
        public static void _SplitNode(string node, out string kind, out string id)
        {
            int index = node.IndexOf(KindSeparator);
            if (index > 0 && Array.IndexOf(kinds, node.Substring(0, index)) >= 0)
            {
                kind = node.Substring(0, index);
                id = node.Substring(index + 1);
            }
            else
            {
                kind = null;
                id = node;
            }
        }
    }
}
