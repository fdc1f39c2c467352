using ArchitectureLayer.Architecture.KernelConstants;


namespace RENLAVO.SysDev.System.SecureCommunication.AsymmetricStrategies
{
    /// <summary>
    ///  Each strategy is someway responsible ot creating it's own key containers (persisting
    ///  keys permentlly)
    /// </summary>
    public interface IAsymmetricCryptoStrategy
    {
        /// <summary>
        /// Used to Initialize the strategy (used to create key containers)
        /// </summary>
        /// <returns>True in success of creatng the key containers</returns>
        bool Initialize(object[] arguments);

        /// <summary>
        ///  delete the key containers
        /// <param name="arguments">an array of object instances containing
        ///  any required arguments specific for the use case</param>
        /// </summary>
        /// <returns>true in case of sucess</returns>
        bool DeleteKeyContainer(object[] arguments);
        /// <summary>
        /// No key is passed in, so the keys come from the containers that Initialize creates for
        /// this strategy.
        /// </summary>
        byte[] Encrypt(byte[] plainTextBytes);
        /// <summary>
        /// This reverses Encrypt using the same strategy's own keys. No key argument is passed here
        /// either.
        /// </summary>
        byte[] Decrypt(byte[] cipherTextBytes);
    }
}
