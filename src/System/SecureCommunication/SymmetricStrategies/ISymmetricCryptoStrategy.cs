/*
 * Encrypt takes only plaintext, but Decrypt must be handed the key bytes explicitly.
 */
namespace RENLAVO.SysDev.System.SecureCommunication.SymmetricStrategies
{
    public interface ISymmetricCryptoStrategy
    {
        byte[] Encrypt(byte[] plainTextBytes);
        byte[] Decrypt(byte[] cipherTextBytes, byte[] keyBytes);
        byte[] GetDerivedKey();
    }
}
