/*
 * Exercises the symmetric and asymmetric providers used for certificate persistence. Each gets a
 * round trip test and a wrong key test, and the asymmetric key size is checked through its
 * ciphertext length. Both asymmetric key containers are named uniquely per run and deleted in a
 * finally block.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RENLAVO.SysDev.System.SecureCommunication;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>The crypto strategies as the certificate persistence of secure communication uses them.</summary>
    public class CryptoStrategiesTests
    {
        private static readonly byte[] plainText = Encoding.UTF8.GetBytes("certificate private key bytes");

        [Fact]
        public void SymmetricEncryptThenDecryptGivesTheInputBack()
        {
            SymmetricCryptoServiceProvider provider = new SymmetricCryptoServiceProvider();
            byte[] cipher = provider.DoEncryption(plainText);
            // The key is read from the same provider after it has encrypted, and is passed to the
            // decryption explicitly.
            byte[] decrypted = provider.DoDecryption(cipher, provider.GetKeyBytes());

            // Only the first plainText.Length bytes are compared, because the decrypted output may
            // be longer than the input.
            Assert.NotEqual(plainText, cipher.Take(plainText.Length).ToArray());
            Assert.Equal(plainText, decrypted.Take(plainText.Length).ToArray());
            // Every byte after the input length must be zero.
            Assert.All(decrypted.Skip(plainText.Length), b => Assert.Equal(0, b));
        }

        [Fact]
        public void SymmetricDecryptWithAnotherKeyDoesNotGiveTheInputBack()
        {
            SymmetricCryptoServiceProvider provider = new SymmetricCryptoServiceProvider();
            byte[] cipher = provider.DoEncryption(plainText);
            SymmetricCryptoServiceProvider other = new SymmetricCryptoServiceProvider();
            // Like provider, other encrypts once before its key bytes are read.
            other.DoEncryption(plainText);

            byte[] decrypted = null;
            // A wrong key may either throw CryptographicException or yield other bytes; both
            // outcomes pass, and only the original text would fail.
            try
            {
                decrypted = provider.DoDecryption(cipher, other.GetKeyBytes());
            }
            catch (CryptographicException)
            {
            }
            Assert.True(decrypted == null || !plainText.SequenceEqual(decrypted.Take(plainText.Length)));
        }

        [Fact]
        public void AsymmetricEncryptThenDecryptGivesTheInputBackAndAnotherKeyDoesNot()
        {
            // The "N" format gives 32 hex digits without hyphens, so each run uses fresh
            // containers.
            string container = "SystemDeviceTests" + Guid.NewGuid().ToString("N");
            string otherContainer = container + "Other";
            AsymmetricCryptoServiceProvider provider = new AsymmetricCryptoServiceProvider(KeySize.Key2048);
            AsymmetricCryptoServiceProvider other = new AsymmetricCryptoServiceProvider();
            try
            {
                Assert.True(provider.Initialize(new object[] { container, "FullControl" }));
                Assert.True(other.Initialize(new object[] { otherContainer, "FullControl" }));
                // Take gives at most 32 bytes of a symmetric ciphertext, used as sample key
                // material.
                byte[] symmetricKey = new SymmetricCryptoServiceProvider().DoEncryption(plainText).Take(32).ToArray();

                byte[] cipher = provider.DoEncryption(symmetricKey);
                Assert.Equal(symmetricKey, provider.DoDecryption(cipher));
                // The key in the other container cannot decrypt what provider encrypted.
                Assert.Throws<CryptographicException>(() => other.DoDecryption(cipher));
                // the default key has 2048 bits
                Assert.Equal(256, other.DoEncryption(symmetricKey).Length);
            }
            finally
            {
                // Both containers are deleted even when an assert above has failed.
                provider.DeleteKeyContainer(new object[] { container, "FullControl" });
                other.DeleteKeyContainer(new object[] { otherContainer, "FullControl" });
            }
        }
    }
}
