using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RENLAVO.SysDev.Panels
{
	[ToolboxItem(false)]
    public partial class ErrorDialogPanel : GUILibraryInterfaces.DialogBox.PSDialogBoxGeneric 
    {
        /// <summary>
        /// Closing the OK button closes this form rather than only the panel, so it must be the
        /// form that hosts the panel.
        /// </summary>
        private Form rootForm;
        public ErrorDialogPanel(string error, Form root)
        {
            this.rootForm = root;
            InitializeComponent();
            IntPtr textBoxHandle = this.txtBoxErrorMessages.Handle; // Mono drops (or fails on) the formatting of an RTF set before the handle exists
            // The text is assigned as RTF markup, so callers must pass RTF rather than plain text.
            this.txtBoxErrorMessages.Rtf = error;
        }
		
        private void OnClickButton(object sender, EventArgs e)
        {
            rootForm.Close();
        }
    }
}
