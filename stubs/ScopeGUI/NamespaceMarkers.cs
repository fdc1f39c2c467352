// Stand-in for the host oscilloscope plug-in's generics namespace (ScopeGUI.Generics): the brick imports it but calls
// nothing in it, so it holds only the type that makes the namespace exist.
namespace ScopeGUI.Generics
{
    internal static class NamespaceMarker
    {
    }
}
