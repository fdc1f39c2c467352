// Stand-in for the physical drives behind the host framework's protocols manager (Devices.Simulation):
// the security settings of a simulated drive (secure channels, user policy, login, handshake).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Devices.Simulation
{
    /// <summary>
    /// Outcome of a login or password change on a simulated drive.
    /// </summary>
    public enum DriveSecurityCode
    {
        Success,
        PasswordVerificationFailed,
        PasswordError,
        DriveConnectionError
    }

    /// <summary>
    /// A security channel of a drive (the drive itself or an option board): its id, the slot it sits in, and its policy.
    /// </summary>
    public class DriveChannel
    {
        /// <summary>Unique id of the channel.</summary>
        public uint Id { get; set; }

        /// <summary>Slot of the channel, as a string ("1" is the first option slot).</summary>
        public string SlotId { get; set; }

        /// <summary>Whether security is enforced on the channel.</summary>
        public bool Locked { get; set; }
    }

    /// <summary>
    /// Security settings and session state of a simulated drive.
    /// </summary>
    public class DriveSecurity
    {
        private readonly object syncRoot = new object();
        private readonly List<DriveChannel> channels = new List<DriveChannel>();
        private string password = string.Empty;

        /// <summary>Creates settings of a drive without security.</summary>
        public DriveSecurity()
        {
            LoginId = string.Empty;
            ConnectionAllowed = true;
        }

        /// <summary>Whether the drive supports secure communication.</summary>
        public bool Supported { get; set; }

        /// <summary>Policy of the connection channel (used when no known channel id is given).</summary>
        public bool Locked { get; set; }

        /// <summary>Login id of the drive's user.</summary>
        public string LoginId { get; set; }

        /// <summary>Whether the user must change the password.</summary>
        public bool PasswordResetRequested { get; set; }

        /// <summary>Whether the factory password is still in use.</summary>
        public bool DefaultPasswordUsed { get; set; }

        /// <summary>Whether a login is required after the handshake.</summary>
        public bool LoginRequired { get; set; }

        /// <summary>Whether a connection is allowed at all.</summary>
        public bool ConnectionAllowed { get; set; }

        /// <summary>Whether the secure handshake has been done.</summary>
        public bool HandshakeDone { get; private set; }

        /// <summary>Login id of the logged user; null when nobody is logged in.</summary>
        public string LoggedUser { get; private set; }

        /// <summary>The security channels of the drive.</summary>
        public IList<DriveChannel> Channels
        {
            get { return channels; }
        }

        /// <summary>Whether the channel with that id (or the connection channel when the id is unknown) is locked.</summary>
        public bool IsChannelLocked(uint? channelId)
        {
            lock (syncRoot)
            {
                DriveChannel channel = FindChannel(channelId);
                return channel != null ? channel.Locked : Locked;
            }
        }

        /// <summary>Sets the policy of the channel with that id (or of the connection channel when the id is unknown).</summary>
        public void SetChannelLocked(uint? channelId, bool locked)
        {
            lock (syncRoot)
            {
                DriveChannel channel = FindChannel(channelId);
                if (channel != null)
                {
                    channel.Locked = locked;
                }
                else
                {
                    Locked = locked;
                }
            }
        }

        /// <summary>Does the secure handshake; refused when security is not supported or connections are not allowed.</summary>
        public bool Handshake()
        {
            lock (syncRoot)
            {
                HandshakeDone = Supported && ConnectionAllowed;
                return HandshakeDone;
            }
        }

        /// <summary>Logs a user in (after a handshake when security is supported).</summary>
        public DriveSecurityCode Login(string loginId, string givenPassword)
        {
            lock (syncRoot)
            {
                if (Supported && !HandshakeDone)
                {
                    return DriveSecurityCode.DriveConnectionError;
                }
                if (!string.Equals(loginId, LoginId, StringComparison.Ordinal) || !string.Equals(givenPassword, password, StringComparison.Ordinal))
                {
                    return DriveSecurityCode.PasswordVerificationFailed;
                }
                LoggedUser = loginId;
                return DriveSecurityCode.Success;
            }
        }

        /// <summary>Changes the password of a user: the old one must match, the new one must be non-empty and different.</summary>
        public DriveSecurityCode ChangePassword(string loginId, string oldPassword, string newPassword)
        {
            lock (syncRoot)
            {
                if (Supported && !HandshakeDone)
                {
                    return DriveSecurityCode.DriveConnectionError;
                }
                if (!string.Equals(loginId, LoginId, StringComparison.Ordinal) || !string.Equals(oldPassword, password, StringComparison.Ordinal))
                {
                    return DriveSecurityCode.PasswordVerificationFailed;
                }
                if (string.IsNullOrEmpty(newPassword) || string.Equals(newPassword, password, StringComparison.Ordinal))
                {
                    return DriveSecurityCode.PasswordError;
                }
                password = newPassword;
                PasswordResetRequested = false;
                DefaultPasswordUsed = false;
                return DriveSecurityCode.Success;
            }
        }

        /// <summary>Logs a user out; false when that user was not logged in.</summary>
        public bool Logout(string loginId)
        {
            lock (syncRoot)
            {
                if (LoggedUser == null || !string.Equals(LoggedUser, loginId, StringComparison.Ordinal))
                {
                    return false;
                }
                LoggedUser = null;
                return true;
            }
        }

        /// <summary>Ends the secure session (logs out and forgets the handshake); false when no handshake was done.</summary>
        public bool Goodbye()
        {
            lock (syncRoot)
            {
                bool wasDone = HandshakeDone;
                HandshakeDone = false;
                LoggedUser = null;
                return wasDone;
            }
        }

        private DriveChannel FindChannel(uint? channelId)
        {
            if (channelId.HasValue)
            {
                foreach (DriveChannel channel in channels)
                {
                    if (channel.Id == channelId.Value)
                    {
                        return channel;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the settings from <c>&lt;Security supported="true" locked="true" login="…" password="…" passwordResetRequested="false"
        /// defaultPasswordUsed="false" loginRequired="true" connectionAllowed="true"&gt;</c> with <c>&lt;Channel id="17" slot="1" locked="true"/&gt;</c> children.
        /// </summary>
        public static DriveSecurity FromXml(XmlElement element)
        {
            DriveSecurity security = new DriveSecurity();
            security.Supported = SimulatedDrive.ReadBool(element, "supported", false);
            security.Locked = SimulatedDrive.ReadBool(element, "locked", false);
            security.LoginId = element.GetAttribute("login");
            security.password = element.GetAttribute("password");
            security.PasswordResetRequested = SimulatedDrive.ReadBool(element, "passwordResetRequested", false);
            security.DefaultPasswordUsed = SimulatedDrive.ReadBool(element, "defaultPasswordUsed", false);
            security.LoginRequired = SimulatedDrive.ReadBool(element, "loginRequired", false);
            security.ConnectionAllowed = SimulatedDrive.ReadBool(element, "connectionAllowed", true);
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                uint id;
                if (child != null && child.Name == "Channel"
                    && uint.TryParse(child.GetAttribute("id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                {
                    security.channels.Add(new DriveChannel
                    {
                        Id = id,
                        SlotId = child.GetAttribute("slot"),
                        Locked = SimulatedDrive.ReadBool(child, "locked", security.Locked)
                    });
                }
            }
            return security;
        }
    }
}
