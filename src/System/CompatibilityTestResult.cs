namespace RENLAVO.SysDev.System
{
    /// <summary>
    /// Enumeration to manage the results of the compatibility tests between
    /// the device (we tries to connect) and the remote topology.
    /// </summary>
    public enum CompatibilityTestResult
    {
        /// <summary>
        /// Members take values 0 to 3 in declaration order, so reordering them changes any stored
        /// numeric value.
        /// </summary>
        Accepted,
        Rejected,
        AcceptedButWarning,
        NeedFactoSettingBeforeTransfer,
    }
}
