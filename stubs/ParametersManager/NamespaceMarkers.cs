// Stand-in for the host parameters manager's namespaces that the brick imports without using any type from them
// (ParametersManager.Globals, ParametersManager.Valorizations.Grid, ParametersManager.Valorizations.Attributes.Staging).
namespace ParametersManager.Globals
{
    internal static class NamespaceMarker
    {
    }
}

namespace ParametersManager.Valorizations.Grid
{
    internal static class NamespaceMarker
    {
    }
}

namespace ParametersManager.Valorizations.Attributes.Staging
{
    internal static class NamespaceMarker
    {
    }
}
