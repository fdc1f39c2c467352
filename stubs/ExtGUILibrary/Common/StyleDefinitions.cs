// Stand-in for the host GUI library's common grid style types (ExtGUILibrary.Common): what a grid column's style
// is taken from, and the style given to one value.
using System.Drawing;

namespace ExtGUILibrary.Common
{
    /// <summary>
    /// Kind of element a column setting names: none, a property of the column's attribute, or an attribute of the
    /// row's parameter.
    /// </summary>
    public enum eElementType
    {
        /// <summary>No element.</summary>
        None,

        /// <summary>A property of the column's attribute.</summary>
        Attribute,

        /// <summary>An attribute of the row's parameter.</summary>
        Parameter
    }

    /// <summary>
    /// Style given to a cell for one value of its style element.
    /// </summary>
    public class StyleDefinitionSetting
    {
        /// <summary>
        /// How a column shows its style.
        /// </summary>
        public enum eStyleType
        {
            /// <summary>No style.</summary>
            None,

            /// <summary>A bitmap per value.</summary>
            Bitmap,

            /// <summary>A background color per value, the text shown.</summary>
            Foreground
        }

        /// <summary>Creates a style with no bitmap and no color.</summary>
        public StyleDefinitionSetting()
        {
            BitmapPath = string.Empty;
            BackColor = Color.Empty;
        }

        /// <summary>Bitmap path, relative to the host's bitmaps folder.</summary>
        public string BitmapPath { get; set; }

        /// <summary>Background color; Color.Empty for none.</summary>
        public Color BackColor { get; set; }
    }
}
