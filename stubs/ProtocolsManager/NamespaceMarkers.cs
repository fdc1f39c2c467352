// Stand-in for the host framework's ProtocolsManager.DeviceTopology namespace: the brick imports it but calls nothing in it,
// so it holds only the type that makes the namespace exist.
namespace ProtocolsManager.DeviceTopology
{
    internal static class NamespaceMarker
    {
    }
}
