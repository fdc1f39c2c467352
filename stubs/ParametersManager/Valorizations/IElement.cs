// Stand-in for the host parameters manager's element interface (ParametersManager.Valorizations.IElement).
namespace ParametersManager.Valorizations
{
    /// <summary>
    /// Any named element of a parameters model: model, configuration, group, parameter or attribute.
    /// </summary>
    public interface IElement
    {
        /// <summary>Identifier of the element inside its parent.</summary>
        string Id { get; }
    }
}
