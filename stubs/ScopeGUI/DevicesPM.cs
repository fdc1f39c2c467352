// Stand-in for the host oscilloscope plug-in (ScopeGUI): the port the system device gives its devices' parameters
// managers tree to, and a brick keeping that tree.
using System.Xml;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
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
    /// Brick providing the port "DevicesPMPort": keeps the last tree given.
    /// </summary>
    public class DevicesPMBrick : Brick, IDevicesPMPort
    {
        /// <summary>The provided port (this brick).</summary>
        [ProvidedPort("DevicesPMPort")]
        public IDevicesPMPort port;

        private ITreeElement devicesPM;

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
    }
}
