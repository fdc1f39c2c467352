/*
 * Each member's integer value is its key size, 1024 or 2048.
 */
namespace RENLAVO.SysDev.System.SecureCommunication
{
    public enum KeySize
    {
        Key1024 = 1024,
        Key2048 = 2048
    }
}
