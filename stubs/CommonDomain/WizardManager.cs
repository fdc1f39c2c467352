// Stand-in for the host wizard manager (CommonDomain.WizardManager.Architecture / .Services): the wizard manager port,
// a brick keeping the owners registered with it, and the service a brick provides to register itself.
using System.Collections.Generic;
using System.Xml;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using CommonDomain.WizardManager.Architecture;

namespace CommonDomain.WizardManager.Architecture
{
    /// <summary>
    /// Port of the wizard manager (provided under the port name "WizardManagerPort").
    /// </summary>
    public interface IWizardManager : IFunctionalPort
    {
        /// <summary>Registers an element whose wizards the manager may run (again: no change).</summary>
        void RegisterWizardOwner(IArchitectureElement owner);

        /// <summary>Forgets an owner (by FullId); true when it was registered.</summary>
        bool UnregisterWizardOwner(string ownerFullId);

        /// <summary>Whether an owner (by FullId) is registered.</summary>
        bool IsWizardOwnerRegistered(string ownerFullId);
    }

    /// <summary>
    /// Wizard manager brick providing the port "WizardManagerPort": keeps the registered owners.
    /// </summary>
    public class WizardManagerBrick : Brick, IWizardManager
    {
        /// <summary>The provided port (this brick).</summary>
        [ProvidedPort("WizardManagerPort")]
        public IWizardManager port;

        private readonly object ownersLock = new object();
        private readonly List<IArchitectureElement> owners = new List<IArchitectureElement>();

        /// <summary>Sets the provided port.</summary>
        protected override void Loading(XmlDocument architectureElementConfiguration)
        {
            port = this;
        }

        /// <summary>Registers an owner once.</summary>
        public void RegisterWizardOwner(IArchitectureElement owner)
        {
            if (owner == null)
            {
                return;
            }
            lock (ownersLock)
            {
                if (!owners.Contains(owner))
                {
                    owners.Add(owner);
                }
            }
        }

        /// <summary>Forgets an owner.</summary>
        public bool UnregisterWizardOwner(string ownerFullId)
        {
            lock (ownersLock)
            {
                return owners.RemoveAll(o => o.FullId == ownerFullId) > 0;
            }
        }

        /// <summary>Whether an owner is registered.</summary>
        public bool IsWizardOwnerRegistered(string ownerFullId)
        {
            lock (ownersLock)
            {
                return owners.Exists(o => o.FullId == ownerFullId);
            }
        }
    }
}

namespace CommonDomain.WizardManager.Services
{
    /// <summary>
    /// Service of a brick registering it with the wizard manager (id "WizardRegistrationService").
    /// Initialize(manager) registers the owner; running the service returns { bool registered }, and with the argument
    /// "Unregister" unregisters the owner first.
    /// </summary>
    public class WizardRegistrationService : SynchronousService
    {
        /// <summary>Id of the service.</summary>
        public const string ServiceId = "WizardRegistrationService";

        private IWizardManager wizardManager;

        /// <summary>Creates the service of an owner (a brick).</summary>
        public WizardRegistrationService(IServiceOwner owner)
            : base(ServiceId, owner)
        {
        }

        /// <summary>Registers the owner with the wizard manager (nothing when the manager is null).</summary>
        public void Initialize(IWizardManager manager)
        {
            wizardManager = manager;
            IArchitectureElement element = Owner as IArchitectureElement;
            if (wizardManager != null && element != null)
            {
                wizardManager.RegisterWizardOwner(element);
            }
        }

        /// <summary>Returns { bool registered }; the argument "Unregister" unregisters the owner first.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            IArchitectureElement element = Owner as IArchitectureElement;
            if (wizardManager == null || element == null)
            {
                return new object[] { false };
            }
            if (arguments != null && arguments.Length > 0 && (arguments[0] as string) == "Unregister")
            {
                wizardManager.UnregisterWizardOwner(element.FullId);
            }
            return new object[] { wizardManager.IsWizardOwnerRegistered(element.FullId) };
        }
    }
}
