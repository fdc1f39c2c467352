// Stand-in for the host security library's result codes (ZallanexSecurity.ModbusSecurityManager): the code a secured
// device answers to a handshake, a login or a password change.
namespace ZallanexSecurity.ModbusSecurityManager
{
    /// <summary>
    /// Result of a security exchange with the device.
    /// </summary>
    public enum E_SECURITY_CODE
    {
        SUCCESS = 0,
        MODBUS_CODE_SECURITY_PASSWORD_VERIFICATION_FAILED = 1,
        MODBUS_CODE_DRIVE_CONNECTION_ERROR = 2,
        MODBUS_CODE_SECURITY_PASSWORD_ERROR = 3,
        CHALLENGE_CONNECTION_BAD_BCERT = 4
    }
}
