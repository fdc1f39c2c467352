/*
 * Builds an XML topology table for printing. DoExecute takes a configuration and a title and
 * stores them in protected fields. When the configuration is present, it calls GetXmlDataTable,
 * which reads the overridable image paths and descriptor list and writes one TopologyInfo row per
 * descriptor; otherwise it returns an empty TopologyTable element. TopologyDescriptor holds one
 * row's label, value and optional background colour.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;
using ParametersManager.Valorizations.Configurations;

namespace RENLAVO.SysDev.System
{
    public abstract class GetTopologyTableToPrint : SynchronousService
    {
        private const string _SERVICE_ID = "SystemGetTopologyTableToPrint";

        private readonly IDeviceBrick m_deviceBrick;
        /// <summary>
        /// Set by DoExecute before GetXmlDataTable runs, so overrides of the descriptor and image
        /// properties can read the current configuration and title.
        /// </summary>
        protected IConfiguration m_topologyConfig;
        protected String m_title = string.Empty;

        protected const string _XMLELEMENT_TOPOLOGYTABLE = "TopologyTable";
        protected const string _XMLELEMENT_TOPOLOGYINFO = "TopologyInfo";

        protected const string _XMLELEMENTATTRIB_ID = "id";
        protected const string _XMLELEMENTATTRIB_DESC = "descriptor";
        protected const string _XMLELEMENTATTRIB_VALUE = "value";
        protected const string _XMLELEMENTATTRIB_BGCOLOR = "bgcolor";
        protected const string _XMLELEMENTATTRIB_DRIVEIMG = "driveImagePath";
        protected const string _XMLELEMENTATTRIB_BRANDIMG = "brandImagePath";

        public GetTopologyTableToPrint(IDeviceBrick serviceOwner)
            : base(_SERVICE_ID, serviceOwner) 
        {
            m_deviceBrick = serviceOwner;
        }

        /// <summary>
        /// Gets an empty XML data table.
        /// </summary>
        /// <returns></returns>
        private String GetXmlEmptyDataTable()
        {
            StringBuilder sb = new StringBuilder();
            XmlTextWriter xtw = new XmlTextWriter(new StringWriter(sb));
            xtw.WriteStartElement(_XMLELEMENT_TOPOLOGYTABLE);

            xtw.WriteEndElement();
            return sb.ToString();
        }

        /// <summary>
        /// The base class returns null for all three properties, which yields a table with no image
        /// attributes and no rows; subclasses override them to fill it.
        /// </summary>
        protected virtual IList<TopologyDescriptor> TopologyDescriptors => null;
        protected virtual string BrandImagePath => null;

        protected virtual string DriveImagePath => null;

        protected virtual string GetXmlDataTable()
        {
            StringBuilder sb = new StringBuilder();
            XmlTextWriter xtw = new XmlTextWriter(new StringWriter(sb));
            string brandImagePath = BrandImagePath;
            string driveImagePath = DriveImagePath;
            IList<TopologyDescriptor> topologyInfo = TopologyDescriptors;
            
            int i = 0;
            
            xtw.WriteStartElement(_XMLELEMENT_TOPOLOGYTABLE);
            // Image attributes are written only for non-empty paths, which the kernel converts to
            // absolute bitmap paths.
            if (!String.IsNullOrEmpty(driveImagePath))
            {
                xtw.WriteAttributeString(_XMLELEMENTATTRIB_DRIVEIMG, kernel.GetFullAbsoluteBitmapsPath(driveImagePath));
            }
            if (!String.IsNullOrEmpty(brandImagePath))
            {
                xtw.WriteAttributeString(_XMLELEMENTATTRIB_BRANDIMG, kernel.GetFullAbsoluteBitmapsPath(brandImagePath));
            }
            if (topologyInfo != null)
            {
                foreach (TopologyDescriptor descriptors in topologyInfo)
                {
                    xtw.WriteStartElement(_XMLELEMENT_TOPOLOGYINFO);
                    // Rows are numbered from zero in list order, so two descriptors get ids "0"
                    // and "1".
                    xtw.WriteAttributeString(_XMLELEMENTATTRIB_ID, i.ToString(CultureInfo.InvariantCulture));
                    xtw.WriteAttributeString(_XMLELEMENTATTRIB_DESC, descriptors.Label);
                    xtw.WriteAttributeString(_XMLELEMENTATTRIB_VALUE, descriptors.Value);
                    // With the two-argument constructor the colour is null, so no bgcolor
                    // attribute is written.
                    if (descriptors.BackgroundColor != null)
                    {
                        xtw.WriteAttributeString(_XMLELEMENTATTRIB_BGCOLOR, descriptors.BackgroundColor);
                    }
                    xtw.WriteEndElement();
                    i++;
                }
            }

            xtw.WriteEndElement();
            return sb.ToString();
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            string xml = GetXmlEmptyDataTable();
            // Both a configuration and a title are needed. Fewer than two arguments, or a null
            // configuration, returns the empty table, and a non-string title makes the cast throw.
            if ((arguments != null) && (arguments.Length > 1))
            {
                m_topologyConfig = (IConfiguration)arguments[0];
                m_title = (string)arguments[1];
                if (m_topologyConfig != null)
                {
                    xml = GetXmlDataTable();
                }
            }
            // The array is a string[] viewed as object[], so storing a non-string in it later
            // would throw ArrayTypeMismatchException.
            object[] data = new string[] { xml };
            return data;
        }
    }

    /// <summary>
    /// A read-only table row: the setters are private, so all values are fixed at construction.
    /// </summary>
    public class TopologyDescriptor
    {
        public TopologyDescriptor(string label, string value)
        {
            Label = label;
            Value = value;
            BackgroundColor = null;
        }

        public TopologyDescriptor(string label, string value, string bkgColor) : this(label, value)
        {
            BackgroundColor = bkgColor;
        }

        public string Label { get; private set; }
        public string Value { get; private set; }
        public string BackgroundColor { get; private set; }
    }
}
