namespace RENLAVO.SysDev.System.SecureCommunication
{
    public enum ReadContext
    {
        /// <summary>
        /// Cipher is 0, which makes it the default value of ReadContext.
        /// </summary>
        Cipher,     // whether decrypting the symetric key
        Decipher    // whether decrypting the a message using the decrypted symetric key
    }
}
