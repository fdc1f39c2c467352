namespace RENLAVO.SysDev.Architecture
{
    /// <summary>
    /// Raised by the system device brick once a topology update has been applied.
    /// </summary>
    public delegate void TopologyApplied();
}
