// Stand-in for the host framework's login credentials (ArchitectureLayer.SecureCommunication): the credentials the user
// gives for each secured channel of a device, kept by the kernel's elements provider under "CALLoginCredentials".
using System.Collections.Generic;
using System.Security;
using Tools.CyberSecurity;

namespace ArchitectureLayer.SecureCommunication
{
    /// <summary>
    /// Slot of a secured channel. Slot 0 is the embedded service port (Service, FirstService), slots 1 and 2 the option boards.
    /// </summary>
    public enum SlotId
    {
        INT1_SLOT_ID = 0,
        INT2_SILOT_ID = 1,
        INT3_SILOT_ID = 2,
        Service = INT1_SLOT_ID,
        FirstService = INT1_SLOT_ID
    }

    /// <summary>
    /// Channel a credential applies to.
    /// </summary>
    public class ChannelInfo
    {
        /// <summary>Channel id meaning "the channel of the current connection".</summary>
        public const uint DefaultChannelId = 0xFFFFFFFF;

        /// <summary>Creates the information for the default channel.</summary>
        public ChannelInfo()
        {
            ChannelId = DefaultChannelId;
        }

        /// <summary>Unique id of the channel on the device.</summary>
        public uint ChannelId { get; set; }
    }

    /// <summary>
    /// Credentials of one slot: login, current and new password, policy and lock state.
    /// </summary>
    public class LoginCredentialInfo
    {
        /// <summary>Lock state of a secured channel.</summary>
        public enum SecurityState
        {
            LOCKED,
            UNLOCKED
        }

        private string errorDescription = string.Empty;
        private SecureString password;
        private SecureString newPassword;

        /// <summary>Creates empty credentials for a slot.</summary>
        public LoginCredentialInfo(SlotId slotId)
        {
            Slot = slotId;
            ChannelInfo = new ChannelInfo();
            SecurityEnabled = SecurityState.UNLOCKED;
        }

        /// <summary>Slot of the credentials.</summary>
        public SlotId Slot { get; private set; }

        /// <summary>Channel the credentials apply to.</summary>
        public ChannelInfo ChannelInfo { get; private set; }

        /// <summary>Last error met with these credentials (never null).</summary>
        public string ErrorDescription
        {
            get { return errorDescription; }
            set { errorDescription = value ?? string.Empty; }
        }

        /// <summary>User name.</summary>
        public string LoginId { get; set; }

        /// <summary>Current password.</summary>
        public SecureString Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>New password given for a password change, applied by ApplyPassword.</summary>
        public SecureString NewPassword
        {
            get { return newPassword; }
            set { newPassword = value; }
        }

        /// <summary>User policy read from the device.</summary>
        public CredentialRules LoginCredentialRules { get; set; }

        /// <summary>Lock state of the channel.</summary>
        public SecurityState SecurityEnabled { get; set; }

        /// <summary>Whether a login and a non-empty password are known.</summary>
        public bool HasValidCredentials()
        {
            return !string.IsNullOrEmpty(LoginId) && password != null && password.Length > 0;
        }

        /// <summary>Forgets the passwords (the login is kept).</summary>
        public void ResetPassword()
        {
            if (password != null)
            {
                password.Dispose();
                password = null;
            }
            if (newPassword != null)
            {
                newPassword.Dispose();
                newPassword = null;
            }
        }

        /// <summary>Makes the new password the current one, after the device accepted the change.</summary>
        public void ApplyPassword()
        {
            if (newPassword == null)
            {
                return;
            }
            if (password != null)
            {
                password.Dispose();
            }
            password = newPassword;
            newPassword = null;
        }
    }

    /// <summary>
    /// The credentials of every slot of the connected device.
    /// </summary>
    public class LoginCredentialInfoCollection
    {
        private readonly Dictionary<SlotId, LoginCredentialInfo> credentials = new Dictionary<SlotId, LoginCredentialInfo>();
        private readonly object credentialsLock = new object();

        /// <summary>Returns the credentials of the slot, creating empty ones on first use.</summary>
        public LoginCredentialInfo GetLoginCredentialInfo(SlotId slotId)
        {
            lock (credentialsLock)
            {
                LoginCredentialInfo info;
                if (!credentials.TryGetValue(slotId, out info))
                {
                    info = new LoginCredentialInfo(slotId);
                    credentials.Add(slotId, info);
                }
                return info;
            }
        }

        /// <summary>Forgets every slot (passwords included).</summary>
        public void ClearLoginCredentialInfo()
        {
            lock (credentialsLock)
            {
                foreach (LoginCredentialInfo info in credentials.Values)
                {
                    info.ResetPassword();
                }
                credentials.Clear();
            }
        }

        /// <summary>Binds the slot's credentials to a channel of the device.</summary>
        public void UpdateLoginCredentialInfo(uint channelUid, SlotId slotId)
        {
            GetLoginCredentialInfo(slotId).ChannelInfo.ChannelId = channelUid;
        }
    }
}
