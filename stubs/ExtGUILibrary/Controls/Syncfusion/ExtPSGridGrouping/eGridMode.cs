// Stand-in for the host GUI library's grid mode (ExtGUILibrary.Controls.Syncfusion.ExtPSGridGrouping.eGridMode).
namespace ExtGUILibrary.Controls.Syncfusion.ExtPSGridGrouping
{
    /// <summary>
    /// How a parameters grid lays its rows out.
    /// </summary>
    public enum eGridMode
    {
        /// <summary>All the parameters in one flat list.</summary>
        Normal,

        /// <summary>The parameters under their groups and sub-configurations.</summary>
        Hierarchical
    }
}
