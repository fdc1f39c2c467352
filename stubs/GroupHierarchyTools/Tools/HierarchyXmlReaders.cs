// Stand-in for the host group-hierarchy tool library's readers (GroupHierarchyTools.Tools): node readers for the
// device group hierarchy documents (<DeviceGroupHierarchy> holding <Group> and sub-device <DeviceGroupHierarchy>
// elements, as RENLAVO.SysDev.SystemTools.GroupHierarchyBuilderTools writes them) and their reading context.
using System.Xml;
using Tools.Xml;

namespace GroupHierarchyTools.Tools
{
    /// <summary>
    /// Base of the contexts shared by the readers of one hierarchy document.
    /// </summary>
    public class HierarchyXmlReaderContextBase
    {
        /// <summary>Creates a context with no model version yet.</summary>
        public HierarchyXmlReaderContextBase()
        {
        }

        /// <summary>
        /// Version of the hierarchy document ("version" attribute of a DeviceGroupHierarchy element), set by the
        /// device readers when they read it; null until then.
        /// </summary>
        public string ModelVersion { get; set; }
    }

    /// <summary>
    /// Reader of a <c>DeviceGroupHierarchy</c> element: reads its attributes <c>deviceId</c>, <c>label</c>,
    /// <c>selected</c> and <c>version</c> (the latter also into the context's ModelVersion), then its children
    /// through the registered child readers.
    /// </summary>
    /// <typeparam name="TCtx">Type of the reading context.</typeparam>
    public abstract class DeviceHierarchyXmlReaderBase<TCtx> : CustomNodeReader
        where TCtx : HierarchyXmlReaderContextBase
    {
        /// <summary>Element name of a device in a hierarchy document.</summary>
        public const string DeviceNodeName = "DeviceGroupHierarchy";

        /// <summary>Creates a reader working with <paramref name="context"/>.</summary>
        protected DeviceHierarchyXmlReaderBase(TCtx context)
            : base(DeviceNodeName)
        {
            Context = context;
        }

        /// <summary>The reading context.</summary>
        protected TCtx Context { get; private set; }

        /// <summary>The "deviceId" attribute of the last element read (the device's FullId).</summary>
        protected string DeviceId { get; private set; }

        /// <summary>The "label" attribute of the last element read.</summary>
        protected string Label { get; private set; }

        /// <summary>The "selected" attribute of the last element read ("true", any case); false when absent.</summary>
        protected bool IsSelected { get; private set; }

        /// <summary>The "version" attribute of the last element read; null when absent.</summary>
        protected string Version { get; private set; }

        /// <inheritdoc />
        protected override void ReadRoot()
        {
            XmlReader reader = ProvidedXmlReader;
            DeviceId = reader.GetAttribute("deviceId");
            Label = reader.GetAttribute("label");
            IsSelected = HierarchyAttributes.IsTrue(reader.GetAttribute("selected"));
            Version = reader.GetAttribute("version");
            if (Version != null && Context != null)
            {
                Context.ModelVersion = Version;
            }
        }
    }

    /// <summary>
    /// Reader of a <c>Group</c> element: reads its attributes <c>groupId</c>, <c>label</c> and <c>selected</c>, then
    /// its children through the registered child readers.
    /// </summary>
    /// <typeparam name="TCtx">Type of the reading context.</typeparam>
    public abstract class GroupHierarchyXmlReaderBase<TCtx> : CustomNodeReader
        where TCtx : HierarchyXmlReaderContextBase
    {
        /// <summary>Element name of a group in a hierarchy document.</summary>
        public const string GroupNodeName = "Group";

        /// <summary>Creates a reader working with <paramref name="context"/>.</summary>
        protected GroupHierarchyXmlReaderBase(TCtx context)
            : base(GroupNodeName)
        {
            Context = context;
        }

        /// <summary>The reading context.</summary>
        protected TCtx Context { get; private set; }

        /// <summary>The "groupId" attribute of the last element read.</summary>
        protected string GroupId { get; private set; }

        /// <summary>The "label" attribute of the last element read.</summary>
        protected string Label { get; private set; }

        /// <summary>The "selected" attribute of the last element read ("true", any case); false when absent.</summary>
        protected bool IsSelected { get; private set; }

        /// <inheritdoc />
        protected override void ReadRoot()
        {
            XmlReader reader = ProvidedXmlReader;
            GroupId = reader.GetAttribute("groupId");
            Label = reader.GetAttribute("label");
            IsSelected = HierarchyAttributes.IsTrue(reader.GetAttribute("selected"));
        }
    }

    /// <summary>
    /// Attribute value helpers of the hierarchy documents.
    /// </summary>
    internal static class HierarchyAttributes
    {
        /// <summary>True for "true" or "1" (any case, surrounding blanks ignored).</summary>
        public static bool IsTrue(string value)
        {
            if (value == null)
            {
                return false;
            }

            string trimmed = value.Trim();
            return string.Equals(trimmed, "true", System.StringComparison.OrdinalIgnoreCase) || trimmed == "1";
        }
    }
}
