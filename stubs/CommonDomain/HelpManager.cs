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

        /// <summary>Id of the root's "id" attribute of the help model (or its root name); null when the text is not XML.</summary>
        public string HelpModelId
        {
            get { return RootId(HelpModel); }
        }

        private static string RootId(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            try
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.LoadXml(xml);
                string id = document.DocumentElement.GetAttribute("id");
                return id.Length > 0 ? id : document.DocumentElement.Name;
            }
            catch (XmlException)
            {
                return null;
            }
        }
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

        /// <summary>Forgets the help of an owner; true when there was one.</summary>
        public bool UnregisterHelp(string ownerFullId)
        {
            lock (registrationsLock)
            {
                return registrations.Remove(ownerFullId);
            }
        }

        /// <summary>The help of an owner, or null.</summary>
        public HelpRegistration GetHelp(string ownerFullId)
        {
            lock (registrationsLock)
            {
                HelpRegistration registration;
                return registrations.TryGetValue(ownerFullId, out registration) ? registration : null;
            }
        }

        /// <summary>FullIds of the owners with help.</summary>
        public IList<string> RegisteredOwners
        {
            get
            {
                lock (registrationsLock)
                {
                    return new List<string>(registrations.Keys);
                }
            }
        }
    }
}
