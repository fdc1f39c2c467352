// Stand-in for the host framework's cyber-security tools (Tools.CyberSecurity): the user policy of a secured device,
// exchanged with the communication services GetSecurityUserPolicy / SetSecurityUserPolicy.
namespace Tools.CyberSecurity
{
    /// <summary>
    /// User policy of a secured device: whether the user must change the password.
    /// </summary>
    public class CredentialRules
    {
        /// <summary>Creates a policy with the given flags.</summary>
        public CredentialRules(bool passwordResetRequested, bool defaultPasswordUsed)
        {
            PasswordResetRequested = passwordResetRequested;
            DefaultPasswordUsed = defaultPasswordUsed;
        }

        /// <summary>The device asks the user to change the password.</summary>
        public bool PasswordResetRequested { get; set; }

        /// <summary>The user still logs in with the default (factory) password.</summary>
        public bool DefaultPasswordUsed { get; set; }
    }
}
