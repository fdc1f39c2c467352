// Stand-in for the host help manager (CommonDomain.HelpManager.Architecture): the port the bricks register their help
// with, and a brick keeping what was registered, per owner.
using System;
using System.Collections.Generic;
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
    /// What an owner registered.
    /// </summary>
    public class HelpRegistration
    {
        /// <summary>Creates the registration.</summary>
        public HelpRegistration(string ownerId, string helpModel, string helpProviderData)
        {
            OwnerId = ownerId;
            HelpModel = helpModel;
            HelpProviderData = helpProviderData;
        }

        /// <summary>FullId of the owner.</summary>
        public string OwnerId { get; private set; }

        /// <summary>Help model (XML text).</summary>
        public string HelpModel { get; private set; }

        /// <summary>Help provider data (XML text).</summary>
        public string HelpProviderData { get; private set; }
    }

    /// <summary>
    /// Help manager brick providing the port "HelpManagerPort": keeps the help registered by each owner.
    /// </summary>
    public class HelpManagerBrick : Brick, IHelpManagerPort
    {
        /// <summary>The provided port (this brick).</summary>
        [ProvidedPort("HelpManagerPort")]
        public IHelpManagerPort port;

        private readonly object registrationsLock = new object();
        private readonly Dictionary<string, HelpRegistration> registrations = new Dictionary<string, HelpRegistration>();

        /// <summary>Sets the provided port.</summary>
        protected override void Loading(XmlDocument architectureElementConfiguration)
        {
            port = this;
        }

        /// <summary>Registers (or replaces) the help of an owner, keyed by its FullId.</summary>
        public void RegisterHelp(IArchitectureElement owner, string helpModel, string helpProviderData)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }
            lock (registrationsLock)
            {
                registrations[owner.FullId] = new HelpRegistration(owner.FullId, helpModel, helpProviderData);
            }
        }
    }
}
