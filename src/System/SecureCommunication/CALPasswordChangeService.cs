/*
 * Runs the interactive change of the Service-slot password held in the CAL login credentials. A
 * modify-password dialog is shown in a loop, and each Ok is sent to the device through the
 * PasswordLoginChange communication service. The loop ends on success or on cancel. After each Ok,
 * the old and new passwords are read from the same LoginCredentialInfo object, and on failure an
 * error text is written back to its ErrorDescription before the dialog is shown again. The single
 * returned value tells the caller whether the flow ended as done.
 */
using System.Security;
using ArchitectureLayer.SecureCommunication;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;
using GUILibraryInterfaces.DialogBox;
using ZallanexSecurity.ModbusSecurityManager;

namespace RENLAVO.SysDev.System.SecureCommunication
{
    public class CALPasswordChangeService : SynchronousService
    {
        private const string _ServiceID = "CALPasswordChangeService";
        private SystemDeviceBrick _systemDevice;

        public CALPasswordChangeService(IServiceOwner serviceOwner) : base(_ServiceID, serviceOwner)
        {
            // This is null when the owner is not a SystemDeviceBrick; DoExecute then shows no
            // dialog and returns false.
            _systemDevice = serviceOwner as SystemDeviceBrick;
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            bool passwordChangeDone = false;

            if (_systemDevice?.FunctionManager != null)
            {
                LoginCredentialInfo loginCredentialInfo = null;
                bool impactedBySettingChange = false;

                if (arguments != null && arguments.Length > 0)
                {
                    // This optional first argument decides what cancelling does: when true,
                    // cancelling ends the flow at once instead of offering the do-it-later dialog.
                    impactedBySettingChange = (bool)arguments[0];
                }

                loginCredentialInfo = kernel.ElementsProvider.GetElement<LoginCredentialInfoCollection>("CALLoginCredentials")?.GetLoginCredentialInfo(SlotId.Service);

                if (loginCredentialInfo != null)
                {
                    // Cleared before the first dialog so that an error text from an earlier run is
                    // not carried over.
                    loginCredentialInfo.ErrorDescription = string.Empty;

                    while (!passwordChangeDone)
                    {
                        object[] result = _systemDevice.FunctionManager.DisplayComplexDialogBoxNoBorder("CALModifyPasswordDialog", impactedBySettingChange);
                        if (result == null)
                        {
                            // A null dialog result shows the same dialog again; only a result
                            // array moves the loop forward.
                            continue;
                        }

                        DialogBoxResult dialogResult = (DialogBoxResult)result[0];

                        if (dialogResult == DialogBoxResult.Ok)
                        {
                            object[] changeResult = ChangePassword(loginCredentialInfo.LoginId, loginCredentialInfo.Password, loginCredentialInfo.NewPassword);

                            // The service must return at least the success flag and a security
                            // code. A shorter result leaves passwordChangeDone false, and the
                            // dialog reappears with no new error text.
                            if (changeResult != null && changeResult.Length > 1)
                            {
                                passwordChangeDone = (bool)changeResult[0];

                                if (passwordChangeDone)
                                {
                                    //Update most secure resident password in Login Credential Info.
                                    loginCredentialInfo.ApplyPassword();
                                    _systemDevice.FunctionManager.DisplayComplexDialogBoxNoBorder("CALPasswordChangeConfirmationDialog");
                                }
                                else
                                {
                                    // Known codes become text in ErrorDescription for the next
                                    // dialog pass. Other codes keep the previous text, which stays
                                    // empty unless an earlier pass set it.
                                    switch ((E_SECURITY_CODE)changeResult[1])
                                    {
                                        case E_SECURITY_CODE.MODBUS_CODE_SECURITY_PASSWORD_VERIFICATION_FAILED:
                                            loginCredentialInfo.ErrorDescription = "MODBUS_CODE_SECURITY_PASSWORD_VERIFICATION_FAILED";
                                            break;
                                        case E_SECURITY_CODE.MODBUS_CODE_DRIVE_CONNECTION_ERROR:
                                            loginCredentialInfo.ErrorDescription = "MODBUS_CODE_DRIVE_CONNECTION_ERROR";
                                            break;
                                        case E_SECURITY_CODE.MODBUS_CODE_SECURITY_PASSWORD_ERROR:
                                            loginCredentialInfo.ErrorDescription = "MODBUS_CODE_SECURITY_PASSWORD_ERROR";
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (impactedBySettingChange)
                            {
                                // When the change was forced by a setting change, cancelling ends
                                // the flow with false.
                                break;
                            }
                            else
                            {
                                object[] optResult = _systemDevice.FunctionManager.DisplayComplexDialogBoxNoBorder("CALPasswordDoItLaterSafetyDialog");
                                if (optResult != null)
                                {
                                    // An Ok on the do-it-later dialog also returns true, so true
                                    // means either a changed password or an accepted deferral; any
                                    // other answer returns false.
                                    passwordChangeDone = ((DialogBoxResult)optResult[0]) == DialogBoxResult.Ok;
                                }
                                break;
                            }
                        }
                    }
                }
            }
            return new object[] { passwordChangeDone };
        }

        private object[] ChangePassword(string loginId, SecureString oldPassSecureString, SecureString newPassSecureString)
        {
            // Passes the login id and both SecureStrings as they are to the protocols manager and
            // returns its raw result array, which DoExecute reads as [success, E_SECURITY_CODE].
            return _systemDevice.ProtocolsManager.ExecuteCommunicationService(
                "PasswordLoginChange", new object[] { loginId, oldPassSecureString, newPassSecureString });
        }
    }
}
