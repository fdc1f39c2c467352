/*
 * Runs at login to make the user change the password when the security user policy asks for it.
 * DoExecute first calls PasswordResetRequested. That method fetches the policy through the
 * protocols manager and stores the resulting CredentialRules on the first-slot login credentials.
 * If a reset is requested or the default password is still in use, it loops over confirmation
 * dialogs until the user either accepts or chooses to delay. Only when it returns true does
 * DoExecute run the owner's CALPasswordChangeService, repeating the call until that service
 * reports true.
 */
using ArchitectureLayer.Architecture;
using ArchitectureLayer.SecureCommunication;
using ArchitectureLayer.Services;

using Tools.CyberSecurity;
using RENLAVO.SysDev.Architecture;
using GUILibraryInterfaces.DialogBox;


namespace RENLAVO.SysDev.System {
    public class DefaultPasswordChangeService : SynchronousService {

        #region Specific fields
        SystemDeviceBrick _systemDevice;
        private IDeviceBrick ownerDeviceBrick;
        #endregion

        #region Constants
        private const string _ServiceID = "DefaultPasswordChangeService";

        #endregion

        #region Construction / Initialisation
        public DefaultPasswordChangeService(IServiceOwner serviceOwner) : base(_ServiceID, serviceOwner) 
        {
            // Each cast yields null when the owner is not of that type; the two fields hold the
            // same object seen through different types.
            _systemDevice = serviceOwner as SystemDeviceBrick;
            ownerDeviceBrick = serviceOwner as IDeviceBrick;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Returns a one-element array holding cancelLogin. It is true only after the password
        /// change service has returned true as its first result, and stays false when no reset is
        /// needed or that service does not exist.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments) {
            bool cancelLogin = false;

            if (PasswordResetRequested()) {
                if (this._systemDevice != null && this._systemDevice.FunctionManager != null) {
                    if (ownerDeviceBrick.SynchronousServiceExists("CALPasswordChangeService"))
                    {
                        // A null or empty result leaves cancelLogin false, so the loop calls the
                        // service again until result[0] is true.
                        do {
                            object[] result = ownerDeviceBrick.ExecuteSynchronousDeviceService("CALPasswordChangeService");
                            if (result != null && result.Length > 0) {
                                cancelLogin = (bool)result[0];
                            }
                        } while (!cancelLogin);
                    }
                }
            }

            return new object[] { cancelLogin };
        }

        // Password change window
        private bool PasswordResetRequested() {

            bool displayChangePasswordDialog = false;
            bool cancelLogin = false;

            // The first element is read as CredentialRules; any other type becomes null through
            // the as cast, and the method then returns false.
            object[] attributes = _systemDevice.ProtocolsManager.ExecuteCommunicationService("GetSecurityUserPolicy");

            if ((attributes != null) && (0 < attributes.Length)) {
                var loginCredentialCollection = this.kernel.ElementsProvider.GetElement<LoginCredentialInfoCollection>("CALLoginCredentials");
                LoginCredentialInfo loginCredentialInfo = loginCredentialCollection.GetLoginCredentialInfo(SlotId.FirstService);
                if (loginCredentialInfo != null && loginCredentialInfo.HasValidCredentials())
                {
                    loginCredentialInfo.LoginCredentialRules = attributes[0] as CredentialRules;

                    if (loginCredentialInfo.LoginCredentialRules != null) {
                        if (loginCredentialInfo.LoginCredentialRules.PasswordResetRequested ||
                            loginCredentialInfo.LoginCredentialRules.DefaultPasswordUsed) {
                            // Always true at this point, since the enclosing condition is the
                            // same; if FunctionManager is null the dialogs are skipped and this
                            // true is returned unchanged.
                            displayChangePasswordDialog = loginCredentialInfo.LoginCredentialRules.PasswordResetRequested
                                || loginCredentialInfo.LoginCredentialRules.DefaultPasswordUsed;

                            if (this._systemDevice != null && this._systemDevice.FunctionManager != null) {
                                // The local cancelLogin only ends this loop and is not returned.
                                // Example: No on the confirm dialog, then No on the do-it-later
                                // dialog, shows the confirm dialog again; No then Yes exits
                                // returning false; Yes on the confirm dialog exits returning true.
                                // A null confirm result also repeats the loop.
                                do {
                                    object[] resultPasswordConfirmDialog = _systemDevice.FunctionManager
                                        .DisplayComplexDialogBoxNoBorder("CALPasswordResetConfirmDialog");

                                    if (resultPasswordConfirmDialog != null) {
                                        //User choose to change password
                                        displayChangePasswordDialog = (DialogBoxResult)resultPasswordConfirmDialog[0] == DialogBoxResult.Yes;
                                        cancelLogin = true;

                                        if (!displayChangePasswordDialog) {
                                            object[] resultDelaySecurityMessageDialog = _systemDevice.FunctionManager
                                                .DisplayComplexDialogBoxNoBorder("CALPasswordDoItLaterSafetyDialog");

                                            if (resultDelaySecurityMessageDialog != null) {
                                                // User want to be informed once the detection has occurred.
                                                cancelLogin = (DialogBoxResult)resultDelaySecurityMessageDialog[0] == DialogBoxResult.Yes;
                                            }
                                        }
                                    }
                                } while (!cancelLogin);
                                
                            }
                        }
                    }
                }
            }
            // A true result makes DoExecute go on to run the password change service.
            return displayChangePasswordDialog;
        }
        #endregion
    }
}
