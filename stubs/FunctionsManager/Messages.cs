// Stand-in for the host framework's functions manager message-box types (DD.FM): the configuration of a message box
// and the answer of a dialog box.
namespace DD.FM
{
    /// <summary>
    /// Icon of a message box.
    /// </summary>
    public enum MsgIco
    {
        Warning,
        Error
    }

    /// <summary>
    /// Buttons (style) of a message box.
    /// </summary>
    public enum MsgStyle
    {
        OkOnly,
        Yes_No_Cancel,
        AUTOCLOSE
    }

    /// <summary>
    /// Default button of a message box.
    /// </summary>
    public enum MsgBt
    {
        Ok
    }

    /// <summary>
    /// Answer of a dialog box, with the same values as <see cref="GUILibraryInterfaces.DialogBox.DialogBoxResult"/>.
    /// </summary>
    public enum DialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    /// <summary>
    /// Configuration of a message box: icon, buttons, default button and title.
    /// </summary>
    public class MsgConf
    {
        /// <summary>Icon of the box.</summary>
        public MsgIco iconType;

        /// <summary>Buttons of the box.</summary>
        public MsgStyle buttonsList;

        /// <summary>Default button of the box.</summary>
        public MsgBt defaultButton;

        /// <summary>Title of the box.</summary>
        public string title;

        /// <summary>Creates a warning box with an OK button and no title.</summary>
        public MsgConf()
        {
            iconType = MsgIco.Warning;
            buttonsList = MsgStyle.OkOnly;
            defaultButton = MsgBt.Ok;
            title = string.Empty;
        }

        /// <summary>Creates a box with the given icon, buttons, default button and title.</summary>
        public MsgConf(MsgIco icon, MsgStyle style, MsgBt button, string boxTitle)
        {
            iconType = icon;
            buttonsList = style;
            defaultButton = button;
            title = boxTitle ?? string.Empty;
        }
    }
}
