/*
 * Manages certificate containers keyed by identifier and encrypts or decrypts certificate files,
 * treating them as private unless told otherwise. Initialize and RemoveContainer return uint
 * status codes.
 */
using System.Security.Cryptography.X509Certificates;
using ArchitectureLayer.Architecture.KernelConstants;


namespace RENLAVO.SysDev.System.SecureCommunication
{
    internal interface ICertificatePersistenceManager
    {
        uint Initialize(string identifier, string basePath);

        /// <summary>Removes the container corresponding to the provided identifier</summary>
        uint RemoveContainer(string identifier);

        void EncryptCertificateFile(string certFilePath, bool isPrivate = true);
        byte[] DecryptCertificateFile(string certFilePath, bool isPrivate = true);
    }
}
