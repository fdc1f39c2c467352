/*
 * Creates the ICertificateInfo that matches the certificate type given at construction, either
 * empty or filled from private and public certificate bytes. Any type other than BCert or X509
 * yields null.
 */
using System.Security.Cryptography.X509Certificates;
using ArchitectureLayer.SecureCommunication;

namespace RENLAVO.SysDev.System.SecureCommunication
{
    internal class CertificateInfoFactory
    {
        private readonly CertificateTypes _certificateType;

        public CertificateInfoFactory(CertificateTypes certificateType)
        {
            _certificateType = certificateType;
        }

        public ICertificateInfo GetCertificateInfo()
        {
            ICertificateInfo certificateInfo = null;
            if (_certificateType == CertificateTypes.BCert)
            {
                certificateInfo = new BCertCertificateInfo();
            }
            else if (_certificateType == CertificateTypes.X509)
            {
                // X509 info is built with the .crt extension in both overloads.
                certificateInfo = new X509CertificateInfo(".crt");
            }
            return certificateInfo;
        }

        public ICertificateInfo GetCertificateInfo(byte[] privateCertificate, byte[] publicCertificate)
        {
            ICertificateInfo certificateInfo = null;
            if (_certificateType == CertificateTypes.BCert)
            {
                certificateInfo = new BCertCertificateInfo(privateCertificate, publicCertificate);
            }
            else if (_certificateType == CertificateTypes.X509)
            {
                // Each byte array is parsed into an X509Certificate here, so bytes that the
                // X509Certificate constructor cannot parse fail at this point rather than later.
                certificateInfo = new X509CertificateInfo(new X509Certificate(privateCertificate),
                    new X509Certificate(publicCertificate), ".crt");
            }
            return certificateInfo;
        }
    }
}
