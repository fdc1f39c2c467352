// Stand-in for the host framework's secure-communication data (ArchitectureLayer.SecureCommunication): the channels of a
// secured device, its connection policy, the cipher suites and the certificate or client id offered at the handshake.
using System;
using System.Security.Cryptography.X509Certificates;

namespace ArchitectureLayer.SecureCommunication
{
    /// <summary>
    /// A secured channel of the device, as answered by the communication service GetAllChannelsUID.
    /// </summary>
    public class ChannelDetails
    {
        /// <summary>Creates the details of a channel in a slot.</summary>
        public ChannelDetails(string slotId, uint channelUid)
        {
            SlotId = slotId;
            ChannelUid = channelUid;
        }

        /// <summary>Slot number as text ("0", "1", "2").</summary>
        public string SlotId { get; set; }

        /// <summary>Unique id of the channel.</summary>
        public uint ChannelUid { get; set; }
    }

    /// <summary>
    /// Connection policy of the device (communication service GetSecurityCETPolicy); null members are unknown.
    /// </summary>
    public class SecurityCETPolicyResult
    {
        /// <summary>Creates a policy with the given answers.</summary>
        public SecurityCETPolicyResult(bool? connectionAllowed, bool? loginRequired)
        {
            ConnectionAllowed = connectionAllowed;
            LoginRequired = loginRequired;
        }

        /// <summary>Whether the device accepts the connection.</summary>
        public bool? ConnectionAllowed { get; set; }

        /// <summary>Whether the device requires a login.</summary>
        public bool? LoginRequired { get; set; }
    }

    /// <summary>
    /// Cipher suites offered at the handshake, as two byte lists (data types 1 and 8).
    /// </summary>
    public class CipherSuiteInfo
    {
        /// <summary>Creates the suites from both lists (either may be null).</summary>
        public CipherSuiteInfo(byte[] cipherSuitesType1, byte[] cipherSuitesType8)
        {
        }

        internal static byte[] Copy(byte[] bytes)
        {
            return bytes == null ? null : (byte[])bytes.Clone();
        }
    }

    /// <summary>
    /// What the tool offers at the handshake: cipher suites and certificate (registered as "CalSupportedSecuritySuitesInfoInfo").
    /// </summary>
    public class CalSupportedSecuritySuitesInfo
    {
        /// <summary>Keeps the certificate (the suites and the certificate may be null).</summary>
        public CalSupportedSecuritySuitesInfo(CipherSuiteInfo cipherSuites, ICertificateInfo certificateInfo)
        {
            CertificateInfo = certificateInfo;
        }

        /// <summary>Certificate or client id offered.</summary>
        public ICertificateInfo CertificateInfo { get; private set; }
    }

    /// <summary>
    /// Kinds of certificate the tool can hold.
    /// </summary>
    public enum CertificateTypes
    {
        BCert,
        X509
    }

    /// <summary>
    /// A certificate as its private and public parts.
    /// </summary>
    public interface ICertificateInfo
    {
        /// <summary>Private part.</summary>
        byte[] PrivateCertificateBytes { get; set; }

        /// <summary>Public part.</summary>
        byte[] PublicCertificateBytes { get; set; }
    }

    /// <summary>
    /// Common storage of the certificate kinds.
    /// </summary>
    public abstract class CertificateInfoBase : ICertificateInfo
    {
        /// <summary>Creates an empty certificate.</summary>
        protected CertificateInfoBase()
        {
        }

        /// <summary>Creates a certificate from copies of its parts.</summary>
        protected CertificateInfoBase(byte[] privateCertificateBytes, byte[] publicCertificateBytes)
        {
            PrivateCertificateBytes = CipherSuiteInfo.Copy(privateCertificateBytes);
            PublicCertificateBytes = CipherSuiteInfo.Copy(publicCertificateBytes);
        }

        /// <summary>Private part.</summary>
        public byte[] PrivateCertificateBytes { get; set; }

        /// <summary>Public part.</summary>
        public byte[] PublicCertificateBytes { get; set; }
    }

    /// <summary>
    /// A BCert certificate.
    /// </summary>
    public class BCertCertificateInfo : CertificateInfoBase
    {
        /// <summary>Creates an empty certificate, filled later.</summary>
        public BCertCertificateInfo()
        {
        }

        /// <summary>Creates a certificate from its parts.</summary>
        public BCertCertificateInfo(byte[] privateCertificateBytes, byte[] publicCertificateBytes)
            : base(privateCertificateBytes, publicCertificateBytes)
        {
        }
    }

    /// <summary>
    /// A client id given instead of a certificate.
    /// </summary>
    public class GenericClientIdInfo : CertificateInfoBase
    {
        /// <summary>Creates a client id from its parts.</summary>
        public GenericClientIdInfo(byte[] privateCertificateBytes, byte[] publicCertificateBytes)
            : base(privateCertificateBytes, publicCertificateBytes)
        {
        }
    }

    /// <summary>
    /// An X.509 certificate.
    /// </summary>
    public class X509CertificateInfo : CertificateInfoBase
    {
        /// <summary>Creates an empty certificate stored in files with the given extension.</summary>
        public X509CertificateInfo(string fileExtension)
        {
        }

        /// <summary>Creates a certificate from its two X.509 parts.</summary>
        public X509CertificateInfo(X509Certificate privateCertificate, X509Certificate publicCertificate, string fileExtension)
            : base(RawData(privateCertificate), RawData(publicCertificate))
        {
        }

        private static byte[] RawData(X509Certificate certificate)
        {
            if (certificate == null)
            {
                return null;
            }
            try
            {
                return certificate.GetRawCertData();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
