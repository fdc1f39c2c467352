// Stand-in for the host help manager (CommonDomain.HelpManager.Architecture): the port the bricks register their help
// with, and a brick providing it.
using System.Xml;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;

namespace CommonDomain.HelpManager.Architecture
{
    /// <summary>
    /// Port of the help manager (provided under the port name "HelpManagerPort").
    /// </summary>
    public interface IHelpManagerPort : IFunctionalPort
    {
        /// <summary>Registers (or replaces) the help of an owner: its help parameters-manager model and its help provider data (XML texts, may be null).</summary>
        void RegisterHelp(IArchitectureElement owner, string helpModel, string helpProviderData);
    }

    /// <summary>
    /// Help manager brick providing the port "HelpManagerPort".
    /// </summary>
    public class HelpManagerBrick : Brick, IHelpManagerPort
    {
        /// <summary>The provided port (this brick).</summary>
        [ProvidedPort("HelpManagerPort")]
        public IHelpManagerPort port;

        /// <summary>Sets the provided port.</summary>
        protected override void Loading(XmlDocument architectureElementConfiguration)
        {
            port = this;
        }

        /// <summary>Registers the help of an owner (nothing reads it back, so nothing is kept).</summary>
        public void RegisterHelp(IArchitectureElement owner, string helpModel, string helpProviderData)
        {
        }
    }
}
