// Stand-in for the host wizard manager (CommonDomain.WizardManager.Architecture / .Services): the wizard manager port,
// a brick providing it, and the service a brick provides to register itself.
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
    }

    /// <summary>
    /// Wizard manager brick providing the port "WizardManagerPort".
    /// </summary>
    public class WizardManagerBrick : Brick, IWizardManager
    {
        /// <summary>The provided port (this brick).</summary>
        [ProvidedPort("WizardManagerPort")]
        public IWizardManager port;

        /// <summary>Sets the provided port.</summary>
        protected override void Loading(XmlDocument architectureElementConfiguration)
        {
            port = this;
        }
    }
}

namespace CommonDomain.WizardManager.Services
{
    /// <summary>
    /// Service of a brick registering it with the wizard manager (id "WizardRegistrationService").
    /// Initialize(manager) hands it the manager; running the service returns { bool registered }.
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

        /// <summary>Hands the service the wizard manager (may be null).</summary>
        public void Initialize(IWizardManager manager)
        {
            wizardManager = manager;
        }

        /// <summary>Returns { bool registered }: a wizard manager was handed on and the owner is an element.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            return new object[] { wizardManager != null && Owner is IArchitectureElement };
        }
    }
}
