// Stand-in for the host framework's protocols manager port (DD.ProtMgr.Architecture): the physical protocols, the working
// protocol, the connection to the devices and the communication services of the protocol layer.
using System.Collections.Generic;
using ArchitectureLayer.Architecture;

namespace DD.ProtMgr.Architecture
{
    /// <summary>
    /// Port of the protocols manager.
    /// </summary>
    public interface IProtocolsManagerPort : IFunctionalPort
    {
        /// <summary>Ids of the physical protocols the manager knows.</summary>
        ICollection<string> GetPhysicalProtocolsList();

        /// <summary>The protocol communication runs on: the working protocol when a device can be reached with it, else null.</summary>
        string GetActiveProtocol();

        /// <summary>The working physical protocol; null when none is set.</summary>
        string GetWorkingPhysicalProtocol();

        /// <summary>Sets the working physical protocol (null releases it); false for an unknown protocol or while the protocol is locked.</summary>
        bool SetWorkingPhysicalProtocol(string protocolId);

        /// <summary>Stores the connection information given by the user (frame application).</summary>
        void SetUserConnectionInfo(string userConnectionInfo);

        /// <summary>The connection information given by the user; empty when none.</summary>
        string GetUserConnectionInfoAsString();

        /// <summary>Sets or clears the communication-timeout flag.</summary>
        void SetTimeoutFlag(bool timeout);

        /// <summary>Whether the communication is in timeout.</summary>
        bool IsInTimeout();

        /// <summary>Takes one more lock on the working protocol; false when no protocol is set.</summary>
        bool LockProtocol();

        /// <summary>Gives one lock back (extra releases are ignored).</summary>
        void ReleaseProtocolLock();

        /// <summary>Opens a connection: { bool success, int connection count }; fails when no device answers.</summary>
        object[] Connect();

        /// <summary>Closes one connection.</summary>
        void Disconnect();

        /// <summary>Whether the working protocol can be released now (no lock); if so, the connections are closed.</summary>
        bool RequestToReleaseProtocol();

        /// <summary>Runs a communication service of the protocol layer on the connected device; null for an unknown id.</summary>
        object[] ExecuteCommunicationService(string serviceId, params object[] arguments);
    }
}
