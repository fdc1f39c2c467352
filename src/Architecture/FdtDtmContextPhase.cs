namespace RENLAVO.SysDev.Architecture
{
    /// <summary>
    /// Phases of the FDT/DTM context in which the functions of a device are shown or hidden
    /// (argument of the "GetFunctionsIdToHideOrShow" device service).
    /// </summary>
    public enum FdtDtmContextPhase
    {
        /// <summary>
        /// The topology has been created.
        /// </summary>
        TopologyCreated,

        /// <summary>
        /// The system switches to the connected (synchronized) mode.
        /// </summary>
        SwitchToConnectedMode,

        /// <summary>
        /// The system switches to the disconnected mode.
        /// </summary>
        SwitchToDisconnectedMode
    }
}
