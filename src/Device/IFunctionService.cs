namespace RENLAVO.SysDev.Device
{
    /// <summary>
    /// A service which executes a function of a functions model.
    /// </summary>
    public interface IFunctionService
    {
        /// <summary>
        /// Gets the identifier of the service.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the identifier of the functions model the function belongs to.
        /// </summary>
        string FunctionModelId { get; }
    }
}
