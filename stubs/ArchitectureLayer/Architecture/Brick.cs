// Stand-in for the host framework's architecture elements (ArchitectureLayer.Architecture): the base element
// (id, owner, kernel) and the brick with the lifecycle members the kernel calls.
using System.Collections.Generic;
using System.Xml;

namespace ArchitectureLayer.Architecture
{
    /// <summary>
    /// Base of the bricks and modules: an id, an owner element and the kernel, set by the kernel before Loading.
    /// </summary>
    public abstract class ArchitectureElement : IArchitectureElement
    {
        /// <summary>The kernel the element lives in.</summary>
        protected IKernel kernel;

        /// <summary>The element that owns this one (for a brick, its module).</summary>
        protected ArchitectureElement elementOwner;

        private string id;

        /// <summary>Id of the element within its owner.</summary>
        public string Id
        {
            get { return id; }
        }

        /// <summary>Id of the element in the kernel: DomainId#ModuleId[#BrickId].</summary>
        public string FullId
        {
            get
            {
                string prefix = elementOwner != null
                    ? elementOwner.FullId
                    : (kernel != null ? kernel.DomainId : string.Empty);
                return prefix + "#" + id;
            }
        }

        /// <summary>The kernel the element lives in.</summary>
        public IKernel Kernel
        {
            get { return kernel; }
        }

        /// <summary>The element that owns this one (for a brick, its module, an IModule).</summary>
        public ArchitectureElement ArchitectureOwner
        {
            get { return elementOwner; }
        }

        internal void Attach(IKernel attachedKernel, ArchitectureElement owner, string elementId)
        {
            kernel = attachedKernel;
            elementOwner = owner;
            id = elementId;
        }
    }

    /// <summary>
    /// A brick: the unit the kernel creates from a module configuration and drives through its lifecycle
    /// (Loading, OnLoadContext, LoadingData, Initializing, Start, Saving, BeforeRelease, Stop, Releasing).
    /// Every lifecycle member does nothing by default.
    /// </summary>
    public abstract class Brick : ArchitectureElement
    {
        /// <summary>First call after the kernel and owner are set; the document holds the brick's Brick element of the module configuration.</summary>
        protected virtual void Loading(XmlDocument architectureElementConfiguration)
        {
        }

        /// <summary>Called with the brick's context element once its provided fields are registered and its ports linked.</summary>
        protected virtual void OnLoadContext(XmlElement elementContext)
        {
        }

        /// <summary>Called when the project is opened, with the element the brick's Saving filled.</summary>
        protected virtual void LoadingData(XmlElement dataElement)
        {
        }

        /// <summary>Called right after each LoadingData.</summary>
        protected virtual void OnPostLoadData()
        {
        }

        /// <summary>Called once all bricks are loaded (after LoadingData when a project is opened).</summary>
        protected virtual void Initializing()
        {
        }

        /// <summary>Called after every brick has been initialized.</summary>
        public virtual void Start()
        {
        }

        /// <summary>Called when the project is saved, with an empty element the brick fills.</summary>
        protected virtual void Saving(XmlElement savedDataElement)
        {
        }

        /// <summary>First call of the release.</summary>
        public virtual void BeforeRelease()
        {
        }

        /// <summary>Called after BeforeRelease.</summary>
        public virtual void Stop()
        {
        }

        /// <summary>Last call.</summary>
        protected virtual void Releasing()
        {
        }

        /// <summary>Called when a consumed port gets linked to a provided port.</summary>
        protected virtual void PortInitialized(string consumedPortId, IFunctionalPort initializedFunctionalPort)
        {
        }

        /// <summary>Called before the provider of a consumed port is released; the field is set to null afterwards.</summary>
        protected virtual void PortReleasing(string consumedPortId, IFunctionalPort releasingFunctionalPort)
        {
        }

        /// <summary>Called when the informations of a domain change.</summary>
        protected virtual void DomainInformationsListChanged(string domainId, List<string> addedInformations, List<string> removedInformations)
        {
        }

        /// <summary>Called when a remote domain appears, with the ids of its informations.</summary>
        protected virtual void RemoteDomainAdded(string addedRemoteDomainId, List<string> addedRemoteDomainInformationsList)
        {
        }

        /// <summary>Called when a remote domain disappears.</summary>
        protected virtual void RemoteDomainRemoved(string removedRemoteDomainId)
        {
        }

        /// <summary>Called on the bricks that subscribe to informations (IInformationSubscriber) when a domain appears.</summary>
        public virtual void NotifyDomainAdded(string addedRemoteDomainId, List<string> addedRemoteDomainInformationsList)
        {
        }

        internal void KernelLoading(XmlDocument configuration)
        {
            Loading(configuration);
        }

        internal void KernelLoadContext(XmlElement context)
        {
            OnLoadContext(context);
        }

        internal void KernelLoadData(XmlElement data)
        {
            LoadingData(data);
            OnPostLoadData();
        }

        internal void KernelInitializing()
        {
            Initializing();
        }

        internal void KernelSaving(XmlElement data)
        {
            Saving(data);
        }

        internal void KernelReleasing()
        {
            Releasing();
        }

        internal void KernelPortInitialized(string consumedPortId, IFunctionalPort port)
        {
            PortInitialized(consumedPortId, port);
        }

        internal void KernelPortReleasing(string consumedPortId, IFunctionalPort port)
        {
            PortReleasing(consumedPortId, port);
        }

        internal void KernelRemoteDomainAdded(string domainId, List<string> informations)
        {
            RemoteDomainAdded(domainId, informations);
        }
    }
}
