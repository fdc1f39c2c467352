using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using ArchitectureLayer.SecureCommunication;
using Devices.Simulation;
using GUILibraryInterfaces.DialogBox;
using Microsoft.Win32;
using ProtocolsManager.Protocols;
using RENLAVO.SysDev.System.SecureCommunication;
using Tools.CyberSecurity;
using Xunit;
using Cert = RENLAVO.SysDev.System.SecureCommunication.SystemDeviceCertificateManagerService;

namespace SystemDevice.Tests
{
    /// <summary>Secure connection, login, password change and certificates, against the test's own secured drive.</summary>
    public class SecureCommunicationTests
    {
        [Fact]
        public void FullLoginChangesTheDefaultPasswordAndOffersTheStoredCertificate()
        {
            byte[][] parts = { Bytes(300), Bytes(200) };
            using (BrickHost host = new BrickHost())
            {
                DriveSecurity security = SecuredDrive(host);
                User user = new User(host);
                user.At("CALLoginDialog", () => user.Type("Admin", "Factory1", null));
                user.At("CALModifyPasswordDialog", () => user.Type(null, null, "N3wSecret"));
                user.Answer("CALPasswordResetConfirmDialog", DialogBoxResult.Yes);
                string bin = host.Kernel.GetFullAbsoluteBinPath("");
                string[] files = new[] { Cert.PrivateCertFileName, Cert.PublicCertFileName, Cert.DtmIdentifier + "+.sek", Cert.DtmIdentifier + "-.sek" }
                    .Select(f => Path.Combine(bin, f)).ToArray();
                CertificatePersistenceManager store = new CertificatePersistenceManager();
                bool guidAdded = AddMachineGuidIfMissing();
                try
                {
                    Assert.Equal(1u, store.Initialize(Cert.DtmIdentifier, bin));
                    for (int i = 0; i < 2; i++)
                    {
                        File.WriteAllBytes(files[i], parts[i]);
                        store.EncryptCertificateFile(files[i], i == 0);
                        Assert.NotEqual(parts[i], File.ReadAllBytes(files[i]).Take(parts[i].Length));
                        Assert.Equal(128, File.ReadAllBytes(files[i + 2]).Length);
                    }

                    Assert.Equal(new object[] { true }, Run(host, "FullLogin"));

                    ICertificateInfo offered = host.Kernel.ElementsProvider.GetElement<CalSupportedSecuritySuitesInfo>("CalSupportedSecuritySuitesInfoInfo").CertificateInfo;
                    Assert.Equal(parts[0], offered.PrivateCertificateBytes);
                    Assert.Equal(parts[1], offered.PublicCertificateBytes);
                }
                finally
                {
                    store.RemoveContainer(Cert.DtmIdentifier);
                    Array.ForEach(files, File.Delete);
                    if (guidAdded)
                    {
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CryptographyKey, true))
                        {
                            key.DeleteValue("MachineGuid");
                        }
                    }
                }
                Assert.Equal("Admin", security.LoggedUser);
                Assert.False(security.DefaultPasswordUsed);
                Assert.Equal(DriveSecurityCode.Success, security.Login("Admin", "N3wSecret"));

                Assert.Equal(new object[] { true }, Run(host, "SecureDisconnect"));
                Assert.Null(security.LoggedUser);
                Assert.False(security.HandshakeDone);
            }
        }

        [Fact]
        public void AWrongPasswordIsRefusedAndANewPasswordBreakingTheRulesIsNotTaken()
        {
            using (BrickHost host = new BrickHost())
            {
                DriveSecurity security = SecuredDrive(host);
                User user = new User(host);
                user.At("CALLoginDialog", () => { user.Type("Admin", "wrong", null); user.Answer("CALLoginDialog", DialogBoxResult.Cancel); });
                user.At("CALLoginDialog", user.ReadError);

                Assert.Equal(new object[] { false }, Run(host, "FullLogin"));
                Assert.Equal(new[] { "MODBUS_CODE_SECURITY_PASSWORD_VERIFICATION_FAILED" }, user.Errors);
                Assert.Null(security.LoggedUser);
                Assert.False(security.HandshakeDone);

                user.Answer("CALLoginDialog", DialogBoxResult.Ok);
                user.At("CALLoginDialog", () => user.Type("Admin", "Factory1", null));
                user.Answer("CALPasswordResetConfirmDialog", DialogBoxResult.Yes);
                user.At("CALModifyPasswordDialog", () => { user.Type(null, null, "Factory1"); user.Answer("CALModifyPasswordDialog", DialogBoxResult.Cancel); });
                user.At("CALModifyPasswordDialog", user.ReadError);

                Assert.Equal(new object[] { true }, Run(host, "FullLogin"));
                Assert.Equal("MODBUS_CODE_SECURITY_PASSWORD_ERROR", user.Errors.Last());
                Assert.True(security.DefaultPasswordUsed);
                Assert.Equal(DriveSecurityCode.Success, security.Login("Admin", "Factory1"));
                Assert.Contains("DIALOG CALPasswordDoItLaterSafetyDialog", host.Output);
            }
        }

        [Fact]
        public void PolicyCommandsAnswerFromTheDriveAndAddressTheChannelOfEachSlot()
        {
            using (BrickHost host = new BrickHost())
            {
                DriveSecurity security = SecuredDrive(host);
                foreach (string command in new[] { "CheckSecureConnectionRequired", "LoginRequired", "ConnectionAllowed", "JustConnect", "RetryConnectLogin" })
                {
                    Assert.Equal(new object[] { true }, Run(host, command));
                }
                Assert.Equal(new object[] { true }, Run(host, "SetSecureChannelPolicy", false, SlotId.INT1_SLOT_ID));
                Assert.Equal(new object[] { false }, Run(host, "CheckSecureConnectionRequired"));
                Assert.Equal(new object[] { true }, Run(host, "FullLogin"));
                Assert.Null(security.LoggedUser);

                Assert.Equal(new uint[] { 17, 18 }, ((List<ChannelDetails>)Run(host, "GetAllChannelUid")[0]).Select(c => c.ChannelUid));
                Assert.Equal(new object[] { LoginCredentialInfo.SecurityState.LOCKED }, Run(host, "GetSecureChannelPolicy", SlotId.INT2_SILOT_ID));
                Assert.Equal(new object[] { LoginCredentialInfo.SecurityState.UNLOCKED }, Run(host, "GetSecureChannelPolicy", SlotId.INT3_SILOT_ID));
                Assert.Equal(new object[] { true }, Run(host, "SetSecureChannelPolicy", false, SlotId.INT2_SILOT_ID));
                Assert.False(security.IsChannelLocked(17));
                Assert.Equal(new object[] { true }, Run(host, "SetSecureUserPolicy", new CredentialRules(true, false), SlotId.INT1_SLOT_ID));
                Assert.True(((CredentialRules)Run(host, "GetSecureUserPolicy")[0]).PasswordResetRequested);
                Assert.Null(Run(host, "NoSuchCommand"));
            }
        }

        private const string CryptographyKey = @"SOFTWARE\Microsoft\Cryptography";

        /// <summary>Runs a command of the secure connect manager; fails instead of hanging when a dialog loop never ends.</summary>
        private static object[] Run(BrickHost host, params object[] arguments)
        {
            Task<object[]> task = Task.Run(() => host.Execute("SecureConnectManagerService", arguments));
            Assert.True(task.Wait(TimeSpan.FromSeconds(30)), arguments[0] + " did not end");
            return task.Result;
        }

        /// <summary>Puts a secured drive alone behind the protocols manager, with a working protocol.</summary>
        private static DriveSecurity SecuredDrive(BrickHost host)
        {
            ProtocolsManagerBrick protocols = host.Protocols;
            XmlDocument document = new XmlDocument();
            document.LoadXml("<Drives><Drive slot='0' address='1' type='RD100' name='Secured'><Security supported='true' locked='true' login='Admin' "
                + "password='Factory1' defaultPasswordUsed='true' loginRequired='true'><Channel id='17' slot='1' locked='true'/>"
                + "<Channel id='18' slot='2' locked='false'/></Security></Drive></Drives>");
            protocols.Drives.Clear();
            protocols.Drives.Load(document.DocumentElement);
            Assert.True(protocols.SetWorkingPhysicalProtocol(protocols.GetPhysicalProtocolsList().First()));
            return protocols.Drives.Drives[0].Security;
        }

        /// <summary>Certificate bytes; the last one not 0 (the persistence manager trims trailing zeros).</summary>
        private static byte[] Bytes(int length)
        {
            byte[] bytes = new byte[length];
            new Random(length).NextBytes(bytes);
            bytes[length - 1] = 0x5A;
            return bytes;
        }

        /// <summary>Gives the machine the GUID Windows always has and Mono's registry may lack; true when it was added.</summary>
        private static bool AddMachineGuidIfMissing()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CryptographyKey))
            {
                if (key != null && key.GetValue("MachineGuid") != null)
                {
                    return false;
                }
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(CryptographyKey))
            {
                key.SetValue("MachineGuid", Guid.NewGuid().ToString());
            }
            return true;
        }

        /// <summary>
        /// The user at the dialog boxes: on each DIALOG line (written before the box answers) does what was queued for that box:
        /// type credentials, read the error shown, choose the next answer.
        /// </summary>
        private sealed class User : TextWriter
        {
            private readonly BrickHost host;
            private readonly TextWriter screen;
            private readonly Dictionary<string, Queue<Action>> actions = new Dictionary<string, Queue<Action>>();

            public User(BrickHost host)
            {
                this.host = host;
                screen = host.Kernel.Output;
                host.Kernel.Output = this;
            }

            public List<string> Errors { get; } = new List<string>();

            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }

            public void At(string dialogId, Action action)
            {
                Queue<Action> queue;
                if (!actions.TryGetValue(dialogId, out queue))
                {
                    actions[dialogId] = queue = new Queue<Action>();
                }
                queue.Enqueue(action);
            }

            public void Answer(string dialogId, DialogBoxResult answer)
            {
                host.Functions.SetDialogAnswer(dialogId, answer);
            }

            public void Type(string loginId, string password, string newPassword)
            {
                LoginCredentialInfo credentials = Credentials();
                credentials.LoginId = loginId ?? credentials.LoginId;
                credentials.Password = password != null ? Secure(password) : credentials.Password;
                credentials.NewPassword = newPassword != null ? Secure(newPassword) : credentials.NewPassword;
            }

            public void ReadError()
            {
                Errors.Add(Credentials().ErrorDescription);
            }

            public override void WriteLine(string value)
            {
                screen.WriteLine(value);
                string[] words = (value ?? string.Empty).Split(' ');
                Queue<Action> queue;
                if (words[0] == "DIALOG" && words.Length > 1 && actions.TryGetValue(words[1], out queue) && queue.Count > 0)
                {
                    queue.Dequeue()();
                }
            }

            private LoginCredentialInfo Credentials()
            {
                return host.Kernel.ElementsProvider.GetElement<LoginCredentialInfoCollection>("CALLoginCredentials").GetLoginCredentialInfo(SlotId.Service);
            }

            private static SecureString Secure(string text)
            {
                SecureString secure = new SecureString();
                Array.ForEach(text.ToCharArray(), secure.AppendChar);
                return secure;
            }
        }
    }
}
