// Stand-in for the host framework's GUI library dialog-box types (GUILibraryInterfaces.DialogBox):
// the answer of a dialog box, and the Windows Forms base control of the dialog panels.
using System.Windows.Forms;

namespace GUILibraryInterfaces.DialogBox
{
    /// <summary>
    /// Answer of a dialog box.
    /// </summary>
    public enum DialogBoxResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7
    }

    /// <summary>
    /// Identifies the parameter-manager attribute a widget shows (name and type of the attribute).
    /// </summary>
    public class PSWidgetIdentifier
    {
        /// <summary>Creates an empty identifier.</summary>
        public PSWidgetIdentifier()
        {
            AttributeName = string.Empty;
            AttributeType = string.Empty;
        }

        /// <summary>Name of the attribute shown by the widget.</summary>
        public string AttributeName { get; set; }

        /// <summary>Type of the attribute shown by the widget.</summary>
        public string AttributeType { get; set; }
    }

    /// <summary>
    /// Base control of the dialog panels: a Windows Forms user control carrying a widget identifier.
    /// </summary>
    public class PSDialogBoxGeneric : UserControl
    {
        private readonly PSWidgetIdentifier widgetIdentifier = new PSWidgetIdentifier();

        /// <summary>The attribute the dialog panel is bound to (spelling as used by the panels).</summary>
        public PSWidgetIdentifier PSWidgetIdentifer
        {
            get { return widgetIdentifier; }
        }
    }
}
