// Stand-in for the host GUI library's parameters grid settings
// (ExtGUILibrary.Controls.Syncfusion.ExtPSGridGrouping.GridSetting): the columns and the layout of a parameters
// grid, read from a parameters manager model.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using ExtGUILibrary.Common;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace ExtGUILibrary.Controls.Syncfusion.ExtPSGridGrouping.GridSetting
{
    /// <summary>
    /// Settings of one column of a parameters grid.
    /// </summary>
    public class ColumnSetting
    {
        /// <summary>
        /// What a column shows.
        /// </summary>
        public enum eColumnDisplayType
        {
            /// <summary>The displayed value of the attribute.</summary>
            StringValue,

            /// <summary>The tree of groups (hierarchical grids).</summary>
            Tree
        }

        /// <summary>Creates a column named <paramref name="id"/> with the default settings (see <see cref="PSGridSetting"/>).</summary>
        public ColumnSetting(string id)
        {
            Id = id;
            Label = id;
            EditParamAttribName = PSGridSetting.DefaultValueAttributeName;
            DisplayParamAttribName = PSGridSetting.DefaultValueAttributeName;
            StyleElementName = string.Empty;
            HideRowElementName = string.Empty;
            HideRowElementValue = string.Empty;
            FilterValue = string.Empty;
            SortDirection = ListSortDirection.Ascending;
            ElementValueStyleDictionary = new Dictionary<string, StyleDefinitionSetting>();
        }

        /// <summary>Id of the column.</summary>
        public string Id { get; set; }

        /// <summary>Header text.</summary>
        public string Label { get; set; }

        /// <summary>True when the column is not shown.</summary>
        public bool Hidden { get; set; }

        /// <summary>Attribute of the row's parameter edited in the column.</summary>
        public string EditParamAttribName { get; set; }

        /// <summary>Attribute of the row's parameter shown in the column.</summary>
        public string DisplayParamAttribName { get; set; }

        /// <summary>What the style element is.</summary>
        public eElementType StyleElementType { get; set; }

        /// <summary>Name of the element whose value selects the cell style.</summary>
        public string StyleElementName { get; set; }

        /// <summary>How the column shows its style.</summary>
        public StyleDefinitionSetting.eStyleType StyleType { get; set; }

        /// <summary>Style for each value of the style element.</summary>
        public IDictionary<string, StyleDefinitionSetting> ElementValueStyleDictionary { get; private set; }

        /// <summary>What the hide-row element is.</summary>
        public eElementType HideRowElementType { get; set; }

        /// <summary>Name of the element whose value hides a row.</summary>
        public string HideRowElementName { get; set; }

        /// <summary>Value of the hide-row element that hides a row.</summary>
        public string HideRowElementValue { get; set; }

        /// <summary>Only the rows whose displayed value is this one are shown; empty for all.</summary>
        public string FilterValue { get; set; }

        /// <summary>What the column shows.</summary>
        public eColumnDisplayType ColumnDisplayType { get; set; }

        /// <summary>Rank of the column among the sort keys (1 first); 0 when the column is not a sort key.</summary>
        public int SortOrder { get; set; }

        /// <summary>Direction of the sort on this column.</summary>
        public ListSortDirection SortDirection { get; set; }
    }

    /// <summary>
    /// Settings of a parameters grid: layout mode, colors and columns.
    /// </summary>
    /// <remarks>
    /// <see cref="LoadConfiguration"/> reads the model's configuration <c>GridSetting</c> (or, without one, its first
    /// root configuration):
    /// <list type="bullet">
    /// <item>configuration attributes <c>GridMode</c> (<c>Normal</c> | <c>Hierarchical</c>) and <c>HideNodeWithNoChild</c> (boolean);</item>
    /// <item>one column per parameter, in order, the parameter id being the column id; the parameter's attributes give
    /// the column settings of the same names: <c>Label</c> (default: the id), <c>Hidden</c>, <c>EditParamAttribName</c>
    /// (default <c>value</c>), <c>DisplayParamAttribName</c> (default: the edit attribute), <c>StyleType</c>
    /// (<c>None</c> | <c>Bitmap</c> | <c>Foreground</c>), <c>StyleElementType</c> and <c>HideRowElementType</c>
    /// (<c>None</c> | <c>Attribute</c> | <c>Parameter</c>), <c>StyleElementName</c>, <c>HideRowElementName</c>,
    /// <c>HideRowElementValue</c>, <c>FilterValue</c>, <c>ColumnDisplayType</c> (<c>StringValue</c> | <c>Tree</c>),
    /// <c>SortOrder</c> (integer), <c>SortDirection</c> (<c>Ascending</c> | <c>Descending</c>), and <c>Styles</c>:
    /// <c>value=style;value=style…</c>, the style being a bitmap path for a Bitmap column and a color
    /// (<c>#RRGGBB</c> or a color name) for a Foreground column.</item>
    /// </list>
    /// Enumerated values are case-insensitive; absent attributes keep the defaults. Example (stand-in PM format):
    /// <c>&lt;Model id="Grid"&gt;&lt;Configuration id="GridSetting"&gt;&lt;Attribute id="GridMode" value="Hierarchical"/&gt;
    /// &lt;Parameter id="Name"&gt;&lt;Attribute id="Label" value="Name"/&gt;&lt;Attribute id="DisplayParamAttribName" value="label"/&gt;
    /// &lt;Attribute id="SortOrder" value="1"/&gt;&lt;/Parameter&gt;&lt;/Configuration&gt;&lt;/Model&gt;</c>.
    /// </remarks>
    public class PSGridSetting
    {
        /// <summary>Id of the configuration holding the grid settings.</summary>
        public const string GridConfigurationId = "GridSetting";

        /// <summary>Attribute name the columns edit and show by default.</summary>
        public const string DefaultValueAttributeName = "value";

        private readonly List<ColumnSetting> columnSettings = new List<ColumnSetting>();

        /// <summary>Creates settings with no column, normal mode and the blue theme.</summary>
        public PSGridSetting()
        {
            GridMode = eGridMode.Normal;
            SetDefaultBlueTheme();
        }

        /// <summary>The columns, in display order.</summary>
        public IList<ColumnSetting> ColumnSettings
        {
            get { return columnSettings; }
        }

        /// <summary>True to hide the group rows that have no parameter and no sub-group.</summary>
        public bool HideNodeWithNoChild { get; set; }

        /// <summary>Color of the group bars.</summary>
        public Color GroupBarMainColor { get; set; }

        /// <summary>Layout of the rows.</summary>
        public eGridMode GridMode { get; set; }

        /// <summary>Replaces the settings by those of the model (see the class remarks); a null model leaves no column.</summary>
        public void LoadConfiguration(IModel model)
        {
            columnSettings.Clear();
            GridMode = eGridMode.Normal;
            HideNodeWithNoChild = false;
            if (model == null)
            {
                return;
            }

            IConfiguration grid = model.GetConfiguration(GridConfigurationId);
            if (grid == null)
            {
                foreach (IConfiguration root in model.GetRootConfigurations())
                {
                    grid = root;
                    break;
                }
            }

            if (grid == null)
            {
                return;
            }

            GridMode = ParseEnum(Text(grid.GetAttribute("GridMode")), eGridMode.Normal);
            HideNodeWithNoChild = ParseBool(Text(grid.GetAttribute("HideNodeWithNoChild")), false);
            foreach (IParameter parameter in grid.GetParameters())
            {
                columnSettings.Add(ReadColumn(parameter));
            }
        }

        /// <summary>Colors of a grid showing an online device.</summary>
        public void SetDefaultOrangeTheme()
        {
            GroupBarMainColor = Color.Orange;
        }

        /// <summary>Colors of a grid showing an offline device.</summary>
        public void SetDefaultBlueTheme()
        {
            GroupBarMainColor = Color.LightSteelBlue;
        }

        /// <summary>Number of columns not hidden.</summary>
        public int GetVisibleColumnCount()
        {
            int count = 0;
            foreach (ColumnSetting column in columnSettings)
            {
                if (!column.Hidden)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>The column of that id, or null.</summary>
        public ColumnSetting GetColumnSetting(string id)
        {
            foreach (ColumnSetting column in columnSettings)
            {
                if (column.Id == id)
                {
                    return column;
                }
            }

            return null;
        }

        private static ColumnSetting ReadColumn(IParameter parameter)
        {
            ColumnSetting column = new ColumnSetting(parameter.Id);
            column.Label = Text(parameter.GetAttribute("Label")) ?? column.Label;
            column.Hidden = ParseBool(Text(parameter.GetAttribute("Hidden")), false);
            column.EditParamAttribName = Text(parameter.GetAttribute("EditParamAttribName")) ?? column.EditParamAttribName;
            column.DisplayParamAttribName = Text(parameter.GetAttribute("DisplayParamAttribName")) ?? column.EditParamAttribName;
            column.StyleType = ParseEnum(Text(parameter.GetAttribute("StyleType")), StyleDefinitionSetting.eStyleType.None);
            column.StyleElementType = ParseEnum(Text(parameter.GetAttribute("StyleElementType")), eElementType.None);
            column.StyleElementName = Text(parameter.GetAttribute("StyleElementName")) ?? column.StyleElementName;
            column.HideRowElementType = ParseEnum(Text(parameter.GetAttribute("HideRowElementType")), eElementType.None);
            column.HideRowElementName = Text(parameter.GetAttribute("HideRowElementName")) ?? column.HideRowElementName;
            column.HideRowElementValue = Text(parameter.GetAttribute("HideRowElementValue")) ?? column.HideRowElementValue;
            column.FilterValue = Text(parameter.GetAttribute("FilterValue")) ?? column.FilterValue;
            column.ColumnDisplayType = ParseEnum(Text(parameter.GetAttribute("ColumnDisplayType")), ColumnSetting.eColumnDisplayType.StringValue);
            column.SortDirection = ParseEnum(Text(parameter.GetAttribute("SortDirection")), ListSortDirection.Ascending);

            string sortOrder = Text(parameter.GetAttribute("SortOrder"));
            if (!string.IsNullOrEmpty(sortOrder))
            {
                column.SortOrder = int.Parse(sortOrder, NumberStyles.Integer, CultureInfo.InvariantCulture);
            }

            ReadStyles(Text(parameter.GetAttribute("Styles")), column);
            return column;
        }

        private static void ReadStyles(string styles, ColumnSetting column)
        {
            if (string.IsNullOrEmpty(styles))
            {
                return;
            }

            foreach (string entry in styles.Split(';'))
            {
                int separator = entry.IndexOf('=');
                if (separator <= 0)
                {
                    continue;
                }

                string value = entry.Substring(0, separator).Trim();
                string style = entry.Substring(separator + 1).Trim();
                StyleDefinitionSetting definition = new StyleDefinitionSetting();
                if (column.StyleType == StyleDefinitionSetting.eStyleType.Foreground)
                {
                    definition.BackColor = ColorTranslator.FromHtml(style);
                }
                else
                {
                    definition.BitmapPath = style;
                }

                column.ElementValueStyleDictionary[value] = definition;
            }
        }

        private static string Text(IAttribute attribute)
        {
            return attribute != null ? attribute.AsString() : null;
        }

        private static bool ParseBool(string text, bool defaultValue)
        {
            if (string.IsNullOrEmpty(text))
            {
                return defaultValue;
            }

            string trimmed = text.Trim();
            return string.Equals(trimmed, "true", StringComparison.OrdinalIgnoreCase) || trimmed == "1"
                || string.Equals(trimmed, "yes", StringComparison.OrdinalIgnoreCase);
        }

        private static TEnum ParseEnum<TEnum>(string text, TEnum defaultValue)
            where TEnum : struct
        {
            if (string.IsNullOrEmpty(text))
            {
                return defaultValue;
            }

            TEnum parsed;
            if (!Enum.TryParse(text.Trim(), true, out parsed) || !Enum.IsDefined(typeof(TEnum), parsed))
            {
                throw new FormatException(string.Format(CultureInfo.InvariantCulture,
                    "\"{0}\" is not a value of {1}.", text, typeof(TEnum).Name));
            }

            return parsed;
        }
    }
}
