using ArchitectureLayer.Architecture;

namespace RENLAVO.SysDev.System.SecureCommunication
{
    /// <summary>
    /// The system device's certificate manager: the certificate files, kept encrypted in the binaries folder, and the
    /// identifier naming their key container and key files (SystemDevice+.sek for the private part, SystemDevice-.sek for the public one).
    /// </summary>
    public class SystemDeviceCertificateManagerService : CertificateManagerService
    {
        /// <summary>Identifier of the key container and of the key files.</summary>
        public const string DtmIdentifier = "SystemDevice";

        /// <summary>File of the private part of the certificate, in the binaries folder.</summary>
        public const string PrivateCertFileName = "SystemDevicePrivate.cert";

        /// <summary>File of the public part of the certificate, in the binaries folder.</summary>
        public const string PublicCertFileName = "SystemDevicePublic.cert";

        /// <summary>
        /// These inherited fields are assigned only after the base constructor has run. Anything
        /// the base constructor itself does cannot see the system device names yet.
        /// </summary>
        public SystemDeviceCertificateManagerService(IArchitectureElement serviceOwner) : base(serviceOwner)
        {
            _dtmIdentifier = DtmIdentifier;
            _privateCertFileName = PrivateCertFileName;
            _publicCertFileName = PublicCertFileName;
        }
    }
}
