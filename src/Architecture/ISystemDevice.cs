namespace RENLAVO.SysDev.Architecture
{
    /// <summary>
    /// The system device, root of the topology, as seen by the devices plugged under it.
    /// </summary>
    public interface ISystemDevice
    {
        /// <summary>
        /// Tells whether the system is connected and synchronized with the physical devices.
        /// </summary>
        bool IsInSynchroMode { get; }

        /// <summary>
        /// Tells whether the topology has been created at least once.
        /// </summary>
        bool IsTopologyInitialized { get; }
    }
}
