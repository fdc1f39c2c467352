/*
 * Marks a service as before or after a topology update; None is the default.
 */
namespace RENLAVO.SysDev.System
{
    public enum TopologyServiceType
    {
        None,
        BeforeTopologyUpdate,
        AfterTopologyUpdate
    }
}
