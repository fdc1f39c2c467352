/*
 * Builds an XML description of a parameter table for printing, taken from one group or
 * configuration of a device data model and laid out by a grid configuration. DoExecute reads the
 * call arguments and loads the grid settings and optional filters into instance fields. It then
 * finds the element to print and has GetXmlDataTable write the header and the rows. Rows come
 * either from one flat list of every parameter under the element or from nested tables that follow
 * the group or configuration tree. WriteParameters sorts each batch of parameters, drops filtered
 * or hidden rows, and writes one Attribute per visible column, with style and display-mode
 * lookups.
 */
using System;
using System.Text;
using System.IO;
using System.Drawing;
using System.Xml;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization; 
using ExtGUILibrary.Controls.Syncfusion.ExtPSGridGrouping.GridSetting;
using ExtGUILibrary.Controls.Syncfusion.ExtPSGridGrouping.GridDescriptor;
using ArchitectureLayer.Services;
using ParametersManager.Services;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;
using RENLAVO.SysDev.Architecture;


namespace RENLAVO.SysDev.Device
{
    public abstract partial class GetParameterTableToPrint : SynchronousService
    {
        /// <summary>
        /// Document variables that a derived class can map to its own ids; GetXmlDataTable pairs
        /// each value with the XML attribute name written as fdtId in an FdtMapping element.
        /// </summary>
        protected enum eFdtDocVariable
        {
            FdtDocVar_Name = 0,
            FdtDocVar_Descriptor,
            FdtDocVar_Display,
            FdtDocVar_Unit,
            FdtDocVar_LowerRange,
            FdtDocVar_UpperRange,
            FdtDocVar_StatusFlag
        }

        #region Service identification
        private const string SERVICE_ID = "DeviceGetParameterTableToPrint";
        #endregion

        /// <summary>
        /// Element names of the produced XML: ParameterTable is the root, holding
        /// FdtDocumentVariables, TableHeader and then either Parameter rows or NestedTable blocks
        /// that hold more rows.
        /// </summary>
        protected const string _XMLELEMENT_PARAMTABLE = "ParameterTable";
        protected const string _XMLELEMENT_FDTDOCVAR = "FdtDocumentVariables";
        protected const string _XMLELEMENT_FDTMAPPING = "FdtMapping";
        protected const string _XMLELEMENT_TABLEHEADER = "TableHeader";
        protected const string _XMLELEMENT_COLUMNHEADER = "ColumnHeader";
        protected const string _XMLELEMENT_NESTEDTABLE = "NestedTable";
        protected const string _XMLELEMENT_PARAMETER = "Parameter";
        protected const string _XMLELEMENT_ATTRIBUTE = "Attribute";

        /// <summary>
        /// Attribute names written on the elements; value, align, bitmapPath and bgcolor go on each
        /// Attribute cell, while prefix, colspan and bgcolor go on a NestedTable.
        /// </summary>
        protected const string _XMLELEMENTATTRIB_ID = "id";
        protected const string _XMLELEMENTATTRIB_LABEL = "label";
        protected const string _XMLELEMENTATTRIB_FDTID = "fdtId";
        protected const string _XMLELEMENTATTRIB_COLID = "colId";
        protected const string _XMLELEMENTATTRIB_VALUE = "value";
        protected const string _XMLELEMENTATTRIB_ALIGN = "align";
        protected const string _XMLELEMENTATTRIB_BMPPATH = "bitmapPath";
        protected const string _XMLELEMENTATTRIB_PREFIX = "prefix";
        protected const string _XMLELEMENTATTRIB_COLSPAN = "colspan";
        protected const string _XMLELEMENTATTRIB_BGCOLOR = "bgcolor";
        
        /// <summary>
        /// fdtId values written for each eFdtDocVariable; the mapping to these names is built in
        /// GetXmlDataTable.
        /// </summary>
        protected const string _XMLELEMENTATTRIB_FDTNAME = "name";
        protected const string _XMLELEMENTATTRIB_FDTDESC = "descriptor";
        protected const string _XMLELEMENTATTRIB_FDTDISP = "display";
        protected const string _XMLELEMENTATTRIB_FDTUNIT = "Unit";
        protected const string _XMLELEMENTATTRIB_FDTMIN = "LowerRange";
        protected const string _XMLELEMENTATTRIB_FDTMAX = "UpperRange";
        protected const string _XMLELEMENTATTRIB_FDTSTATUS = "statusFlag";

        /// <summary>
        /// Values of the align attribute; GetColumnAlignment only ever returns left or center here.
        /// </summary>
        protected const string _ALIGN_LEFT = "left";
        protected const string _ALIGN_CENTER = "center";
        protected const string _ALIGN_RIGHT = "right";

        #region Private members
        private readonly DeviceBrick m_deviceBrick;
        /// <summary>
        /// Optional filter from the sixth call argument, keyed by column Id; a row is kept only if
        /// the column's style element shows exactly this displayed value. Null means no filtering.
        /// </summary>
        private Dictionary<string, string> m_filterSettings;
        #endregion

        #region Members
        /// <summary>
        /// State for one execution, set by DoExecute before GetXmlDataTable runs; every writer
        /// method reads m_tableSetting, so it must be loaded first.
        /// </summary>
        protected bool m_isDeviceOnLine;
        protected string m_title = String.Empty;
        protected PSGridSetting m_tableSetting;
        protected IElement m_elementToPrint;
        #endregion

        #region constructor(s)
        /// <summary>
        /// The owning device brick is kept, and the service registers under the fixed SERVICE_ID.
        /// </summary>
        protected GetParameterTableToPrint(DeviceBrick serviceOwner) 
            : base(SERVICE_ID, serviceOwner) 
        {
            m_deviceBrick = serviceOwner;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Returns true when the hide-row element matches the configured hide value. A null element
        /// is never hidden. A BooleanAttribute matches only if hideRowValue parses as a bool equal
        /// to its Value, so "True" hides a true attribute and an unparsable value such as "yes"
        /// hides nothing. Any other attribute is compared by exact, case-sensitive string equality
        /// of AsString().
        /// </summary>
        private bool IsHidden(IAttribute hideRowElement, string hideRowValue)
        {
            bool isHidden = false;

            if (hideRowElement != null)
            {
                // The 'as' test picks the typed comparison; the else branch below handles every
                // non-boolean attribute.
                if(hideRowElement as BooleanAttribute !=null)
                {
                    bool boolValue = false;
                    if (bool.TryParse(hideRowValue, out boolValue))
                    {
                        isHidden = ((BooleanAttribute)hideRowElement).Value == boolValue;
                    }
                }
                else
                isHidden = hideRowElement.AsString() == hideRowValue;
            }

            return isHidden;
        }

        /// <summary>
        /// Writes one Parameter element per row that survives filtering, in the comparer's order. A
        /// row is dropped as soon as any visible column fails a check, and only then are cells
        /// written, so the XML of a dropped row is never started.
        /// </summary>
        private void WriteParameters(XmlTextWriter xmlWriter,  List<IParameter> paramList)
        {
            // When ParameterComparer supplies a comparer, the caller's list is sorted in place;
            // otherwise rows keep their model order.
            var comparer = ParameterComparer;
            if (comparer != null)
            {
                paramList.Sort(comparer);
            }

            foreach (IParameter param in paramList)
            {
                bool toBeHidden = false;

                // Filtering pass: for each visible column, the row is checked against the filter
                // dictionary, the column FilterValue and the hide-row element, in that order. The
                // first failure breaks out of the loop with toBeHidden set.
                foreach (var colSetting in m_tableSetting.ColumnSettings)
                {
                    if (!colSetting.Hidden)
                    {
                        IAttribute fieldValue = null;
                        IExtendedAttribute editParamAttrib = null;
                        IExtendedAttribute dispParamAttrib = null;

                        // Either lookup may return null when the parameter lacks that attribute;
                        // every later use checks for this.
                        editParamAttrib = param.GetAttribute(colSetting.EditParamAttribName);
                        dispParamAttrib = param.GetAttribute(colSetting.DisplayParamAttribName);

                        // The filter entry applies to the column's style element, read as a
                        // property of the edit attribute or as an attribute of the parameter. If
                        // that element is missing, the row is kept.
                        if (m_filterSettings != null && m_filterSettings.ContainsKey(colSetting.Id))
                        {
                            IAttribute styleAttribute = null;

                            if (colSetting.StyleElementType == ExtGUILibrary.Common.eElementType.Attribute)
                            {
                                if (editParamAttrib != null)
                                {
                                    styleAttribute = editParamAttrib.GetProperty(colSetting.StyleElementName);
                                }
                            }
                            else if (colSetting.StyleElementType == ExtGUILibrary.Common.eElementType.Parameter)
                            {
                                styleAttribute = param.GetAttribute(colSetting.StyleElementName);
                            }

                            // Example: the filter {"Status" : "OK"} drops a row whose style
                            // element shows "Error". A row with no style element for that column
                            // passes.
                            if (styleAttribute != null && styleAttribute.AsDisplayedValue().Equals(m_filterSettings[colSetting.Id]) == false)
                            {
                                toBeHidden = true;
                                break;
                            }
                        }

                        // A column FilterValue keeps only rows whose display attribute shows
                        // exactly that text. Rows without a display attribute for the column are
                        // not filtered by it.
                        if (colSetting.FilterValue != string.Empty && dispParamAttrib != null && 
                            colSetting.FilterValue != dispParamAttrib.AsDisplayedValue())
                        {
                            toBeHidden = true;
                            break;
                        }

                        // The hide-row element is found the same way as the style element: a
                        // property of the edit attribute, or an attribute of the parameter itself.
                        if (colSetting.HideRowElementType == ExtGUILibrary.Common.eElementType.Attribute)
                        {
                            if (editParamAttrib != null)
                            {
                                fieldValue = editParamAttrib.GetProperty(colSetting.HideRowElementName);
                            }
                        }
                        else if (colSetting.HideRowElementType == ExtGUILibrary.Common.eElementType.Parameter)
                        {
                            fieldValue = param.GetAttribute(colSetting.HideRowElementName);
                        }

                        if (IsHidden(fieldValue, colSetting.HideRowElementValue))
                        {
                            toBeHidden = true;
                            break;
                        }
                    }
                }

                // Cell pass: one Attribute element per visible column, in ColumnSettings order, so
                // the cells line up with the ColumnHeader elements written in GetXmlDataTable.
                if (!toBeHidden)
                {
                    xmlWriter.WriteStartElement(_XMLELEMENT_PARAMETER);
                    xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_ID, param.Id);

                    foreach (var columnSetting in m_tableSetting.ColumnSettings)
                    {
                        if (!columnSetting.Hidden)
                        {
                            // The display attribute is preferred; the edit attribute is the
                            // fallback when the parameter has no display attribute for this
                            // column.
                            IExtendedAttribute extendedAttribute = param.GetAttribute(columnSetting.DisplayParamAttribName);
                            if (extendedAttribute == null)
                            {
                                extendedAttribute = param.GetAttribute(columnSetting.EditParamAttribName);
                            }

                            xmlWriter.WriteStartElement(_XMLELEMENT_ATTRIBUTE);
                            xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_COLID, columnSetting.Id);

                            // When the parameter has neither attribute, the cell carries only
                            // colId and align, with no value.
                            if (extendedAttribute == null)
                            {
                                // This is a reference comparison with the first configured column,
                                // hidden or not, so the parameter Id fills a cell only when that
                                // first column is visible.
                                if (columnSetting == m_tableSetting.ColumnSettings[0])
                                {
                                    xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_VALUE, param.Id);
                                }
                            }
                            else 
                            {
                                ExtGUILibrary.Common.StyleDefinitionSetting styleDef = null;
                                IAttribute styleAttribute = null;

                                // The style element's AsString() is looked up as an exact key in
                                // ElementValueStyleDictionary. styleDef stays null when the
                                // element is missing or its value has no entry. The Bitmap and
                                // Foreground branches do the same lookup.
                                if (columnSetting.StyleType == ExtGUILibrary.Common.StyleDefinitionSetting.eStyleType.Bitmap)
                               {
                                   if (columnSetting.StyleElementType == ExtGUILibrary.Common.eElementType.Attribute)
                                   {
                                       styleAttribute = extendedAttribute.GetProperty(columnSetting.StyleElementName);
                                   }
                                   else if (columnSetting.StyleElementType == ExtGUILibrary.Common.eElementType.Parameter)
                                   {
                                       styleAttribute = param.GetAttribute(columnSetting.StyleElementName);
                                   }

                                   if (styleAttribute != null)
                                   {
                                       string styleValue = styleAttribute.AsString();

                                       // The keys are scanned for an equal string rather than
                                       // indexed, so an unknown value leaves styleDef null instead
                                       // of throwing.
                                       foreach (var item in columnSetting.ElementValueStyleDictionary.Keys)
                                       {
                                           if (item == styleValue)
                                           {
                                               styleDef = columnSetting.ElementValueStyleDictionary[item];
                                               break;
                                           }
                                       }
                                   }
                               }
                               else if (columnSetting.StyleType == ExtGUILibrary.Common.StyleDefinitionSetting.eStyleType.Foreground)
                               {
                                   if (columnSetting.StyleElementType == ExtGUILibrary.Common.eElementType.Attribute)
                                   {
                                       styleAttribute = extendedAttribute.GetProperty(columnSetting.StyleElementName);
                                   }
                                   else if (columnSetting.StyleElementType == ExtGUILibrary.Common.eElementType.Parameter)
                                   {
                                       styleAttribute = param.GetAttribute(columnSetting.StyleElementName);
                                   }
                                   if (styleAttribute != null)
                                   {
                                       string styleValue = styleAttribute.AsString();

                                       foreach (var item in columnSetting.ElementValueStyleDictionary.Keys)
                                       {
                                           if (item == styleValue)
                                           {
                                               styleDef = columnSetting.ElementValueStyleDictionary[item];
                                               break;
                                           }
                                       }
                                   }
                               }
                               
                               // A bitmap column with a matching style writes the resolved
                               // absolute bitmap path. Its value is the raw style element string,
                               // not the attribute's displayed value.
                               if (columnSetting.StyleType == ExtGUILibrary.Common.StyleDefinitionSetting.eStyleType.Bitmap &&
                                   styleDef != null) 
                               {
                                   xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_BMPPATH, kernel.GetFullAbsoluteBitmapsPath(styleDef.BitmapPath));
                                   xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_VALUE, styleAttribute.AsString());
                                }
                                else if (columnSetting.StyleType == ExtGUILibrary.Common.StyleDefinitionSetting.eStyleType.Foreground ||
                                        columnSetting.ColumnDisplayType == ColumnSetting.eColumnDisplayType.StringValue)
                                {
                                    // Foreground columns, and string columns with no bitmap match,
                                    // show the attribute's displayed value, which the
                                    // ParametersManagerServices display-mode lookup may replace.
                                    string value = extendedAttribute.AsDisplayedValue();
                                    
                                    // The service is called only when it is registered. If it
                                    // throws or returns an empty array, the AsDisplayedValue text
                                    // is kept, so printing goes on without it.
                                    if (kernel.ServicesManager.SynchronousServiceRegistered("ParametersManagerServices"))
                                    {
                                        object[] output = null;
                                        try
                                        {
                                            output = kernel.ServicesManager.ExecuteInternalService("ParametersManagerServices",
                                                                                                   PMServicesType.GetAttributeDisplayModeValue,
                                                                                                   extendedAttribute);
                                        }
                                        catch
                                        {
                                            output = null;
                                        }

                                        // The first element of the service result is cast to
                                        // string and replaces the default text.
                                        if (output != null && output.Length > 0)
                                        {
                                            value = (string)output[0];
                                        }
                                    }

                                    xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_VALUE, value);

                                    // A background colour is written only for Foreground styles
                                    // whose definition has a non-empty BackColor, e.g.
                                    // Color.FromArgb(255, 200, 0) gives bgcolor "#FFC800".
                                    if (styleDef != null && columnSetting.StyleType == ExtGUILibrary.Common.StyleDefinitionSetting.eStyleType.Foreground)
                                    {
                                        if (!styleDef.BackColor.IsEmpty)
                                        {
                                            xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_BGCOLOR, ColorToHtml(styleDef.BackColor));
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other case, such as a bitmap column whose value has no
                                    // style entry, writes an empty value so the cell still exists.
                                    xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_VALUE, string.Empty);
                                }
                            }

                            // align is written for every visible cell, even one with no value.
                            xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_ALIGN, GetColumnAlignment(columnSetting.Id));

                            xmlWriter.WriteEndElement();
                        }
                    }

                    xmlWriter.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Formats only the RGB channels as two-digit uppercase hex and drops alpha, e.g. R=255,
        /// G=0, B=128 gives "#FF0080".
        /// </summary>
        private string ColorToHtml(Color color)
        {
            return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }

        /// <summary>
        /// Splits an element into child elements and direct parameters and returns the title used
        /// for a nested table. Groups return their GroupName displayed value, or the Id when they
        /// have none. Configurations return their Id, or null when HideNodeWithNoChild is on and
        /// they have no children. Other element types get an empty child list and null parameters.
        /// subDataSets is never null on return; subParams may be null.
        /// </summary>
        private string GetChildDataElements(IElement dataSet, out IList<IElement> subDataSets, out IList<IParameter> subParams)
        {
            string elementTitle = dataSet.Id;
            subDataSets = new List<IElement>();
            subParams = null;

            if (dataSet is IGroup)
            {
                // Read before the branch because both branches for groups use it for the title.
                IExtendedAttribute extendedGroupNameAttrib = ((IGroup)dataSet).GetAttribute("GroupName");

                IList<IGroup> subgroups = ((IGroup)dataSet).GetSubgroups();
                IList<IParameter> parameters = ((IGroup)dataSet).GetParameters();

                // With HideNodeWithNoChild, a subgroup is skipped when its HideGroupStatus
                // attribute is true or when it has nothing visible below it. The direct parameters
                // are still all passed on and are filtered later, row by row.
                if (m_tableSetting.HideNodeWithNoChild)
                {
                    foreach (IGroup subgroup in subgroups)
                    {
                        bool hideGroupStatus = false;
                        // A missing HideGroupStatus attribute counts as false, so the subgroup is
                        // kept unless the recursive check hides it.
                        IAttribute attr = subgroup.GetAttribute("HideGroupStatus");

                        if (attr != null) hideGroupStatus = attr.AsBoolean();

                        if (hideGroupStatus == false && HideNodeWithNoChild(subgroup) == false)
                            subDataSets.Add(subgroup);
                    }

                    subParams = parameters;

                    //si extendedGroupNameAttrib est différent de nul on recupère la valeur d'attribut
                    if (extendedGroupNameAttrib != null)
                    {
                        elementTitle = extendedGroupNameAttrib.AsDisplayedValue();
                    }
                }
                else
                {
                    // Without HideNodeWithNoChild, every subgroup is kept, even an empty or
                    // flagged one.
                    foreach (IElement child in subgroups)
                    {
                        subDataSets.Add(child);
                    }

                    subParams = parameters;

                    if (extendedGroupNameAttrib != null)
                    {
                        elementTitle = extendedGroupNameAttrib.AsDisplayedValue();
                    }
                }

            }
            else if (dataSet is IConfiguration)
            {
                // Configurations are only pruned when they are empty. Their subconfigurations are
                // never checked for hidden content.
                IList<IConfiguration> subconfigurations = ((IConfiguration)dataSet).GetSubConfigurations();
                IList<IParameter> parameters = ((IConfiguration)dataSet).GetParameters();

                // A null title also means no NestedTable wrapper in
                // WriteHierarchizedParameterTable, and subParams stays null, so nothing is written
                // for this configuration.
                if (m_tableSetting.HideNodeWithNoChild && subconfigurations.Count == 0 && parameters.Count == 0)
                {
                    elementTitle = null;
                }
                else
                {
                    foreach (IConfiguration subconfiguration in subconfigurations)
                    {
                        subDataSets.Add(subconfiguration);
                    }

                    subParams = parameters;
                }
            }

            return elementTitle;
        }
        
        /// <summary>
        /// Vérifie que les sous noeud contiennent bien des paramètres a montrer.
        /// </summary>
        private bool HideNodeWithNoChild(IGroup group)
        {
            // Returns true when the group should be hidden: it has no visible parameter and every
            // subgroup is hidden too. Subgroups are checked depth-first.
            bool hideNode = false;
            IList<IGroup> subgroups = group.GetSubgroups();
            IList<IParameter> parameters = group.GetParameters();
            bool hasParam = (parameters.Count > 0);
            bool hasSubGroup = (subgroups.Count > 0);

            // hasParam stays true only if GetParameterHiddenStatus finds at least one parameter
            // that is not flagged hidden.
            if (hasParam)
                hasParam &= GetParameterHiddenStatus(parameters);

            // A leaf group with no parameters, or only hidden ones, is hidden.
            if (hasSubGroup == false && hasParam == false)
            {
                return true;
            }

            // Any visible direct parameter keeps the group without looking at subgroups.
            if (hasParam)
                return false;

            // The first subgroup found with visible content keeps this group; if none has any, it
            // falls through to hide it.
            foreach (IGroup subgroup in subgroups)
            {
                hideNode = HideNodeWithNoChild(subgroup);

                if (hideNode == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Despite its name, returns true when at least one parameter is visible. The hide flag
        /// comes from the first column that has a HideRowElementName. It is read with AsBoolean, so
        /// HideRowElementValue plays no part here. With no such column the flag stays null and the
        /// first parameter counts as visible.
        /// </summary>
        private bool GetParameterHiddenStatus(IList<IParameter> parameters)
        {
            //Attribut de hiden dans le paramèetre ou l'Extended Attribut
            string elementName = "";

            //Nom de l'Attribut Extended
            string extendedAttribName = "";

            //Status de HideStatus pour le(s) paramètres passé en paramètre.
            bool hiddenStatus = false;

            ExtGUILibrary.Common.eElementType elementType = ExtGUILibrary.Common.eElementType.Attribute;

            //Attribut de hidden
            IAttribute hiddenAttrib = null;

            // Only the first column with a hide element is used. For an Attribute element, that
            // column's EditParamAttribName names the extended attribute whose property holds the
            // flag.
            foreach (var colSetting in m_tableSetting.ColumnSettings)
            {
                elementName = colSetting.HideRowElementName;
                if (!String.IsNullOrEmpty(elementName))
                {
                    elementType = colSetting.HideRowElementType;
                    if (elementType != ExtGUILibrary.Common.eElementType.Attribute)
                        break;

                    extendedAttribName = colSetting.EditParamAttribName;
                    break;
                }
            }

            // Stops at the first visible parameter, e.g. flags [true, true, false] return true
            // after the third; all true returns false.
            foreach (IParameter param in parameters)
            {
                if (elementType == ExtGUILibrary.Common.eElementType.Parameter && !String.IsNullOrEmpty(elementName))
                {
                    hiddenAttrib = param.GetAttribute(elementName);
                }
                else if (elementType == ExtGUILibrary.Common.eElementType.Attribute && (!String.IsNullOrEmpty(elementName) && !String.IsNullOrEmpty(extendedAttribName)))
                {
                    // The null-conditional call leaves hiddenAttrib null when the parameter has no
                    // such extended attribute, and the next line counts that as visible.
                    hiddenAttrib = param.GetAttribute(extendedAttribName)?.GetProperty(elementName);
                }

                // A missing flag or a false flag means visible.
                hiddenStatus |= hiddenAttrib == null || !hiddenAttrib.AsBoolean();
                if (hiddenStatus)
                    break;
            }

            return hiddenStatus;
        }

        /// <summary>
        /// Collects parameters depth-first: the element's own parameters first, then each kept
        /// child's subtree in order. It uses the same pruning as GetChildDataElements.
        /// </summary>
        private IList<IParameter> GetParametersList(IElement dataSet)
        {
            List<IParameter> parametersFound = new List<IParameter>();

            IList<IElement> subDataSets = null;
            IList<IParameter> subParams = null;

            GetChildDataElements(dataSet, out subDataSets, out subParams);

            if (subParams != null)
            {
                parametersFound.AddRange(subParams);
            }

            if (subDataSets != null)
            {
                foreach (IElement subData in subDataSets)
                {
                    parametersFound.AddRange(GetParametersList(subData));
                }
            }

            return parametersFound;
        }

        /// <summary>
        /// Flat mode writes every parameter under the element as one batch, so the comparer sorts
        /// across all groups rather than within each one.
        /// </summary>
        private void WriteFlatParameterTable(XmlTextWriter xmlWriter, IElement dataSet)
        {
            List<IParameter> paramList = new List<IParameter>();
            paramList.AddRange(GetParametersList(dataSet));
            WriteParameters(xmlWriter, paramList);
        }

        /// <summary>
        /// Entry point for hierarchical mode: the root is not wrapped in a NestedTable, and level
        /// -1 makes its direct children level 0.
        /// </summary>
        private void WriteHierarchizedParameterTable(XmlTextWriter xmlWriter, IElement dataSet)
        {
            WriteHierarchizedParameterTable(xmlWriter, dataSet, false, -1);
        }

        /// <summary>
        /// Writes the element's own parameters first, then one NestedTable per child, each wrapping
        /// its own parameters and deeper children. Parameters are sorted per element, not across
        /// the tree.
        /// </summary>
        private void WriteHierarchizedParameterTable(XmlTextWriter xmlWriter, IElement dataSet, bool bNested, int level)
        {
            string elementTitle = string.Empty;
            IList<IElement> subDataSets = null; 
            IList<IParameter> subParams = null;

            elementTitle = GetChildDataElements(dataSet, out subDataSets, out subParams);

            // A wrapper is opened only for nested elements with a non-empty title. An untitled
            // child still writes its rows, but inline in the parent's block.
            if (bNested && !String.IsNullOrEmpty(elementTitle))
            {
                // Indentation is six non-breaking spaces per level, then ">" and two more, e.g.
                // level 0 gives ">  " and level 1 gives six spaces before the marker.
                string sPrefix = new string('\u00A0', level * 6) + ">" + new string('\u00A0', 2);
                // ToArgb gives AARRGGBB; dropping the first two hex digits removes alpha, e.g.
                // 0xFF3366CC becomes "#3366CC".
                string sBgColor = "#" + m_tableSetting.GroupBarMainColor.ToArgb().ToString("X8").Substring(2); 

                xmlWriter.WriteStartElement(_XMLELEMENT_NESTEDTABLE);
                xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_ID, dataSet.Id);
                xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_PREFIX, sPrefix);
                xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_LABEL, elementTitle);
                xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_COLSPAN, m_tableSetting.GetVisibleColumnCount().ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_BGCOLOR, sBgColor); 
            }

            // Rows are written inside the open NestedTable, before any child tables, so a group's
            // own parameters come before its subgroups.
            if (subParams != null)
            {
                List<IParameter> paramList = new List<IParameter>();
                paramList.AddRange(subParams);
                WriteParameters(xmlWriter, paramList);
            }

            if (subDataSets != null)
            {
                // Each child goes one level deeper, which widens its prefix.
                foreach (IElement subData in subDataSets)
                {
                    WriteHierarchizedParameterTable(xmlWriter, subData, true, level + 1);
                }
            }

            // Closes the wrapper only under the same condition that opened it, which keeps the XML
            // balanced.
            if (bNested && !String.IsNullOrEmpty(elementTitle))
            {
                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Placeholder returned when the arguments are too few or the element cannot be found. It
        /// has the same root, an empty FdtDocumentVariables and an empty TableHeader, so a consumer
        /// can read it the same way.
        /// </summary>
        private string GetXmlEmptyDataTable()
        {
            StringBuilder sb = new StringBuilder();
            XmlTextWriter xmlWriter = new XmlTextWriter(new StringWriter(sb));

            xmlWriter.WriteStartElement(_XMLELEMENT_PARAMTABLE);
            xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_ID, "Empty");
            xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_LABEL, "Empty");

            xmlWriter.WriteStartElement(_XMLELEMENT_FDTDOCVAR);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement(_XMLELEMENT_TABLEHEADER);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
            return sb.ToString();
        }
        #endregion

        #region protected methods
        /// <summary>
        /// Bitmap columns are centred. Every other column, and any id with no column setting, is
        /// left-aligned.
        /// </summary>
        protected virtual string GetColumnAlignment(string columnId)
        {
            string alignment = _ALIGN_LEFT;

            var colSetting = m_tableSetting.GetColumnSetting(columnId);
            if (colSetting != null)
            {
                if (colSetting.StyleType == ExtGUILibrary.Common.StyleDefinitionSetting.eStyleType.Bitmap)
                {
                    alignment = _ALIGN_CENTER;
                }
            }

            return alignment;
        }

        /// <summary>
        /// The base class maps no document variable, so FdtDocumentVariables stays empty unless a
        /// derived class returns ids.
        /// </summary>
        protected virtual string GetFdtDocumentVariableMapping(eFdtDocVariable fdtDocVariable)
        {
            return null;
        }

        /// <summary>
        /// Needs m_elementToPrint and m_tableSetting set by DoExecute. Writes the root with the
        /// element id and title, then the document variable mappings, then one header per visible
        /// column, then the rows.
        /// </summary>
        protected virtual string GetXmlDataTable()
        {
            StringBuilder sb = new StringBuilder();
            XmlTextWriter xmlWriter = new XmlTextWriter(new StringWriter(sb));

            // Pairs each eFdtDocVariable with the fdtId name written for it; a variable whose
            // mapping is null or empty is left out.
            Dictionary<eFdtDocVariable, string> fdtDocumentVariablesId = new Dictionary<eFdtDocVariable, string> 
            {
                { eFdtDocVariable.FdtDocVar_Name, _XMLELEMENTATTRIB_FDTNAME},
                { eFdtDocVariable.FdtDocVar_Descriptor, _XMLELEMENTATTRIB_FDTDESC},
                { eFdtDocVariable.FdtDocVar_Display, _XMLELEMENTATTRIB_FDTDISP},
                { eFdtDocVariable.FdtDocVar_Unit, _XMLELEMENTATTRIB_FDTUNIT},
                { eFdtDocVariable.FdtDocVar_LowerRange, _XMLELEMENTATTRIB_FDTMIN},
                { eFdtDocVariable.FdtDocVar_UpperRange, _XMLELEMENTATTRIB_FDTMAX},
                { eFdtDocVariable.FdtDocVar_StatusFlag, _XMLELEMENTATTRIB_FDTSTATUS},
            };

            xmlWriter.WriteStartElement(_XMLELEMENT_PARAMTABLE);
            xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_ID, m_elementToPrint.Id);
            xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_LABEL, m_title);

            xmlWriter.WriteStartElement(_XMLELEMENT_FDTDOCVAR);
            foreach (eFdtDocVariable docVariableType in fdtDocumentVariablesId.Keys)
            {
                string fdtId = GetFdtDocumentVariableMapping(docVariableType);
                if (!String.IsNullOrEmpty(fdtId))
                {
                    xmlWriter.WriteStartElement(_XMLELEMENT_FDTMAPPING);
                    xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_FDTID, fdtDocumentVariablesId[docVariableType]);
                    xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_ID, fdtId);
                    xmlWriter.WriteEndElement();
                }
            }
            xmlWriter.WriteEndElement();

            // Headers are written for the same visible columns, in the same order, as the cells in
            // WriteParameters.
            xmlWriter.WriteStartElement(_XMLELEMENT_TABLEHEADER);

            foreach (var colSetting in m_tableSetting.ColumnSettings)
            {
                if (!colSetting.Hidden)
                {
                    xmlWriter.WriteStartElement(_XMLELEMENT_COLUMNHEADER);
                    xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_ID, colSetting.Id);
                    xmlWriter.WriteAttributeString(_XMLELEMENTATTRIB_LABEL, colSetting.Label);
                    xmlWriter.WriteEndElement();
                }
            }
            xmlWriter.WriteEndElement();

            // A GridMode other than Normal or Hierarchical writes no rows, only the header.
            switch (m_tableSetting.GridMode)
            {
                case ExtGUILibrary.Controls.Syncfusion.ExtPSGridGrouping.eGridMode.Normal:
                    WriteFlatParameterTable(xmlWriter, m_elementToPrint);
                break;

                case ExtGUILibrary.Controls.Syncfusion.ExtPSGridGrouping.eGridMode.Hierarchical:
                    WriteHierarchizedParameterTable(xmlWriter, m_elementToPrint);
                break;
            }

            // Closes the ParameterTable root opened at the start.
            xmlWriter.WriteEndElement();
            return sb.ToString();
        }
        #endregion

        #region class ColumnSettingComparer
        /// <summary>
        /// Orders column settings by ascending SortOrder; equal SortOrder values compare as 0.
        /// </summary>
        private class ColumnSettingComparer : Comparer<ColumnSetting>
        {
            public override int Compare(ColumnSetting x, ColumnSetting y)
            {
                return x.SortOrder.CompareTo(y.SortOrder);
            }
        }
        #endregion

        #region class SortedColumnsParameterComparer
        /// <summary>
        /// Its signature matches ServicesManager.ExecuteInternalService, so the comparer can call
        /// the service without holding the kernel.
        /// </summary>
        public delegate object[] ServicesManagerExecuteInternalService(string serviceId, params object[] arguments);
        
        /// <summary>
        /// Orders parameters column by column, by ascending SortOrder, over visible columns whose
        /// SortOrder is above zero; the first column that tells two parameters apart decides.
        /// Values are compared by the displayed or display-mode text.
        /// </summary>
        protected class SortedColumnsParameterComparer : Comparer<IParameter>
        {
            private PSGridSetting m_tableSetting;
            private ServicesManagerExecuteInternalService m_executeInternalService;

            public SortedColumnsParameterComparer(PSGridSetting tableSetting, ServicesManagerExecuteInternalService executeInternalService)
            {
                m_tableSetting = tableSetting;
                m_executeInternalService = executeInternalService;
            }

            /// <summary>
            /// Example: columns A (SortOrder 2), B (1) and C (0). C is ignored and B is compared
            /// first, then A only if B ties. With no sort column, or a null table setting, every
            /// pair compares equal.
            /// </summary>
            public override int Compare(IParameter x, IParameter y)
            {
                int result = 0;
                PSRecordComparer comparer = new PSRecordComparer();
                
                List<ColumnSetting> columnSettings = new List<ColumnSetting>();

                // Reference equality short-cuts the comparison when both arguments are the same
                // object.
                if (x == y)
                {
                    result = 0; // Same object
                }
                else if (m_tableSetting != null)
                {
                    // Create sorted list of column settings
                    foreach (var colSetting in m_tableSetting.ColumnSettings)
                    {
                        // The sort column list is rebuilt on every call.
                        if (!colSetting.Hidden && colSetting.SortOrder > 0)
                        {
                            columnSettings.Add(colSetting);
                        }
                    }

                    columnSettings.Sort(new ColumnSettingComparer());

                    foreach (ColumnSetting colSetting in columnSettings)
                    {
                        bool columnIsTreeColumn = false;

                        // The edit attribute is the sort key; the display attribute is not used
                        // here.
                        IAttribute xAttrib = x.GetAttribute(colSetting.EditParamAttribName);
                        IAttribute yAttrib = y.GetAttribute(colSetting.EditParamAttribName);

                        // For a tree column with a bitmap style read from an attribute property,
                        // the style property values are compared instead when both parameters have
                        // one. The display-mode lookup is then skipped for that column.
                        if (!String.IsNullOrEmpty(colSetting.StyleElementName) &&
                            colSetting.ColumnDisplayType == ColumnSetting.eColumnDisplayType.Tree &&
                            colSetting.StyleType == ExtGUILibrary.Common.StyleDefinitionSetting.eStyleType.Bitmap &&
                            colSetting.StyleElementType == ExtGUILibrary.Common.eElementType.Attribute)
                        {
                            IAttribute xStyleAttrib = ((IExtendedAttribute)xAttrib)?.GetProperty(colSetting.StyleElementName);
                            IAttribute yStyleAttrib = ((IExtendedAttribute)yAttrib)?.GetProperty(colSetting.StyleElementName);
                            if (xStyleAttrib != null && yStyleAttrib != null)
                            {
                                xAttrib = xStyleAttrib;
                                yAttrib = yStyleAttrib;
                            }

                            columnIsTreeColumn = true;
                        }

                        // minusSort is +1 for ascending and -1 for descending. It flips every
                        // non-zero result, including the ones from missing attributes.
                        int minusSort = 1;

                        if (colSetting.SortDirection == ListSortDirection.Descending)
                        {
                            minusSort = -minusSort;
                        }

                        // When both lack the attribute the column is a tie, and the loop goes on
                        // to the next sort column.
                        if (xAttrib == null && yAttrib == null) // nothing can be done
                        {
                            result = 0;
                        }
                        else if (xAttrib == null) // Y is last
                        {
                            // When only x lacks the attribute, the result is -1 in ascending
                            // order, placing x before y, and +1 in descending order.
                            result = (-1) * minusSort;
                            break;
                        }
                        else if (yAttrib == null) // X is last
                        {
                            result = minusSort;
                            break;
                        }
                        else
                        {
                            // Get parameter attribute displayed value
                            string xValue = xAttrib.AsDisplayedValue();
                            string yValue = yAttrib.AsDisplayedValue();
                            
                            // Non-tree columns compare the display-mode text, as printed, rather
                            // than the plain displayed value.
                            if (columnIsTreeColumn == false)
                            {
                                xValue = GetDisplayModeValueOfAttribute(xAttrib);
                                yValue = GetDisplayModeValueOfAttribute(yAttrib);
                            }
                            
                            // PSRecordComparer decides the order of the two strings; a non-zero
                            // result ends the loop.
                            result = comparer.Compare(xValue, yValue);
                            
                            if (result != 0)
                            {
                                // Take in account sort order
                                result *= minusSort;
                                break;
                            }
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Returns the attribute's display-mode text from the service when a delegate was given
            /// and it returns at least one element. Otherwise, or if the call throws, it returns
            /// AsDisplayedValue().
            /// </summary>
            public string GetDisplayModeValueOfAttribute(IAttribute attribute)
            {
                string value = attribute.AsDisplayedValue();

                if (m_executeInternalService != null)
                {
                    object[] output = null;
                    try
                    {
                        output = m_executeInternalService("ParametersManagerServices",
                                                                PMServicesType.GetAttributeDisplayModeValue,
                                                                attribute);
                    }
                    catch
                    {
                        output = null;
                    }

                    if (output != null && output.Length > 0)
                    {
                        value = (string)output[0];
                    }
                }

                return value;
            }
        }
        #endregion

        #region protected override methods
        /// <summary>
        /// Expects at least five arguments: the data model, the online flag, the title, the element
        /// id and the grid configuration model; an optional sixth is the filter dictionary. Wrong
        /// types throw on the casts. Always returns a one-element array holding the XML string,
        /// which is the empty placeholder when it cannot build a table.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            // initialize empty xml data table
            string xmlDataTable = GetXmlEmptyDataTable();

            if (arguments != null && arguments.Length > 4)
            {
                IModel dataManager = (IModel)arguments[0];
                m_isDeviceOnLine = (bool)arguments[1];
                m_title = (string)arguments[2];
                string elementId = (string)arguments[3];
                IModel tableConfigurationManager = (IModel)arguments[4];


                // The grid settings are rebuilt from the configuration model on each execution,
                // before anything that reads m_tableSetting.
                m_tableSetting = new PSGridSetting();
                m_tableSetting.LoadConfiguration(tableConfigurationManager);

                //filter settings
                m_filterSettings = null;
                // The filter is reset first, so an earlier call's filter is not reused when no
                // sixth argument is given.
                if (arguments.Length > 5)
                {
                    m_filterSettings = (Dictionary<string, string>)arguments[5];
                }

                if (m_tableSetting != null)
                {
                    // The theme follows the online flag: orange when online, blue when offline.
                    if (m_isDeviceOnLine)
                    {
                        m_tableSetting.SetDefaultOrangeTheme();
                    }
                    else
                    {
                        m_tableSetting.SetDefaultBlueTheme();
                    }
                }

                if (dataManager != null)
                {
                    // The id is looked up as a group first and then as a configuration.
                    m_elementToPrint = dataManager.GetGroup(elementId);

                    if (m_elementToPrint == null)
                    {
                        m_elementToPrint = dataManager.GetConfiguration(elementId);
                    }
                }

                // Only a found element produces a real table; otherwise the empty placeholder
                // built at the start is returned.
                if (m_elementToPrint != null && m_tableSetting != null)
                {
                    xmlDataTable = GetXmlDataTable();
                }
            }

            // The caller gets the XML as the only element of the result array.
            return new object[] { xmlDataTable };
        }
        #endregion
    }
}
