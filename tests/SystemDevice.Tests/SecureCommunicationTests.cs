/*
 * Tests the secure connect manager service against a simulated drive whose security state
 * SecuredDrive loads from an XML description. Dialog answers are queued in advance, so FullLogin
 * and password changes run with no user input. Run executes each command on a worker task with a
 * 30 s limit, so that a dialog loop that never ends fails the test instead of hanging it. The
 * tests cover login with the default password and its forced change, wrong or rule-breaking
 * passwords, connections allowed without login, and channel and user policy commands. They also
 * cover CertificatePersistenceManager encrypting stored certificate files, which finally blocks
 * remove again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using ArchitectureLayer.SecureCommunication;
using Devices.Simulation;
using GUILibraryInterfaces.DialogBox;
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
            // The private certificate first, then the public one; their lengths differ so the two
            // cannot be mixed up.
            byte[][] parts = { Bytes(300), Bytes(200) };
            using (BrickHost host = new BrickHost())
            {
                DriveSecurity security = SecuredDrive(host);
                // The answers follow the order of the dialogs FullLogin opens: a login with the
                // default password, the confirmation of the reset, then the new password.
                host.Functions.QueueDialogAnswer("CALLoginDialog", DialogBoxResult.Ok, "Admin", "Factory1");
                host.Functions.QueueDialogAnswer("CALPasswordResetConfirmDialog", DialogBoxResult.Yes);
                host.Functions.QueueDialogAnswer("CALModifyPasswordDialog", DialogBoxResult.Ok, "Admin", "Factory1", "N3wSecret");
                string bin = host.Kernel.GetFullAbsoluteBinPath("");
                // Index 0 and 1 are the certificate files; index i + 2 is the key file written for
                // index i, the "+" one for the private certificate.
                string[] files = new[] { Cert.PrivateCertFileName, Cert.PublicCertFileName, Cert.DtmIdentifier + "+.sek", Cert.DtmIdentifier + "-.sek" }
                    .Select(f => Path.Combine(bin, f)).ToArray();
                CertificatePersistenceManager store = new CertificatePersistenceManager();
                try
                {
                    // The test expects Initialize to return 1 when the key container is created.
                    Assert.Equal(1u, store.Initialize(Cert.DtmIdentifier, bin));
                    for (int i = 0; i < 2; i++)
                    {
                        File.WriteAllBytes(files[i], parts[i]);
                        // The second argument is true only for the private certificate at index 0.
                        store.EncryptCertificateFile(files[i], i == 0);
                        // The first bytes of the file, as many as the plain certificate has, must
                        // differ from the plain bytes; the key file beside it must be 256 bytes
                        // long.
                        Assert.NotEqual(parts[i], File.ReadAllBytes(files[i]).Take(parts[i].Length));
                        Assert.Equal(256, File.ReadAllBytes(files[i + 2]).Length);
                    }

                    // FullLogin reads the encrypted files back, and the next lines expect the
                    // decrypted bytes to be offered unchanged.
                    Assert.Equal(new object[] { true }, Run(host, "FullLogin"));

                    ICertificateInfo offered = host.Kernel.ElementsProvider.GetElement<CalSupportedSecuritySuitesInfo>("CalSupportedSecuritySuitesInfoInfo").CertificateInfo;
                    Assert.Equal(parts[0], offered.PrivateCertificateBytes);
                    Assert.Equal(parts[1], offered.PublicCertificateBytes);
                }
                finally
                {
                    // Runs even when an assertion fails, so no container or certificate file is
                    // left behind; another test expects to find no certificate files.
                    store.RemoveContainer(Cert.DtmIdentifier);
                    Array.ForEach(files, File.Delete);
                }
                Assert.Equal("Admin", security.LoggedUser);
                Assert.False(security.DefaultPasswordUsed);
                // The drive now accepts the new password, proving the change reached it.
                Assert.Equal(DriveSecurityCode.Success, security.Login("Admin", "N3wSecret"));

                Assert.Equal(new object[] { true }, Run(host, "SecureDisconnect"));
                // SecureDisconnect logs the user out and clears the handshake.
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
                // Only one login answer is queued, so the second prompt finds none.
                host.Functions.QueueDialogAnswer("CALLoginDialog", DialogBoxResult.Ok, "Admin", "wrong");

                // Asked again with the drive's refusal; nothing typed: cancelled
                Assert.Equal(new object[] { false }, Run(host, "FullLogin"));
                // The output line shows the dialog, the drive's refusal code and the result given
                // to the dialog.
                Assert.Contains("DIALOG CALLoginDialog MODBUS_CODE_SECURITY_PASSWORD_VERIFICATION_FAILED -> Cancel", host.Output);
                Assert.Null(security.LoggedUser);
                Assert.False(security.HandshakeDone);

                host.Functions.QueueDialogAnswer("CALLoginDialog", DialogBoxResult.Ok, "Admin", "Factory1");
                host.Functions.QueueDialogAnswer("CALPasswordResetConfirmDialog", DialogBoxResult.Yes);
                // The new password equals the old one, so the drive refuses it, the dialog is
                // cancelled and the login itself still succeeds.
                host.Functions.QueueDialogAnswer("CALModifyPasswordDialog", DialogBoxResult.Ok, "Admin", "Factory1", "Factory1");

                Assert.Equal(new object[] { true }, Run(host, "FullLogin"));
                Assert.Contains("DIALOG CALModifyPasswordDialog False MODBUS_CODE_SECURITY_PASSWORD_ERROR -> Cancel", host.Output);
                Assert.True(security.DefaultPasswordUsed);
                Assert.Equal(DriveSecurityCode.Success, security.Login("Admin", "Factory1"));
                // After the cancelled change the "do it later" dialog must still appear.
                Assert.Contains("DIALOG CALPasswordDoItLaterSafetyDialog", host.Output);
            }
        }

        [Fact]
        public void AConnectionAllowedWithoutLoginStaysAndNoStoredCertificateIsAFailure()
        {
            using (BrickHost host = new BrickHost())
            {
                DriveSecurity security = SecuredDrive(host);
                security.LoginRequired = false;

                Assert.Equal(new object[] { true }, Run(host, "FullLogin"));
                // The handshake is done although no user is logged in.
                Assert.True(security.HandshakeDone);
                Assert.Null(security.LoggedUser);

                // No certificate files: the service fails and no certificate is offered
                Assert.False((bool)host.Execute("CertificateManagerService", CertificateTypes.BCert)[0]);
                Assert.Null(host.Kernel.ElementsProvider.GetElement<CalSupportedSecuritySuitesInfo>("CalSupportedSecuritySuitesInfoInfo").CertificateInfo);
            }
        }

        [Fact]
        public void ACertificateStaysPlainWhenItsKeyFileIsNotWritten()
        {
            // A fresh folder for each run; the identifier is the folder's name, so the key file
            // path becomes folder\identifier+.sek.
            string folder = Path.Combine(Path.GetTempPath(), "SystemDeviceTests" + Guid.NewGuid().ToString("N"));
            string identifier = Path.GetFileName(folder);
            string certificate = Path.Combine(folder, "Test.cert");
            byte[] plain = Bytes(100);
            CertificatePersistenceManager store = new CertificatePersistenceManager();
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(certificate, plain);
            try
            {
                // Not initialized: no key container
                store.EncryptCertificateFile(certificate);
                Assert.Equal(plain, File.ReadAllBytes(certificate));

                // The key file cannot be written
                Assert.Equal(1u, store.Initialize(identifier, folder));
                // A directory with the key file's name makes writing the key fail, which must
                // throw and leave the certificate plain.
                Directory.CreateDirectory(Path.Combine(folder, identifier + "+.sek"));
                Assert.Throws<UnauthorizedAccessException>(() => store.EncryptCertificateFile(certificate));
                Assert.Equal(plain, File.ReadAllBytes(certificate));
            }
            finally
            {
                store.RemoveContainer(identifier);
                Directory.Delete(folder, true);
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
                    // Each policy command answers true while the drive's security is locked and
                    // requires a login.
                    Assert.Equal(new object[] { true }, Run(host, command));
                }
                // With INT1's policy off no secure connection is required any more, so FullLogin
                // succeeds without logging in a user.
                Assert.Equal(new object[] { true }, Run(host, "SetSecureChannelPolicy", false, SlotId.INT1_SLOT_ID));
                Assert.Equal(new object[] { false }, Run(host, "CheckSecureConnectionRequired"));
                Assert.Equal(new object[] { true }, Run(host, "FullLogin"));
                Assert.Null(security.LoggedUser);

                // The channel ids come from the Channel elements of the drive description.
                Assert.Equal(new uint[] { 17, 18 }, ((List<ChannelDetails>)Run(host, "GetAllChannelUid")[0]).Select(c => c.ChannelUid));
                // INT2 maps to slot 1, channel 17 (locked), and INT3 maps to slot 2, channel 18
                // (unlocked); turning INT2 off therefore unlocks channel 17.
                Assert.Equal(new object[] { LoginCredentialInfo.SecurityState.LOCKED }, Run(host, "GetSecureChannelPolicy", SlotId.INT2_SILOT_ID));
                Assert.Equal(new object[] { LoginCredentialInfo.SecurityState.UNLOCKED }, Run(host, "GetSecureChannelPolicy", SlotId.INT3_SILOT_ID));
                Assert.Equal(new object[] { true }, Run(host, "SetSecureChannelPolicy", false, SlotId.INT2_SILOT_ID));
                Assert.False(security.IsChannelLocked(17));
                Assert.Equal(new object[] { true }, Run(host, "SetSecureUserPolicy", new CredentialRules(true, false), SlotId.INT1_SLOT_ID));
                // The first argument given to CredentialRules is read back as
                // PasswordResetRequested.
                Assert.True(((CredentialRules)Run(host, "GetSecureUserPolicy")[0]).PasswordResetRequested);
                // An unknown command answers null.
                Assert.Null(Run(host, "NoSuchCommand"));
            }
        }

        /// <summary>Runs a command of the secure connect manager; fails instead of hanging when a dialog loop never ends.</summary>
        private static object[] Run(BrickHost host, params object[] arguments)
        {
            // Run on a worker task, so the wait below can give up after 30 s instead of blocking
            // the test.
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
            // Removes every other drive, so the secured drive is the only one and sits at index 0.
            protocols.Drives.Clear();
            protocols.Drives.Load(document.DocumentElement);
            // The first physical protocol in the list becomes the working one.
            Assert.True(protocols.SetWorkingPhysicalProtocol(protocols.GetPhysicalProtocolsList().First()));
            return protocols.Drives.Drives[0].Security;
        }

        /// <summary>Certificate bytes; the last one not 0 (the persistence manager trims trailing zeros).</summary>
        private static byte[] Bytes(int length)
        {
            byte[] bytes = new byte[length];
            // Seeded with the length, so each length gives the same bytes on every run.
            new Random(length).NextBytes(bytes);
            bytes[length - 1] = 0x5A;
            return bytes;
        }
    }
}
