// Stand-in for the host framework's informations (ArchitectureLayer.Informations): a named value a brick publishes,
// and the interface of the bricks told about the domains of informations.
using System.Collections.Generic;
using ArchitectureLayer.Architecture;

namespace ArchitectureLayer.Informations
{
    /// <summary>
    /// Who may see an information.
    /// </summary>
    public enum InformationVisibility
    {
        Hidden
    }

    /// <summary>
    /// A brick told when a domain of informations appears or one of its informations changes.
    /// </summary>
    public interface IInformationSubscriber
    {
        /// <summary>A domain appeared, with the ids of its informations.</summary>
        void NotifyDomainAdded(string addedRemoteDomainId, List<string> addedRemoteDomainInformationsList);
    }

    /// <summary>
    /// A named value published by a brick ([ProvidedInformation] field); the kernel keeps its last value
    /// as an information of the kernel's own domain.
    /// </summary>
    public abstract class Information
    {
        private readonly string id;
        private readonly IArchitectureElement owner;
        private readonly InformationVisibility visibility;
        private volatile string value;

        /// <summary>Creates the information.</summary>
        protected Information(string id, IArchitectureElement owner, InformationVisibility visibility)
        {
            this.id = id;
            this.owner = owner;
            this.visibility = visibility;
        }

        /// <summary>Id of the information.</summary>
        public string Id
        {
            get { return id; }
        }

        /// <summary>Element that publishes the information.</summary>
        public IArchitectureElement Owner
        {
            get { return owner; }
        }

        /// <summary>Last value published.</summary>
        public string Value
        {
            get { return value; }
        }

        /// <summary>Publishes a new value.</summary>
        protected void NotifyInformationChanged(string newValue)
        {
            value = newValue;
        }
    }
}
