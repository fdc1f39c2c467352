// Stand-in for the host oscilloscope plug-in (ScopeGUI): the port the system device gives its devices' parameters
// managers tree to, and a brick keeping that tree.
using System.Collections.Generic;
using System.Xml;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ParametersManager.Architecture;
using ScopeGUI.tools;

namespace ScopeGUI
{
    /// <summary>
    /// Port receiving the devices' parameters managers tree (provided under the port name "DevicesPMPort").
    /// </summary>
    public interface IDevicesPMPort : IFunctionalPort
    {
        /// <summary>Gives the tree (its root is the system device).</summary>
        void SetDevicesPM(ITreeElement devicesPM);
    }

    /// <summary>
    /// Brick providing the port "DevicesPMPort": keeps the last tree given and finds devices in it.
    /// </summary>
    public class DevicesPMBrick : Brick, IDevicesPMPort
    {
        /// <summary>The provided port (this brick).</summary>
        [ProvidedPort("DevicesPMPort")]
        public IDevicesPMPort port;

        private ITreeElement devicesPM;

        /// <summary>The last tree given (null before).</summary>
        public ITreeElement DevicesPM
        {
            get { return devicesPM; }
        }

        /// <summary>Sets the provided port.</summary>
        protected override void Loading(XmlDocument architectureElementConfiguration)
        {
            port = this;
        }

        /// <summary>Keeps the tree.</summary>
        public void SetDevicesPM(ITreeElement devicesPM)
        {
            this.devicesPM = devicesPM;
        }

        /// <summary>Idents of every node of the tree, depth first (empty before a tree is given).</summary>
        public IList<string> GetDeviceIdents()
        {
            List<string> idents = new List<string>();
            Collect(devicesPM, idents);
            return idents;
        }

        /// <summary>Parameters manager of the node with that ident (or child key), or null.</summary>
        public IParametersManagerPort GetDevicePM(string ident)
        {
            ITreeElement node = devicesPM == null ? null : devicesPM.Find(ident);
            return node == null ? null : node.ParametersManager;
        }

        private static void Collect(ITreeElement node, List<string> idents)
        {
            if (node == null)
            {
                return;
            }
            idents.Add(node.Ident);
            foreach (string key in node.ChildKeys)
            {
                Collect(node.GetChild(key), idents);
            }
        }
    }
}
