// Stand-in for the host framework's protocols manager (ProtocolsManager.Protocols): a brick providing IProtocolsManagerPort
// over simulated drives (Devices.Simulation). It knows the physical protocols and the drives of its configuration, keeps the
// working protocol, the connections, a counting protocol lock and the timeout flag, and answers the secure-communication
// services from the security settings of the drive it talks to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.SecureCommunication;
using ArchitectureLayer.Services;
using DD.ProtMgr.Architecture;
using Devices.Simulation;
using Tools.CyberSecurity;
using ZallanexSecurity.ModbusSecurityManager;

namespace ProtocolsManager.Protocols
{
    /// <summary>
    /// Protocols manager brick. Provided port: "ProtocolsManager". Configuration, in the brick's context element:
    /// <c>&lt;Protocol id="…"/&gt;</c> elements (the known physical protocols) and <c>&lt;Drives&gt;</c> elements holding
    /// <c>&lt;Drive&gt;</c> elements (see <see cref="SimulatedDrive.FromXml"/>), inline or in a file of the brick's data folder
    /// named by <c>&lt;Drives file="…"/&gt;</c> (root element <c>Drives</c>). The communication services address the drive with the
    /// lowest slot reachable with the working protocol (GetDevicesIdentification: every drive answering). Output lines: <c>PROTOCOL &lt;event&gt; …</c>.
    /// </summary>
    public class ProtocolsManagerBrick : Brick, IProtocolsManagerPort
    {
        /// <summary>The provided port (this brick).</summary>
        [ProvidedPort("ProtocolsManager")]
        public IProtocolsManagerPort port;

        private readonly object syncRoot = new object();
        private readonly List<string> protocols = new List<string>();
        private readonly SimulatedDriveSet drives = new SimulatedDriveSet();
        private string workingProtocol;
        private string userConnectionInfo = string.Empty;
        private int lockCount;
        private int connectionCount;
        private bool timeout;

        /// <summary>The simulated drives of the configuration.</summary>
        public SimulatedDriveSet Drives
        {
            get { return drives; }
        }

        /// <summary>Number of open connections.</summary>
        public int ConnectionCount
        {
            get { lock (syncRoot) { return connectionCount; } }
        }

        /// <summary>Number of locks held on the working protocol.</summary>
        public int LockCount
        {
            get { lock (syncRoot) { return lockCount; } }
        }

        /// <summary>The drive the communication services address: the lowest slot reachable with the working protocol; null when none.</summary>
        public SimulatedDrive GetTargetDrive()
        {
            string protocol;
            lock (syncRoot)
            {
                protocol = workingProtocol;
            }
            if (protocol == null)
            {
                return null;
            }
            IList<SimulatedDrive> reachable = drives.ReachableWith(protocol);
            return reachable.Count > 0 ? reachable[0] : null;
        }

        /// <summary>Sets the provided port.</summary>
        protected override void Loading(XmlDocument architectureElementConfiguration)
        {
            port = this;
        }

        /// <summary>Reads the protocols and the drives from the context element.</summary>
        protected override void OnLoadContext(XmlElement elementContext)
        {
            if (elementContext == null)
            {
                return;
            }
            lock (syncRoot)
            {
                foreach (XmlNode node in elementContext.SelectNodes(".//Protocol[@id]"))
                {
                    string id = ((XmlElement)node).GetAttribute("id");
                    if (id.Length > 0 && FindProtocol(id) == null)
                    {
                        protocols.Add(id);
                    }
                }
            }
            foreach (XmlNode node in elementContext.SelectNodes(".//Drives"))
            {
                XmlElement drivesElement = (XmlElement)node;
                if (drivesElement.HasAttribute("file"))
                {
                    LoadDrivesFile(drivesElement.GetAttribute("file"));
                }
                drives.Load(drivesElement);
            }
        }

        private void LoadDrivesFile(string relativePath)
        {
            string path = kernel != null ? kernel.GetFullAbsoluteDataPath(this, relativePath) : relativePath;
            try
            {
                var filesManager = kernel != null ? kernel.FilesManager : null;
                string text = filesManager != null ? filesManager.BuildStringReader(path) : File.ReadAllText(path);
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.LoadXml(text);
                drives.Load(document.DocumentElement);
            }
            catch (Exception e)
            {
                if (kernel != null && kernel.ServicesManager != null)
                {
                    kernel.ServicesManager.NotifyError(ErrorLevel.Warning, "drives file " + path + " not loaded: " + e.Message);
                }
            }
        }

        #region Protocols

        /// <inheritdoc/>
        public ICollection<string> GetPhysicalProtocolsList()
        {
            lock (syncRoot)
            {
                return new List<string>(protocols);
            }
        }

        /// <inheritdoc/>
        public string GetActiveProtocol()
        {
            string protocol;
            lock (syncRoot)
            {
                protocol = workingProtocol;
            }
            return protocol != null && drives.ReachableWith(protocol).Count > 0 ? protocol : null;
        }

        /// <inheritdoc/>
        public string GetWorkingPhysicalProtocol()
        {
            lock (syncRoot)
            {
                return workingProtocol;
            }
        }

        /// <inheritdoc/>
        public bool SetWorkingPhysicalProtocol(string protocolId)
        {
            lock (syncRoot)
            {
                string known = protocolId == null ? null : FindProtocol(protocolId);
                if (lockCount > 0 || (protocolId != null && known == null))
                {
                    return false;
                }
                if (known != workingProtocol)
                {
                    workingProtocol = known;
                    connectionCount = 0;
                    timeout = false;
                    Write("PROTOCOL working " + (known ?? "none"));
                }
                return true;
            }
        }

        /// <inheritdoc/>
        public void SetUserConnectionInfo(string userConnectionInfo)
        {
            lock (syncRoot)
            {
                this.userConnectionInfo = userConnectionInfo ?? string.Empty;
            }
        }

        /// <inheritdoc/>
        public string GetUserConnectionInfoAsString()
        {
            lock (syncRoot)
            {
                return userConnectionInfo;
            }
        }

        /// <inheritdoc/>
        public void SetTimeoutFlag(bool timeout)
        {
            lock (syncRoot)
            {
                if (this.timeout != timeout)
                {
                    this.timeout = timeout;
                    Write("PROTOCOL timeout " + timeout);
                }
            }
        }

        /// <inheritdoc/>
        public bool IsInTimeout()
        {
            lock (syncRoot)
            {
                return timeout;
            }
        }

        /// <inheritdoc/>
        public bool LockProtocol()
        {
            lock (syncRoot)
            {
                if (workingProtocol == null)
                {
                    return false;
                }
                lockCount++;
                return true;
            }
        }

        /// <inheritdoc/>
        public void ReleaseProtocolLock()
        {
            lock (syncRoot)
            {
                if (lockCount > 0)
                {
                    lockCount--;
                }
            }
        }

        /// <inheritdoc/>
        public bool RequestToReleaseProtocol()
        {
            lock (syncRoot)
            {
                if (lockCount > 0)
                {
                    return false;
                }
                if (connectionCount > 0)
                {
                    connectionCount = 0;
                    Write("PROTOCOL disconnect 0");
                }
                return true;
            }
        }

        #endregion

        #region Connection

        /// <inheritdoc/>
        public object[] Connect()
        {
            string protocol;
            lock (syncRoot)
            {
                protocol = workingProtocol;
            }
            if (protocol == null || drives.AnsweringWith(protocol).Count == 0)
            {
                Write("PROTOCOL connect failed " + (protocol ?? "none"));
                return new object[] { false, 0 };
            }
            lock (syncRoot)
            {
                connectionCount++;
                Write("PROTOCOL connect " + connectionCount);
                return new object[] { true, connectionCount };
            }
        }

        /// <inheritdoc/>
        public void Disconnect()
        {
            lock (syncRoot)
            {
                if (connectionCount > 0)
                {
                    connectionCount--;
                    Write("PROTOCOL disconnect " + connectionCount);
                }
            }
        }

        #endregion

        #region Communication services

        /// <inheritdoc/>
        public object[] ExecuteCommunicationService(string serviceId, params object[] arguments)
        {
            object[] args = arguments ?? new object[0];
            SimulatedDrive drive = GetTargetDrive();
            if (drive != null && !drive.Answering)
            {
                drive = null;
            }
            if (drive == null)
            {
                lock (syncRoot)
                {
                    if (connectionCount > 0 && !timeout)
                    {
                        timeout = true;
                        Write("PROTOCOL timeout True");
                    }
                }
            }
            DriveSecurity security = drive != null ? drive.Security : null;
            switch (serviceId)
            {
                case "GetSecuritySupport":
                    return security == null ? null : new object[] { security.Supported };
                case "GetSecurityChannelPolicy":
                    return security == null ? null : new object[] { ToState(security.IsChannelLocked(ChannelArgument(args, 0))) };
                case "SetSecurityChannelPolicy":
                    if (security == null || args.Length == 0 || !(args[0] is bool))
                    {
                        return new object[] { false };
                    }
                    security.SetChannelLocked(ChannelArgument(args, 1), (bool)args[0]);
                    return new object[] { true };
                case "GetAllChannelsUID":
                    return security == null ? null : new object[] { ChannelsOf(security) };
                case "GetSecurityUserPolicy":
                    return security == null ? null : new object[] { new CredentialRules(security.PasswordResetRequested, security.DefaultPasswordUsed) };
                case "SetSecurityUserPolicy":
                    CredentialRules rules = args.Length > 0 ? args[0] as CredentialRules : null;
                    if (security == null || rules == null)
                    {
                        return new object[] { false };
                    }
                    security.PasswordResetRequested = rules.PasswordResetRequested;
                    security.DefaultPasswordUsed = rules.DefaultPasswordUsed;
                    return new object[] { true };
                case "GetSecurityCETPolicy":
                    return security == null ? null : new object[] { new SecurityCETPolicyResult(security.ConnectionAllowed, security.LoginRequired) };
                case "TryHandshake":
                    if (security == null)
                    {
                        return new object[] { false, E_SECURITY_CODE.MODBUS_CODE_DRIVE_CONNECTION_ERROR };
                    }
                    return security.Handshake()
                        ? new object[] { true, E_SECURITY_CODE.SUCCESS }
                        : new object[] { false, E_SECURITY_CODE.CHALLENGE_CONNECTION_BAD_BCERT };
                case "TryRecallHandshake":
                    if (security == null)
                    {
                        return new object[] { false, E_SECURITY_CODE.MODBUS_CODE_DRIVE_CONNECTION_ERROR };
                    }
                    return security.HandshakeDone
                        ? new object[] { true, E_SECURITY_CODE.SUCCESS }
                        : new object[] { false, E_SECURITY_CODE.CHALLENGE_CONNECTION_BAD_BCERT };
                case "PasswordLogin":
                    if (security == null)
                    {
                        return new object[] { false, E_SECURITY_CODE.MODBUS_CODE_DRIVE_CONNECTION_ERROR };
                    }
                    return CodeResult(security.Login(TextArgument(args, 0), TextArgument(args, 1)));
                case "PasswordLoginChange":
                    if (security == null)
                    {
                        return new object[] { false, E_SECURITY_CODE.MODBUS_CODE_DRIVE_CONNECTION_ERROR };
                    }
                    return CodeResult(security.ChangePassword(TextArgument(args, 0), TextArgument(args, 1), TextArgument(args, 2)));
                case "PasswordLogout":
                    return new object[] { security != null && security.Logout(TextArgument(args, 0)) };
                case "RecordGoodbye":
                    return new object[] { security != null && security.Goodbye() };
                case "GetDevicesIdentification":
                    return DevicesIdentification();
                case "ReadParameter":
                    return ReadParameter(SlotDrive(TextArgument(args, 1), drive), TextArgument(args, 0));
                case "WriteParameter":
                    drive = SlotDrive(TextArgument(args, 2), drive);
                    return new object[] { drive != null && drive.WriteParameter(TextArgument(args, 0), TextArgument(args, 1)) };
                default:
                    return null;
            }
        }

        /// <summary>The drive of the slot given, when one is reachable with the working protocol; the target drive when no slot is given.</summary>
        private SimulatedDrive SlotDrive(string slot, SimulatedDrive targetDrive)
        {
            int slotNumber;
            if (!int.TryParse(slot, out slotNumber))
            {
                return targetDrive;
            }
            SimulatedDrive drive = drives.FindBySlot(slotNumber);
            string protocol = GetWorkingPhysicalProtocol();
            return drive != null && protocol != null && drive.IsReachableWith(protocol) ? drive : null;
        }

        /// <summary><c>{true, value}</c> when the drive holds the parameter, else <c>{false}</c>.</summary>
        private static object[] ReadParameter(SimulatedDrive drive, string parameterId)
        {
            string value;
            return drive != null && drive.TryReadParameter(parameterId, out value) ? new object[] { true, value } : new object[] { false };
        }

        /// <summary>
        /// The identity of each drive answering with the working protocol, as one string
        /// <c>&lt;Devices&gt;&lt;Device slot address type name version/&gt;…&lt;/Devices&gt;</c>; null when none answers.
        /// </summary>
        private object[] DevicesIdentification()
        {
            string protocol = GetWorkingPhysicalProtocol();
            IList<SimulatedDrive> answering = protocol == null ? new List<SimulatedDrive>() : drives.AnsweringWith(protocol);
            if (answering.Count == 0)
            {
                return null;
            }
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("Devices");
            document.AppendChild(root);
            foreach (SimulatedDrive drive in answering)
            {
                XmlElement device = document.CreateElement("Device");
                device.SetAttribute("slot", drive.Slot.ToString(System.Globalization.CultureInfo.InvariantCulture));
                device.SetAttribute("address", drive.Address.ToString(System.Globalization.CultureInfo.InvariantCulture));
                device.SetAttribute("type", drive.DeviceType);
                device.SetAttribute("name", drive.Name);
                device.SetAttribute("version", drive.Version);
                root.AppendChild(device);
            }
            return new object[] { document.OuterXml };
        }

        private static object[] CodeResult(DriveSecurityCode code)
        {
            switch (code)
            {
                case DriveSecurityCode.Success:
                    return new object[] { true, E_SECURITY_CODE.SUCCESS };
                case DriveSecurityCode.PasswordVerificationFailed:
                    return new object[] { false, E_SECURITY_CODE.MODBUS_CODE_SECURITY_PASSWORD_VERIFICATION_FAILED };
                case DriveSecurityCode.PasswordError:
                    return new object[] { false, E_SECURITY_CODE.MODBUS_CODE_SECURITY_PASSWORD_ERROR };
                default:
                    return new object[] { false, E_SECURITY_CODE.MODBUS_CODE_DRIVE_CONNECTION_ERROR };
            }
        }

        private static LoginCredentialInfo.SecurityState ToState(bool locked)
        {
            return locked ? LoginCredentialInfo.SecurityState.LOCKED : LoginCredentialInfo.SecurityState.UNLOCKED;
        }

        private static List<ChannelDetails> ChannelsOf(DriveSecurity security)
        {
            List<ChannelDetails> channels = new List<ChannelDetails>();
            foreach (DriveChannel channel in security.Channels)
            {
                channels.Add(new ChannelDetails(channel.SlotId, channel.Id));
            }
            return channels;
        }

        private static uint? ChannelArgument(object[] args, int index)
        {
            if (args.Length <= index || args[index] == null)
            {
                return null;
            }
            if (args[index] is uint)
            {
                return (uint)args[index];
            }
            if (args[index] is int)
            {
                return unchecked((uint)(int)args[index]);
            }
            return null;
        }

        /// <summary>Text of a string or SecureString argument; empty when absent.</summary>
        private static string TextArgument(object[] args, int index)
        {
            object value = args.Length > index ? args[index] : null;
            SecureString secure = value as SecureString;
            if (secure == null)
            {
                return value as string ?? string.Empty;
            }
            IntPtr buffer = Marshal.SecureStringToGlobalAllocUnicode(secure);
            try
            {
                return Marshal.PtrToStringUni(buffer) ?? string.Empty;
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(buffer);
            }
        }

        #endregion

        private string FindProtocol(string protocolId)
        {
            foreach (string protocol in protocols)
            {
                if (string.Equals(protocol, protocolId, StringComparison.OrdinalIgnoreCase))
                {
                    return protocol;
                }
            }
            return null;
        }

        private void Write(string line)
        {
            Kernel owner = kernel as Kernel;
            if (owner != null)
            {
                owner.WriteOutput(line);
            }
        }
    }
}
