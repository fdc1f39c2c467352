/*
 * Logs the user into the device with the Service-slot credentials kept in a kernel-wide collection
 * and returns a one-element array holding the login result. DoExecute registers that collection
 * under CALLoginCredentials on first use so later calls share it, then tries the stored
 * credentials through TryLoginToDevice. If that fails, it shows the login dialog repeatedly until
 * the user cancels, a login succeeds, or a drive connection error is reported. TryLoginToDevice
 * runs the PasswordLogin communication service, records a textual error code and clears the
 * password on failure, and on success may start the default password change service.
 */
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.ElementsProvider;
using ArchitectureLayer.Services;
using ArchitectureLayer.SecureCommunication;
using DD.FM.Architecture;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Properties;
using GUILibraryInterfaces.DialogBox;
using ZallanexSecurity;
using System;
using System.Linq;

namespace RENLAVO.SysDev.System
{
    public class LoginManagerService : SynchronousService
    {
        private IDeviceBrick ownerDeviceBrick;

        const string _ServiceID = "LoginManagerService";

        LoginCredentialInfo loginCredential;
        LoginCredentialInfoCollection loginCredentialCollection;

        public LoginManagerService(IServiceOwner serviceOwner)
            : base(_ServiceID, serviceOwner)
        {
            ownerDeviceBrick = serviceOwner as IDeviceBrick;
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            bool isLogged = false;

            // The credential collection is created once and registered with the kernel, so every
            // later call, and any other element reading CALLoginCredentials, works on the same
            // instance.
            if (!kernel.ElementsProvider.ContainsElement("CALLoginCredentials"))
            {
                loginCredentialCollection = new LoginCredentialInfoCollection();
                kernel.ElementsProvider.RegisterElement("CALLoginCredentials", loginCredentialCollection);
            }
            else
            {
                loginCredentialCollection = kernel.ElementsProvider.GetElement<LoginCredentialInfoCollection>("CALLoginCredentials");
            }
            // Without a Service-slot credential nothing is attempted and the result stays false.
            loginCredential = loginCredentialCollection.GetLoginCredentialInfo(SlotId.Service);
            if (loginCredential != null)
            {
                if (loginCredential.HasValidCredentials())
                {
                    isLogged = TryLoginToDevice();
                }
                if (!isLogged && loginCredential != null)
                {
                    // The dialog fallback needs the owner to be a SystemDeviceBrick with a
                    // function manager; otherwise the result stays false after the
                    // stored-credential attempt.
                    SystemDeviceBrick sysDeviceBrick = ownerDeviceBrick as SystemDeviceBrick;
                    if (sysDeviceBrick != null)
                    {
                        if (sysDeviceBrick.FunctionManager != null)
                        {
                            // Reinit error description before displaying
                            loginCredential.ErrorDescription = string.Empty;
                            // Force credentials dialog box
                            while (!loginCredential.HasValidCredentials())
                            {
                                // Display CAL DialoxBox
                                object[] results = sysDeviceBrick.FunctionManager.DisplayComplexDialogBoxNoBorder("CALLoginDialog");
                                // The while condition is checked again after each attempt, so the
                                // dialog reappears only while the credentials are not valid. A
                                // null dialog result makes no attempt and loops on the same test.
                                // Exits: a non-Ok button, a successful login, or a drive
                                // connection error.
                                if (results != null)
                                {
                                    if ((DialogBoxResult)results[0] != DialogBoxResult.Ok)
                                    {
                                        break;
                                    }
                                    if (TryLoginToDevice())
                                    {
                                        isLogged = true;
                                        break;
                                    }
                                    // To show msg when device is unplugged.
                                    if (loginCredential!=null  && loginCredential.ErrorDescription.Contains("MODBUS_CODE_DRIVE_CONNECTION_ERROR"))
                                    {
                                        // A drive connection error ends the loop after its own
                                        // message, since asking for the password again cannot
                                        // reach an unplugged device.
                                        IFunctionsProvider functionManager = sysDeviceBrick.functionManager;
                                        if (functionManager != null)
                                        {
                                            functionManager.DisplayComplexDialogBoxNoBorder("CALConnectionErrMessageDialog");
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Result
            return new object[] { isLogged };
        }

        /// <summary>
        /// Runs only with valid credentials. The login service is expected to return at least two
        /// elements: [0] the success flag and [1] a security code used on failure. A null or
        /// shorter answer returns false without touching the error text or the password.
        /// </summary>
        private bool TryLoginToDevice()
        {
            bool result = false;
            if (loginCredential != null && loginCredential.HasValidCredentials())
            {
                // Reinit error description before login
                loginCredential.ErrorDescription = string.Empty;
                // Try to log to the device
                object[] loginResults = ownerDeviceBrick.ProtocolsManager.ExecuteCommunicationService("PasswordLogin", loginCredential.LoginId, loginCredential.Password);
                if (loginResults != null && loginResults.Length > 1)
                {
                    if ((bool)loginResults[0])
                    {
                        result = true;
                        // If Default password changed service not already done? (non disturbing)
                        if (kernel == null || kernel.UserLevel != KernelInterfaces.Architecture.UserLevel.Administrator)
                        {
                            if (ownerDeviceBrick.SynchronousServiceExists("DefaultPasswordChangeService"))
                            {
                                // Launching the service Default password changed
                                ownerDeviceBrick.ExecuteSynchronousDeviceService("DefaultPasswordChangeService");
                            }
                        }
                    }
                    else
                    {
                        // Only three codes set ErrorDescription; any other code leaves it empty
                        // from the reset above. The password is cleared in every failure branch,
                        // so a retry needs a new entry.
                        ZallanexSecurity.ModbusSecurityManager.E_SECURITY_CODE result_code = (ZallanexSecurity.ModbusSecurityManager.E_SECURITY_CODE)loginResults[1];

                        switch (result_code)
                        {
                            case ZallanexSecurity.ModbusSecurityManager.E_SECURITY_CODE.MODBUS_CODE_SECURITY_PASSWORD_VERIFICATION_FAILED:
                                loginCredential.ErrorDescription = "MODBUS_CODE_SECURITY_PASSWORD_VERIFICATION_FAILED";
                                break;
                            case ZallanexSecurity.ModbusSecurityManager.E_SECURITY_CODE.MODBUS_CODE_DRIVE_CONNECTION_ERROR:
                                loginCredential.ErrorDescription = "MODBUS_CODE_DRIVE_CONNECTION_ERROR";
                                break;
                            case ZallanexSecurity.ModbusSecurityManager.E_SECURITY_CODE.MODBUS_CODE_SECURITY_PASSWORD_ERROR:
                                loginCredential.ErrorDescription = "MODBUS_CODE_SECURITY_PASSWORD_ERROR";
                                break;
                            default:
                                break;
                        }
                        // Clear password
                        loginCredential.ResetPassword();
                    }
                }
            }
            return result;
        }
    }
}
