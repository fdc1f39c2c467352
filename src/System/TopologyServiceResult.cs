/*
 * ServiceRejected is 0, so default(ServiceResult) means rejected.
 */
namespace RENLAVO.SysDev.System
{
    public enum ServiceResult
    {
        ServiceRejected,
        ServiceCancelled,
        ServiceAccepted
    }
}
