namespace RENLAVO.SysDev.System.SecureCommunication
{
    public enum WriteContext
    {
        /// <summary>
        /// CertFile is 0, which makes it the default WriteContext, the unencrypted case.
        /// </summary>
        CertFile,   // since the certificate is of public key, the target file is
                    // the public one (.cer file) and file is been written in plain text (unencrypted)

        KeyFile     // the target file is the priave key (.pvk or .pfx) and it's been
                    // encrypted with a symetric key that is been encrypted with the remote's public key
    }
}
