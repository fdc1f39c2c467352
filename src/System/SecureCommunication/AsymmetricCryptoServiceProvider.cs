/*
 * Forwards asymmetric key-container setup, key-container deletion, encryption and decryption to a
 * single strategy fixed at construction. That strategy is RSA unless another one is injected. The
 * argument arrays are passed through untouched; in this code the callers put the container name
 * and the key rights in them.
 */
using RENLAVO.SysDev.System.SecureCommunication.AsymmetricStrategies;

namespace RENLAVO.SysDev.System.SecureCommunication
{
    public class AsymmetricCryptoServiceProvider
    {
        private readonly IAsymmetricCryptoStrategy _cryptoStrategy;

        public AsymmetricCryptoServiceProvider(KeySize keySize = KeySize.Key2048)
        {
            // The KeySize value is cast to int, and that underlying number is what the RSA
            // strategy receives.
            _cryptoStrategy = new RSACryptoStrategy((int)keySize);
        }

        public AsymmetricCryptoServiceProvider(IAsymmetricCryptoStrategy cryptoStrategy)
        {
            _cryptoStrategy = cryptoStrategy;
        }

        public bool Initialize(object[] arguments)
        {
            return _cryptoStrategy.Initialize(arguments);
        }

        public bool DeleteKeyContainer(object[] arguments)
        {
            return _cryptoStrategy.DeleteKeyContainer(arguments);
        }

        public byte[] DoEncryption(byte[] bytesToCipher)
        {
            return _cryptoStrategy.Encrypt(bytesToCipher);
        }

        public byte[] DoDecryption(byte[] bytesToDecipher)
        {
            return _cryptoStrategy.Decrypt(bytesToDecipher);
        }
    }
}
