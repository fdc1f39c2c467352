/*
 * Runs the steps of a secure connection to the owning device, chosen by a command string in the
 * first argument. The steps cover checking whether the channel needs security, handshaking,
 * reading the connection policy, logging in, and logging out with a goodbye. Each step is a
 * request to the owner's ProtocolsManager or to another device service, and its answer is read
 * from element 0 of the reply array. Two fields, handshakeDone and logoutRequired, carry progress
 * between calls, so a later SecureDisconnect only sends what earlier steps set up. Channel ids per
 * slot are kept in a LoginCredentialInfoCollection shared through the kernel elements under
 * "CALLoginCredentials", which is refreshed at the start of each full login sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using ArchitectureLayer.SecureCommunication;

using RENLAVO.SysDev.Architecture;

using ZallanexSecurity;
using Tools.CyberSecurity;


namespace RENLAVO.SysDev.System
{
    public class SecureConnectManagerService : SynchronousService
    {
        /// <summary>
        /// Null when the owner does not implement IDeviceBrick.
        /// </summary>
        private IDeviceBrick ownerDeviceBrick = null;

        private const string _ServiceID = "SecureConnectManagerService";

        /// <summary>
        /// Set from the login result in DoLogin, and cleared when a logout request gets a reply and
        /// at the start of each full sequence. PasswordLogout is sent only while this is true.
        /// </summary>
        private bool logoutRequired = false;
        /// <summary>
        /// True after a successful TryHandshake or TryRecallHandshake. DoNamaste clears it before
        /// trying, and it is cleared again once RecordGoodbye gets a reply.
        /// InitiateSecureConnection skips the handshake while it is true.
        /// </summary>
        private bool handshakeDone = false;

        /// <summary>
        /// Channel id sent to the communication services when no "CALLoginCredentials" collection
        /// is registered.
        /// </summary>
        private const uint DefaultChannelId = 0xFFFF_FFFF;
        public SecureConnectManagerService(IServiceOwner serviceOwner)
            : base(_ServiceID, serviceOwner)
        {
            ownerDeviceBrick = serviceOwner as IDeviceBrick;
        }

        /// <summary>
        /// With no arguments, this runs the full login sequence. An unknown command, or a test
        /// command with too few arguments, returns null. Otherwise most commands return their
        /// result wrapped as element 0.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            object[] result = null;
            if ((arguments != null) && (arguments.Length > 0))
            {
                // A non-string first argument becomes null and matches no case.
                switch (arguments[0] as string)
                {
                    case "CheckSecureConnectionRequired":
                        result = new object[] { CheckSecureConnectionRequired() };
                        break;

                    case "JustConnect":
                        result = new object[] { DoNamaste() };
                        break;

                    case "LoginRequired":
                        result = new object[] { CheckLoginRequired() };
                        break;

                    case "ConnectionAllowed":
                        result = new object[] { CheckConnectionAllowed() };
                        break;

                    case "ManageLoginSequence":
                        result = new object[] { DoLogin() };
                        break;

                    case "FullLogin":
                        result = new object[] { CompleteConnectLoginSequence(false) };
                        break;

                    case "RetryConnectLogin":
                        result = new object[] { DoRetryConnectLogin() };
                        break;

                    case "SecureDisconnect":
                        result = new object[] { ManageLogoutDisconnect() };
                        break;

                    // For test only
                    case "SetSecureChannelPolicy":
                        // Needs a bool at index 1 and a SlotId at index 2; other types make the
                        // casts throw.
                        if (arguments.Length > 2)
                        {
                            bool isSecurityEnabled = (bool)arguments[1];
                            SlotId slotId = (SlotId)arguments[2];
                            result = new object[] { SetSecureChannelPolicy(isSecurityEnabled, slotId) };
                        }
                        break;

                    // For test only
                    case "SetSecureUserPolicy":
                        if (arguments.Length > 2)
                        {
                            CredentialRules credentialRules = arguments[1] as CredentialRules;
                            SlotId slotId = (SlotId)arguments[2];
                            result = new object[] { SetSecureUserPolicy(credentialRules, slotId) };
                        }
                        break;

                    // For test only
                    case "GetSecureUserPolicy":
                        // Returns the communication service's reply array as it is, not wrapped in
                        // a new array.
                        result = ownerDeviceBrick.ProtocolsManager.ExecuteCommunicationService("GetSecurityUserPolicy");
                        break;

                    // For test only
                    case "GetSecureChannelPolicy":
                        if (arguments.Length > 1)
                        {
                            SlotId slotId = (SlotId)arguments[1];
                            result = new object[] { GetSecureChannelPolicy(slotId) };
                        }
                        break;

                    // External service call only                  
                    case "GetAllChannelUid":
                        result = new object[] { GetAllChannelUid() };
                        break;
                }
            }
            else
            {
                result = new object[] { CompleteConnectLoginSequence(false) };
            }
            return result;
        }

        /// <summary>
        /// Returns null unless the reply has exactly one element and that element is a
        /// List&lt;ChannelDetails&gt;.
        /// </summary>
        private List<ChannelDetails> GetAllChannelUid()
        {
            List<ChannelDetails> channelDetailsList = null;
            object[] resultUid = ownerDeviceBrick.ProtocolsManager.ExecuteCommunicationService("GetAllChannelsUID");
            if (resultUid != null)
            {
                if (resultUid.Length == 1)
                {
                    channelDetailsList = resultUid[0] as List<ChannelDetails>;
                }
            }
            return channelDetailsList;
        }

        /// <summary>
        /// Sends the rules for the slot's channel, or for DefaultChannelId when no credential
        /// collection exists. The cached LoginCredentialRules change only after the device answers
        /// true, so a refused or unanswered request leaves them as they were.
        /// </summary>
        private bool SetSecureUserPolicy(CredentialRules credentialRules, SlotId slotId)
        {
            bool result = false;
            uint channelId = DefaultChannelId;
            LoginCredentialInfo loginCredentialInfo = null;
            if (kernel.ElementsProvider.ContainsElement("CALLoginCredentials"))
            {
                LoginCredentialInfoCollection loginCredentialInfoCollection = kernel.ElementsProvider.GetElement<LoginCredentialInfoCollection>("CALLoginCredentials");
                loginCredentialInfo = loginCredentialInfoCollection.GetLoginCredentialInfo(slotId);
                channelId = loginCredentialInfo.ChannelInfo.ChannelId;
            }

            object[] resultSetSecurityEnabled = ownerDeviceBrick.ProtocolsManager.ExecuteCommunicationService("SetSecurityUserPolicy", credentialRules, channelId);
            if ((resultSetSecurityEnabled != null) && (resultSetSecurityEnabled.Length != 0))
            {
                result = (bool)resultSetSecurityEnabled[0];
                if (result)
                {
                    if (loginCredentialInfo != null)
                    {
                        loginCredentialInfo.LoginCredentialRules = credentialRules;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the channel's lock state from the device, asking for DefaultChannelId when no
        /// collection exists. It reports UNLOCKED when there is no reply, no owner or no protocol
        /// manager.
        /// </summary>
        private LoginCredentialInfo.SecurityState GetSecureChannelPolicy(SlotId slotId = SlotId.INT3_SILOT_ID)
        {
            uint channelId = DefaultChannelId;
            if ((kernel != null) && (kernel.ElementsProvider != null) && kernel.ElementsProvider.ContainsElement("CALLoginCredentials"))
            {
                LoginCredentialInfoCollection loginCredentialInfoCollection = kernel.ElementsProvider.GetElement<LoginCredentialInfoCollection>("CALLoginCredentials");
                channelId = loginCredentialInfoCollection.GetLoginCredentialInfo(slotId).ChannelInfo.ChannelId;
            }

            object[] resultSecurityState = ownerDeviceBrick?.ProtocolsManager?.ExecuteCommunicationService("GetSecurityChannelPolicy", channelId);
            if ((resultSecurityState != null) && (resultSecurityState.Length > 0))
            {
                return (LoginCredentialInfo.SecurityState)resultSecurityState[0];
            }
            else
            {
                return LoginCredentialInfo.SecurityState.UNLOCKED;
            }
        }

        /// <summary>
        /// Follows the same flow as SetSecureUserPolicy. On an accepted request, the cached
        /// SecurityEnabled becomes LOCKED for true and UNLOCKED for false.
        /// </summary>
        private bool SetSecureChannelPolicy(bool isSecurityEnabled, SlotId slotId)
        {
            uint channelId = DefaultChannelId;
            LoginCredentialInfo loginCredentialInfo = null;
            if (kernel.ElementsProvider.ContainsElement("CALLoginCredentials"))
            {
                LoginCredentialInfoCollection loginCredentialInfoCollection = kernel.ElementsProvider.GetElement<LoginCredentialInfoCollection>("CALLoginCredentials");
                loginCredentialInfo = loginCredentialInfoCollection.GetLoginCredentialInfo(slotId);
                channelId = loginCredentialInfo.ChannelInfo.ChannelId;
            }

            bool result = false;
            object[] resultSetSecurityEnabled = ownerDeviceBrick.ProtocolsManager.ExecuteCommunicationService("SetSecurityChannelPolicy",
                                                                                                              isSecurityEnabled,
                                                                                                              channelId);
            if ((resultSetSecurityEnabled != null) && (resultSetSecurityEnabled.Length != 0))
            {
                result = (bool)resultSetSecurityEnabled[0];
                if (result)
                {
                    if (loginCredentialInfo != null)
                    {
                        loginCredentialInfo.SecurityEnabled = (isSecurityEnabled ? LoginCredentialInfo.SecurityState.LOCKED
                                                                                 : LoginCredentialInfo.SecurityState.UNLOCKED);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Runs two independent stages, logout and then goodbye, and returns the reply of the last
        /// stage that got one; it returns true when neither runs. Logout uses the INT1 slot
        /// credentials and needs logoutRequired and valid credentials, while goodbye needs
        /// handshakeDone. Example: a logout reply of false followed by a goodbye reply of true
        /// returns true.
        /// </summary>
        private bool ManageLogoutDisconnect()
        {
            bool result = true;


            LoginCredentialInfoCollection loginCredentialInfoCollection = kernel.ElementsProvider.GetElement<LoginCredentialInfoCollection>("CALLoginCredentials");

            LoginCredentialInfo loginCredentialInfo = loginCredentialInfoCollection?.GetLoginCredentialInfo(SlotId.INT1_SLOT_ID);
            if (logoutRequired && (loginCredentialInfoCollection != null) && (loginCredentialInfo != null) && loginCredentialInfo.HasValidCredentials())
            {
                object[] resultLogout = ownerDeviceBrick?.ProtocolsManager?.ExecuteCommunicationService("PasswordLogout", loginCredentialInfo.LoginId);
                if ((resultLogout != null) && (resultLogout.Length > 0))
                {
                    result = (bool)resultLogout[0];
                    // Cleared whenever a reply arrives, even one reporting failure, so the logout
                    // is not sent again.
                    logoutRequired = false;
                }
            }

            if (handshakeDone && (ownerDeviceBrick != null) && (ownerDeviceBrick.ProtocolsManager != null))
            {
                object[] resultDisconnect = ownerDeviceBrick.ProtocolsManager.ExecuteCommunicationService("RecordGoodbye");
                if ((resultDisconnect != null) && (resultDisconnect.Length > 0))
                {
                    result = (bool)resultDisconnect[0];
                    if (ownerDeviceBrick.SynchronousServiceExists("UpdateAccessManagementForCAL"))
                    {
                        // After the goodbye, access management is told the channel is UNLOCKED.
                        ownerDeviceBrick.ExecuteSynchronousDeviceService("UpdateAccessManagementForCAL", LoginCredentialInfo.SecurityState.UNLOCKED);
                    }

                    // Reset login credentail info
                    loginCredentialInfo?.ResetPassword();
                    // Credentials and handshakeDone are reset only when RecordGoodbye replied;
                    // with no reply, a later call will try the goodbye again.
                    handshakeDone = false;
                }
            }

            return result;
        }

        // This method is for resend namaste command for time out case
        private bool DoRetryConnectLogin()
        {
            bool result = true;

            // Returns true without sending anything when security is not required. If the recall
            // handshake fails, it falls back to the full sequence with the security check skipped,
            // since that check has just passed.
            if (CheckSecureConnectionRequired())
            {
                result = DoRecallNamaste();

                // full login sequence, if the recall handshake failed
                if (!result)
                {
                    result = CompleteConnectLoginSequence(true);
                }
            }

            return result;
        }
        /// <summary>
        /// Clears logoutRequired without logging out, and refreshes the channel map before anything
        /// else. It returns true when security is not required and skipSecureConnectCheck is false;
        /// otherwise it returns the outcome of InitiateSecureConnection.
        /// </summary>
        private bool CompleteConnectLoginSequence(bool skipSecureConnectCheck = false)
        {
            bool result = true;

            logoutRequired = false;
            UpdateChannelInfo(GetAllChannelUid());

            if (skipSecureConnectCheck || CheckSecureConnectionRequired())
            {
                result = InitiateSecureConnection();
            }

            return result;
        }

        /// <summary>
        /// Reuses an existing handshake, then requires the policy to allow the connection
        /// explicitly: a null policy or unset ConnectionAllowed counts as refused. Login runs only
        /// when LoginRequired is set and true. On any failure after a handshake, the connection is
        /// torn down and the teardown's own result is ignored.
        /// </summary>
        private bool InitiateSecureConnection()
        {
            bool result = true;

            if (!handshakeDone)
            {
                result = DoNamaste();
            }
            if (result)
            {
                SecurityCETPolicyResult securityCETPolicyResult = GetSecurityCETPolicy();
                result = securityCETPolicyResult != null && securityCETPolicyResult.ConnectionAllowed.HasValue && securityCETPolicyResult.ConnectionAllowed.Value;
                if (result && securityCETPolicyResult.LoginRequired.HasValue && securityCETPolicyResult.LoginRequired.Value)
                {
                    result = DoLogin();
                }
            }
            if (!result && handshakeDone)
            {
                ManageLogoutDisconnect();
            }

            return result;
        }

        /// <summary>
        /// Registers an empty collection on first use. Only a non-null list replaces the entries,
        /// so a failed GetAllChannelUid keeps the previous map. An empty list clears the map and
        /// reports no option board.
        /// </summary>
        private void UpdateChannelInfo(List<ChannelDetails> channelDetailsList)
        {
            LoginCredentialInfoCollection loginCredInfoColl = null;
            if (!kernel.ElementsProvider.ContainsElement("CALLoginCredentials"))
            {
                loginCredInfoColl = new LoginCredentialInfoCollection();
                kernel.ElementsProvider.RegisterElement("CALLoginCredentials", loginCredInfoColl);
            }
            else
            {
                loginCredInfoColl = kernel.ElementsProvider.GetElement<LoginCredentialInfoCollection>("CALLoginCredentials");
            }

            if ((channelDetailsList != null) && (loginCredInfoColl != null))
            {
                loginCredInfoColl.ClearLoginCredentialInfo();

                if (ownerDeviceBrick != null && ownerDeviceBrick.SynchronousServiceExists("UpdateIsCALOptionBoardStateService"))
                {
                    ownerDeviceBrick.ExecuteSynchronousDeviceService("UpdateIsCALOptionBoardStateService", (channelDetailsList.Count) > 0);
                }

                foreach (ChannelDetails channelDetail in channelDetailsList)
                {
                    // A channel whose SlotId equals the string "1" maps to INT2, and any other
                    // maps to INT3. For example, channels with SlotIds "1" and "2" produce entries
                    // for INT2 and INT3.
                    SlotId slotId = (channelDetail.SlotId).Equals("1") ? SlotId.INT2_SILOT_ID : SlotId.INT3_SILOT_ID;
                    loginCredInfoColl.UpdateLoginCredentialInfo(channelDetail.ChannelUid, slotId);
                }
            }
        }

        /// <summary>
        /// Always handshakes afresh, logs in if required, disconnects, and then handshakes once
        /// more if security is still required. It queries the policy even after a failed handshake,
        /// though result stays false in that case.
        /// </summary>
        private bool TestCompleteConnectLoginSequence()
        {
            bool result = true;

            logoutRequired = false;

            if (CheckSecureConnectionRequired())
            {
                //first step to connect
                result = DoNamaste();
                SecurityCETPolicyResult securityCETPolicyResult = GetSecurityCETPolicy();
                result = result && securityCETPolicyResult != null && securityCETPolicyResult.ConnectionAllowed.HasValue && securityCETPolicyResult.ConnectionAllowed.Value;
                if (result && securityCETPolicyResult.LoginRequired.HasValue && securityCETPolicyResult.LoginRequired.Value)
                {
                    result = DoLogin();
                }
                if (result && ManageLogoutDisconnect() && CheckSecureConnectionRequired())
                {
                    result = DoNamaste();
                }
            }

            return result;
        }

        /// <summary>
        /// True only when the device reports security support and the channel policy is LOCKED; a
        /// null, empty or null-first reply gives false.
        /// </summary>
        private bool CheckSecureConnectionRequired()
        {
            bool result = false;
            object[] resultIsSecure = ownerDeviceBrick.ProtocolsManager.ExecuteCommunicationService("GetSecuritySupport");
            if ((resultIsSecure != null) && (resultIsSecure.Length != 0) && (resultIsSecure[0] != null))
            {
                result = (bool)resultIsSecure[0];
                if (result)
                {
                    result = CheckChannelSecurityPolicy();
                }
            }

            return result;
        }

        /// <summary>
        /// Queries the policy without a channel id. As a side effect it passes the reported state
        /// to UpdateAccessManagementForCAL, so each security check also updates access management.
        /// </summary>
        private bool CheckChannelSecurityPolicy()
        {
            bool result = false;
            if (ownerDeviceBrick != null && ownerDeviceBrick.ProtocolsManager != null)
            {
                object[] resultIsSecure = ownerDeviceBrick.ProtocolsManager.ExecuteCommunicationService("GetSecurityChannelPolicy");
                if ((resultIsSecure != null) && (resultIsSecure.Length != 0) && (resultIsSecure[0] != null))
                {
                    if (ownerDeviceBrick.SynchronousServiceExists("UpdateAccessManagementForCAL"))
                    {
                        ownerDeviceBrick.ExecuteSynchronousDeviceService("UpdateAccessManagementForCAL", resultIsSecure[0]);
                    }
                    result = (LoginCredentialInfo.SecurityState)resultIsSecure[0] == LoginCredentialInfo.SecurityState.LOCKED;
                }
            }

            return result;

        }

        /// <summary>
        /// Clears handshakeDone first, so a failed attempt never leaves an earlier handshake marked
        /// done. The cipher-suite and certificate info are registered once, before the first
        /// handshake. The reply needs at least two elements, and element 0 alone decides success.
        /// </summary>
        private bool DoNamaste()
        {
            bool result = false;
            ZallanexSecurity.ModbusSecurityManager.E_SECURITY_CODE resultSecure = ZallanexSecurity.ModbusSecurityManager.E_SECURITY_CODE.CHALLENGE_CONNECTION_BAD_BCERT;
            handshakeDone = false;
            if (!kernel.ElementsProvider.ContainsElement("CalSupportedSecuritySuitesInfoInfo"))
            {
                RegisterCalSupportedSecuritySuitesInfo();
            }
            object[] resultHandShake = ownerDeviceBrick.ProtocolsManager.ExecuteCommunicationService("TryHandshake");
            if ((resultHandShake != null) && (resultHandShake.Length > 1))
            {
                result = (bool)resultHandShake[0];
                if (result)
                {
                    resultSecure = (ZallanexSecurity.ModbusSecurityManager.E_SECURITY_CODE)resultHandShake[1];
                    // TryHandshake successful if result (bool value & resultSecure should be allowable value)
                    handshakeDone = true;
                }
            }

            return result;
        }

        /// <summary>
        /// The key written here is the one DoNamaste checks, so this runs only while that key is
        /// absent.
        /// </summary>
        private void RegisterCalSupportedSecuritySuitesInfo()
        {
            CalSupportedSecuritySuitesInfo cipherSuites = new CalSupportedSecuritySuitesInfo(InitializeCipherSuites(), InitializeCertificateInfo());
            kernel.ElementsProvider.RegisterElement("CalSupportedSecuritySuitesInfoInfo", cipherSuites);
        }

        /// <summary>
        /// When GetSupportedCypherSuites is registered, elements 0 and 1 of its reply become the
        /// two suite arrays; a reply with fewer than two elements leaves null.
        /// </summary>
        private CipherSuiteInfo InitializeCipherSuites()
        {
            CipherSuiteInfo cipherSuite = null;
            if (kernel.ServicesManager.SynchronousServiceRegistered("GetSupportedCypherSuites"))
            {
                var cypherSuites = kernel.ServicesManager.ExecuteInternalService("GetSupportedCypherSuites");
                if (cypherSuites != null && cypherSuites.Length > 1)
                {
                    byte[] cipherSuiteArrayDataType1 = cypherSuites[0] as byte[];
                    byte[] cipherSuiteArrayDataType8 = cypherSuites[1] as byte[];
                    cipherSuite = new CipherSuiteInfo(cipherSuiteArrayDataType1, cipherSuiteArrayDataType8);
                }
            }
            else
            {
                cipherSuite = new CipherSuiteInfo(new byte[2] { 0x0, 0x01 }, null); //Use 0x0, 0x01 for testing unsecure
            }
            return cipherSuite;
        }

        /// <summary>
        /// Prefers the client-id service over CertificateManagerService, and builds a new info
        /// object from the returned private and public bytes. Returns null when neither service is
        /// registered, or when the reply is short, of the wrong type or unsuccessful.
        /// </summary>
        private ICertificateInfo InitializeCertificateInfo()
        {
            ICertificateInfo certificateInfo = null;
            if (kernel.ServicesManager.SynchronousServiceRegistered("GetCertificateOrClientIDInformation"))
            {
                var result = kernel.ServicesManager.ExecuteInternalService("GetCertificateOrClientIDInformation");
                if (result != null && result.Length > 0)
                {
                    GenericClientIdInfo genericClientId = result[0] as GenericClientIdInfo;
                    if (genericClientId != null)
                    {
                        certificateInfo = new GenericClientIdInfo(genericClientId.PrivateCertificateBytes, genericClientId.PublicCertificateBytes);
                    }
                }
            }
            else if (kernel.ServicesManager.SynchronousServiceRegistered("CertificateManagerService"))
            {
                var certificateResults = kernel.ServicesManager.ExecuteInternalService("CertificateManagerService", CertificateTypes.BCert);
                if (certificateResults != null && certificateResults.Length > 1)
                {
                    bool result = (bool)certificateResults[0];
                    // CertificateManagerService successful if result (bool value) is true
                    BCertCertificateInfo bcert = certificateResults[1] as BCertCertificateInfo;
                    if (result && bcert != null)
                    {
                        certificateInfo = new BCertCertificateInfo(bcert.PrivateCertificateBytes, bcert.PublicCertificateBytes);
                    }
                }
            }
            return certificateInfo;
        }

        /// <summary>
        /// Unlike DoNamaste, this does not clear handshakeDone first, so a failed recall keeps
        /// whatever value it had. Success again rests on element 0 of a reply with at least two
        /// elements.
        /// </summary>
        private bool DoRecallNamaste()//NamasteRetry
        {
            bool result = false;
            ZallanexSecurity.ModbusSecurityManager.E_SECURITY_CODE resultSecure = ZallanexSecurity.ModbusSecurityManager.E_SECURITY_CODE.CHALLENGE_CONNECTION_BAD_BCERT;

            if (!kernel.ElementsProvider.ContainsElement("CalCertificateInfo") && (kernel.ElementsProvider.GetElement("CalCertificateInfo") as ICertificateInfo) == null)
            {
                InitializeCertificateInfo();
            }
            object[] resultHandShake = ownerDeviceBrick.ProtocolsManager.ExecuteCommunicationService("TryRecallHandshake");
            if ((resultHandShake != null) && (resultHandShake.Length > 1))
            {
                result = (bool)resultHandShake[0];
                if (result)
                {
                    resultSecure = (ZallanexSecurity.ModbusSecurityManager.E_SECURITY_CODE)resultHandShake[1];
                    // Success
                    handshakeDone = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Null when there is no reply or element 0 is not a SecurityCETPolicyResult.
        /// </summary>
        private SecurityCETPolicyResult GetSecurityCETPolicy()
        {
            SecurityCETPolicyResult result = null;
            object[] resultCETPolicy = ownerDeviceBrick.ProtocolsManager.ExecuteCommunicationService("GetSecurityCETPolicy");
            if ((resultCETPolicy != null) && (resultCETPolicy.Length != 0))
            {
                result = resultCETPolicy[0] as SecurityCETPolicyResult;
            }
            return result;
        }

        /// <summary>
        /// A missing policy or an unset LoginRequired counts as false.
        /// </summary>
        private bool CheckLoginRequired()
        {
            bool result = false;
            SecurityCETPolicyResult resultCETPolicy = GetSecurityCETPolicy();
            if (resultCETPolicy != null)
            {
                if (resultCETPolicy.LoginRequired.HasValue)
                {
                    result = resultCETPolicy.LoginRequired.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// A missing policy or an unset ConnectionAllowed counts as false, meaning not allowed.
        /// </summary>
        private bool CheckConnectionAllowed()
        {
            bool result = false;
            SecurityCETPolicyResult resultCETPolicy = GetSecurityCETPolicy();
            if (resultCETPolicy != null)
            {
                if (resultCETPolicy.ConnectionAllowed.HasValue)
                {
                    result = resultCETPolicy.ConnectionAllowed.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false when no LoginManagerService exists. Whenever that service replies,
        /// logoutRequired follows the login result, so only a successful login arms the later
        /// PasswordLogout.
        /// </summary>
        private bool DoLogin()
        {
            bool result = false;
            if (ownerDeviceBrick.SynchronousServiceExists("LoginManagerService"))
            {
                object[] resultLogin = ownerDeviceBrick.ExecuteSynchronousDeviceService("LoginManagerService");
                if ((resultLogin != null) && (resultLogin.Length != 0))
                {
                    result = (bool)resultLogin[0];
                    logoutRequired = result;
                }
            }

            return result;
        }
    }
}
