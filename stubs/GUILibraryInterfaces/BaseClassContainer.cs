// Stand-in for the host framework's GUI library panel containers (GUILibraryInterfaces.BaseClassContainer):
// the interface of a panel that hosts other panels; the brick only passes it on.
namespace GUILibraryInterfaces.BaseClassContainer
{
    /// <summary>
    /// A panel that hosts the controls of other panels (no member is used by the brick).
    /// </summary>
    public interface IPanelContainer
    {
    }
}
