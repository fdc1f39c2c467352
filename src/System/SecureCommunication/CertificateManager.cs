/*
 * Loads a device's private and public certificates from encrypted files next to the kernel
 * binaries and returns them in an ICertificateInfo. DoExecute optionally takes the certificate
 * type. InitializeContainers then sets the base path, creates the persistence manager and an empty
 * certificate info for that type, and initializes the manager with the identifier. After that,
 * both files are decrypted in turn. Derived classes must set the identifier and the file names
 * first, or nothing is loaded.
 */
using System;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;
using ArchitectureLayer.SecureCommunication;

namespace RENLAVO.SysDev.System.SecureCommunication
{
    [DefaultServiceAttribute(true)]
    public class CertificateManagerService : SynchronousService
    {
        private IDeviceBrick _ownerDeviceBrick;
        private const string _ServiceID = "CertificateManagerService";
        private ICertificateInfo _certificateInfo;

        private ICertificatePersistenceManager _certificateManager;
        private CertificateTypes _certificateType;

        //To be initialized by derived classes.
        protected string _dtmIdentifier = string.Empty;
        protected string _privateCertFileName = string.Empty;
        protected string _publicCertFileName = string.Empty;

        private string _baseFilePath = string.Empty;

        public CertificateManagerService(IArchitectureElement serviceOwner) : base(_ServiceID, (IServiceOwner)serviceOwner)
        {
            _ownerDeviceBrick = serviceOwner as IDeviceBrick;
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            if (arguments != null && arguments.Length > 0)
            {
                //Only CertificateTypes of type X509 or BCert are valid.
                if (Enum.IsDefined(typeof(CertificateTypes), arguments[0]))
                {
                    // An undefined value leaves the type set by an earlier call, or the enum
                    // default on the first call.
                    _certificateType = (CertificateTypes)arguments[0];
                }
            }

            bool success = InitializeContainers();

            if (success && _certificateManager != null && !string.IsNullOrEmpty(_baseFilePath) && _certificateInfo != null)
            {
                // The true/false flag selects the private or the public key file used to decrypt
                // each certificate.
                byte[] privCertBytes = _certificateManager.DecryptCertificateFile(global::System.IO.Path.Combine(_baseFilePath, _privateCertFileName), true);
                _certificateInfo.PrivateCertificateBytes = privCertBytes;

                byte[] pubCertBytes = _certificateManager.DecryptCertificateFile(global::System.IO.Path.Combine(_baseFilePath, _publicCertFileName), false);
                _certificateInfo.PublicCertificateBytes = pubCertBytes;

                // a missing key or certificate file gives no bytes
                success = privCertBytes != null && pubCertBytes != null;
            }
            else
            {
                success = false;
            }
            // The certificate info is returned even on failure, so callers must check the flag
            // before using its bytes.
            return new object[] { success, _certificateInfo };
        }

        private bool InitializeContainers()
        {
            bool success = false;
            if (!string.IsNullOrEmpty(_dtmIdentifier))
            { 
                // With a null kernel this gives a lone backslash, which the next line cuts to an
                // empty path, and DoExecute then reports failure. Otherwise the added backslash is
                // simply removed again.
                string kernelExecutableAbsolutePath = kernel?.GetFullAbsoluteBinPath("") + "\\";

                _baseFilePath = kernelExecutableAbsolutePath.Substring(0, kernelExecutableAbsolutePath.Length - 1);

                _certificateManager = new CertificatePersistenceManager();

                CertificateInfoFactory certFactory = new CertificateInfoFactory(_certificateType);

                _certificateInfo = certFactory.GetCertificateInfo();

                success = Convert.ToBoolean(_certificateManager.Initialize(_dtmIdentifier, _baseFilePath));
            }
            return success;
        }
    }
}
