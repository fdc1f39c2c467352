using System;
using System.Security.AccessControl;
using System.Security.Cryptography;

namespace RENLAVO.SysDev.System.SecureCommunication.AsymmetricStrategies
{
    /// <summary>
    ///  Clase encargada de implementar el encriptado asimétrico basándose en RSA
    /// </summary>
    public class RSACryptoStrategy:IAsymmetricCryptoStrategy
    {
        private RSACryptoServiceProvider _rsaCryptoServiceProvider;
        private readonly int _keySize;
        private const int RsaFullProviderType = 1;
        /// <summary>
        /// True selects OAEP padding in Encrypt and Decrypt, and the smaller input limit in
        /// GetMaxDataLength.
        /// </summary>
        private static bool _optimalAsymmetricEncryptionPadding = true;

        #region constructor

        /// <summary>
        ///  Constructor
        /// </summary>
        public RSACryptoStrategy(int keySize)
        {
            _keySize = keySize;
        }

        #endregion

        #region interfaz publica

        /// <summary>
        ///  Función encargada de realizar el descifrado Asimétrico
        /// </summary>
        /// <param name="bytesToDecipher">arreglo de bytes a descifrar</param>
        /// <returns>arreglo de bytes descifrados</returns>
        public byte[] Decrypt(byte[] bytesToDecipher)
        {
            // Returns null when Initialize has not succeeded.
            return _rsaCryptoServiceProvider?.Decrypt(bytesToDecipher, _optimalAsymmetricEncryptionPadding);
        }

        /// <summary>
        ///  Función que inicializa el sistema de cifrado Asimétrico RSA
        /// </summary>
        /// <param name="arguments">Arreglo de String con datos de configuración para este cifrado</param>
        /// <returns>indicación de si se ha procedido a la inicialización o no</returns>
        public bool Initialize(object[] arguments)
        {
            bool result = false;
            try
            {
                // arguments[0] is the key container name and arguments[1] is a CryptoKeyRights
                // name or value. A one-element array passes this check but then fails on
                // arguments[1], and the catch returns false.
                if (arguments != null && arguments.Length != 0)
                {
                    string keyContainerName = arguments[0].ToString();

                    CryptoKeyRights rights = (CryptoKeyRights)Enum.Parse(typeof(CryptoKeyRights), arguments[1].ToString());

                    // Grants the given rights on the key container to the Everyone group.
                    CryptoKeyAccessRule rule = new CryptoKeyAccessRule(
                        "Everyone",
                        rights,
                        AccessControlType.Allow
                    );
                    // hacemos uso del Csp
                    CspParameters parameters = new CspParameters(RsaFullProviderType)
                    {
                        KeyContainerName = keyContainerName,
                        Flags = CspProviderFlags.UseMachineKeyStore,
                        CryptoKeySecurity = new CryptoKeySecurity(),
                        ProviderName = "Microsoft Strong Cryptographic Provider"
                    };
                    parameters.CryptoKeySecurity.AddAccessRule(rule);

                    // Opens the named machine-store container and creates a key of _keySize if
                    // none exists. PersistKeyInCsp keeps the key there, so the same container name
                    // gives the same key pair in later runs.
                    _rsaCryptoServiceProvider = new RSACryptoServiceProvider(_keySize, parameters)
                    {
                        PersistKeyInCsp = true
                    };

                    // Any exception skips this line and returns false.
                    result = true;
                }
            }
            catch (Exception)
            {
                // No se ha podido inicializar RSA en esta ocasión
            }
            return result;
        }

        /// <summary>
        ///  Función que limpia los datos del cifrado 
        /// </summary>
        /// <param name="arguments">Arreglo de string de configuración de la limpieza del sistema</param>
        /// <returns>indica si se ha podido realizar la limpieza del cifrado o no</returns>
        public bool DeleteKeyContainer(object[] arguments)
        {
            bool result = false;
            try
            {
                if (arguments != null && arguments.Length > 1)
                {
                    string keyContainerName = arguments[0].ToString();

                    CryptoKeyRights rights = (CryptoKeyRights)Enum.Parse(typeof(CryptoKeyRights), arguments[1].ToString());

                    CryptoKeyAccessRule rule = new CryptoKeyAccessRule(
                        "Everyone",
                        rights,
                        AccessControlType.Allow
                    );
                    // hacemos uso del Csp
                    CspParameters parameters = new CspParameters(RsaFullProviderType)
                    {
                        KeyContainerName = keyContainerName,
                        Flags = CspProviderFlags.UseMachineKeyStore,
                        CryptoKeySecurity = new CryptoKeySecurity(),
                        ProviderName = "Microsoft Strong Cryptographic Provider"
                    };
                    // SetAccessRule replaces the existing rules for Everyone instead of adding
                    // one.
                    parameters.CryptoKeySecurity.SetAccessRule(rule);
                    // borramos el contenedor de claves
                    _rsaCryptoServiceProvider = new RSACryptoServiceProvider(_keySize, parameters)
                    {
                        PersistKeyInCsp = false
                    };
                    // Clear disposes the provider, so Encrypt and Decrypt on this instance fail
                    // until Initialize runs again.
                    _rsaCryptoServiceProvider.Clear();

                    result = true;
                }
            }
            catch (Exception)
            {
                // No se ha podido borrar el contenedor de claves en esta ocasión
            }
            return result;
        }

        /// <summary>
        ///  Función encargada de realizar el cifrado Asimétrico
        /// </summary>
        /// <param name="bytesToCipher">arreglo de bytes a cifrar</param>
        /// <returns>arreglo de bytes cifrados</returns>
        public byte[] Encrypt(byte[] bytesToCipher)
        {
            byte[] result = null;
            // Input longer than the RSA limit gives null rather than an exception.
            if (bytesToCipher.Length <= GetMaxDataLength(_keySize))
            {
                result = _rsaCryptoServiceProvider?.Encrypt(bytesToCipher, _optimalAsymmetricEncryptionPadding);
            }
            return result;
        }

        #endregion
        #region metodos auxiliares
        /// <summary>
        ///  Función que calcula la longitud máxima de datos de entrada
        /// </summary>
        /// <param name="keySize">tamaño de la clave</param>
        /// <returns>longitud máxima de datos que puede admitir</returns>
        private int GetMaxDataLength(int keySize)
        {
            // OAEP with SHA-1 allows the key length in bytes minus 42. For 2048 bits that is
            // (2048-384)/8+6 = 214 bytes. PKCS#1 v1.5 allows the key length in bytes minus 11,
            // which is 208+37 = 245 bytes.
            if (_optimalAsymmetricEncryptionPadding)
            {
                return ((keySize - 384) / 8) + 6;
            }
            return ((keySize - 384) / 8) + 37;
        }
        #endregion
    }
}
