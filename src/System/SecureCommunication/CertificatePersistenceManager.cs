/*
 * Protects certificate files on disk with two layers. The file contents are encrypted with a
 * symmetric key, and that key is encrypted with an asymmetric key held in a container named after
 * the machine GUID plus an identifier; the encrypted key is stored as a .sek file in the base
 * path. Initialize must run before encrypting or decrypting, because it sets the base path,
 * identifier and container name that the other methods read. The two key files per identifier are
 * told apart by a + suffix for the private certificate and a - suffix for the public one.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.System.SecureCommunication
{
    [ComVisible(true)]
    public class CertificatePersistenceManager : ICertificatePersistenceManager
    {
        private string _containerName = string.Empty;
        private string _identifier = string.Empty;
        private readonly KeySize _keySize;
        private string _appBasePath;
        private string _keyFileName = string.Empty;
        private const string KeyFileExt = ".sek";
        private uint _isKeyContainerInitialized;
        private AsymmetricCryptoServiceProvider _cryptoServiceProvider;

        public CertificatePersistenceManager()
        {
            _keySize = KeySize.Key2048;
        }

        public CertificatePersistenceManager(KeySize keySize)
        {
            _keySize = keySize;
        }

        /// <summary>
        /// Reads the Windows MachineGuid value. Any exception yields an empty string, which makes
        /// container naming fail.
        /// </summary>
        private string GetMachineUUID()
        {
            string pathToKey = @"SOFTWARE\Microsoft\Cryptography";
            string machineUUID = string.Empty;
            try
            {
                machineUUID = RegistryWow6432.GetRegKey(RegHive.HkeyLocalMachine, pathToKey, "MachineGuid");
            }
            catch (global::System.Security.SecurityException)
            {
                // The user does not have the permissions required to read from the registry key.
            }
            catch (Exception)
            {
                // Another exception occured.
            }

            return machineUUID;
        }

        public uint Initialize(string identifier, string basePath)
        {
            // Returns 1 or 0 instead of bool; it is 1 only when a container name could be built.
            uint success = 0u;

            _appBasePath = basePath;

            if(BuildContainerName(identifier))
            {
                success = 1u;
            }

            return success;
        }

        // For each DTM instance build a new container name.
        private bool BuildContainerName(string identifier)
        {
            bool success = false;

            // The identifier is stored even when no GUID is read; in that case _containerName
            // keeps its earlier value.
            _identifier = identifier;
            string uuid = GetMachineUUID()?.ToUpper();
            if (!string.IsNullOrEmpty(uuid))
            {    
                // The GUID is upper-cased, so its case in the registry does not change the name.
                // With identifier Dtm1, the name is the GUID followed directly by Dtm1, with no
                // separator.
                _containerName = uuid + identifier;
                success = true;
            }
            return success;
        }

        public uint RemoveContainer(string identifier)
        {
            uint success = 0u;

            // Rebuilds the container name from the machine GUID and the given identifier, so a
            // container can be removed without a prior Initialize.
            BuildContainerName(identifier);
            if (!string.IsNullOrEmpty(_containerName))
            {
                AsymmetricCryptoServiceProvider csp = new AsymmetricCryptoServiceProvider(_keySize);

                if(csp.DeleteKeyContainer(new object[] { _containerName, CryptoKeyRights.GenericAll}))
                {
                    success = 1u;
                }
            }
            return success;
        }

        public void EncryptCertificateFile(string certFilePath, bool isPrivate = true)
        {
            if (isPrivate)
            {
                // Example: identifier Dtm1 gives key file Dtm1+.sek for a private certificate and
                // Dtm1-.sek for a public one.
                _keyFileName = _identifier + "+";
            }
            else
            {
                _keyFileName = _identifier + "-";
            }

            // A missing certificate file leaves everything untouched, and no error is reported.
            if (File.Exists(certFilePath))
            {
                byte[] certContents = ReadFile(certFilePath);

                SymmetricCryptoServiceProvider csp = new SymmetricCryptoServiceProvider();

                // Encrypting also stores the key the strategy derived, which GetKeyBytes returns
                // on the next line.
                byte[] cipherTextBytes = csp.DoEncryption(certContents);

                byte[] keyBytes = csp.GetKeyBytes();

                // the certificate is overwritten only once its key file is written
                if (keyBytes != null && EncryptKeyFile(_keyFileName, keyBytes))
                {
                    WriteFile(certFilePath, cipherTextBytes,WriteContext.CertFile);
                }
            }
        }

        //Returns the decrypted certificate
        public byte[] DecryptCertificateFile(string certFilePath, bool isPrivate = true)
        {
            byte[] decryptedCertContents = null;

            if (isPrivate)
            {
                _keyFileName = _identifier + "+";
            }
            else
            {
                _keyFileName = _identifier + "-";
            }

            string encryptedKeyFileName = _keyFileName + KeyFileExt;

            // {1} Decrypt the key file
            string encryptedKeyFilePath = Path.Combine(_appBasePath, encryptedKeyFileName);
            // This is null when there is no container name or no key file; the certificate is then
            // not read, and null is returned.
            byte[] keyBytes = DecryptKeyFile(encryptedKeyFilePath);

            // {2} Decrypt the Certificate file
            if (keyBytes != null)
            {
                if (File.Exists(certFilePath))
                {
                    SymmetricCryptoServiceProvider csp = new SymmetricCryptoServiceProvider();
                    byte[] cipherCertBytes = ReadFile(certFilePath);
                    byte[] plainCertBytes = csp.DoDecryption(cipherCertBytes, keyBytes);

                    // Trailing zero bytes left by decryption are cut off. For plain bytes {7, 3,
                    // 0, 0}, the last nonzero index is 1, so size is 2. An all-zero result gives
                    // -1 + 1 = 0 and an empty array.
                    int size = Array.FindLastIndex(plainCertBytes, i => i > 0) + 1;

                    decryptedCertContents = new byte[size];

                    Array.Copy(plainCertBytes, decryptedCertContents, size);

                    return decryptedCertContents;
                }
            }
            return decryptedCertContents;
        }

        private bool EncryptKeyFile(string keyFileName, byte[] keyBytes)
        {
            if (string.IsNullOrEmpty(_containerName))
            {
                return false;
            }

            AsymmetricCryptoServiceProvider csp = new AsymmetricCryptoServiceProvider(_keySize);
            // Encrypting opens the container with GenericAll, while DecryptKeyFile asks only for
            // GenericRead.
            csp.Initialize(new object[] { _containerName, CryptoKeyRights.GenericAll });

            byte[] encryptedKey = csp.DoEncryption(keyBytes);

            // The key file is written only if the base directory exists. Returning false otherwise
            // keeps EncryptCertificateFile from overwriting the certificate.
            if (encryptedKey != null && Directory.Exists(_appBasePath))
            {
                string keyFileFullName = keyFileName + KeyFileExt;
                string keyFilePath = Path.Combine(_appBasePath, keyFileFullName);

                WriteFile(keyFilePath, encryptedKey,WriteContext.KeyFile);
                return true;
            }
            return false;
        }

        private byte[] DecryptKeyFile(string keyFilePath)
        {
            byte[] decryptedKey = null;

            if (string.IsNullOrEmpty(_containerName))
            {
                return decryptedKey;
            }

            if (File.Exists(keyFilePath))
            {
                byte[] encryptedKeyBytes = ReadFile(keyFilePath);

                AsymmetricCryptoServiceProvider csp = new AsymmetricCryptoServiceProvider(_keySize);
                csp.Initialize(new object[] { _containerName, CryptoKeyRights.GenericRead });

                decryptedKey = csp.DoDecryption(encryptedKeyBytes);
            }

            return decryptedKey;
        }

        private byte[] ReadFile(string filePath)
        {
            byte[] contents = null;
            if(File.Exists(filePath))
            {
                contents = File.ReadAllBytes(filePath);
            }
            return contents;
        }

        private void WriteFile(string filePath, byte [] bytesToWrite, WriteContext writeContext)
        {
            if (bytesToWrite != null)
            {
                switch (writeContext)
                {
                    case WriteContext.CertFile: 
                        // Certificate files are only overwritten in place, never created, whereas
                        // key files are created or replaced.
                        if (File.Exists(filePath))
                        {
                            File.WriteAllBytes(filePath, bytesToWrite);
                        }
                        break;
                    case WriteContext.KeyFile:
                        File.WriteAllBytes(filePath, bytesToWrite);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
