/*
 * Wraps a symmetric strategy, Rijndael by default, and keeps the key from the last encryption so
 * the caller can store it. Decryption takes the key as an argument instead.
 */
using RENLAVO.SysDev.System.SecureCommunication.SymmetricStrategies;

namespace RENLAVO.SysDev.System.SecureCommunication
{
    public class SymmetricCryptoServiceProvider
    {
        private byte[] _keyBytes;
        private readonly ISymmetricCryptoStrategy _cryptoStrategy;

        public SymmetricCryptoServiceProvider()
        {
            _cryptoStrategy = new RijndaelCryptoStrategy();
        }

        public SymmetricCryptoServiceProvider(ISymmetricCryptoStrategy cryptoStrategy)
        {
            _cryptoStrategy = cryptoStrategy;
        }

        public byte[] GetKeyBytes()
        {
            // This is null until DoEncryption has run; each encryption replaces it.
            return _keyBytes;
        }

        public byte[] DoEncryption(byte[] plainTextBytes)
        {
            byte[] cipherTextBytes = _cryptoStrategy.Encrypt(plainTextBytes);
            // The key is read after Encrypt so that it is the key that produced these cipher
            // bytes.
            _keyBytes = _cryptoStrategy.GetDerivedKey();
            return cipherTextBytes;
        }

        public byte[] DoDecryption(byte[] cipherTextBytes, byte[] keyBytes)
        {
            return _cryptoStrategy.Decrypt(cipherTextBytes, keyBytes);
        }
    }
}
