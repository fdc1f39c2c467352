using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Groups;

namespace RENLAVO.SysDev.SystemTools {
    // GroupHierarchyBuilderTools
    public class GroupHierarchyBuilderTools {
        /// <summary>
        /// Enumeration of the possible data ids for the device
        /// </summary>
        public enum GroupHierarchyDeviceDataId {
            /// <summary>
            /// Ids run on from 0, so Count equals the number of real ids (2 here) and is not itself
            /// a data id.
            /// </summary>
            Label = 0,
            SelectionState,
            Count              // Don't change this value, must be the last value
        }
        /// <summary>
        /// Enumeration of the possible data ids for the groups
        /// </summary>
        public enum GroupHierarchyGroupDataId {
            /// <summary>
            /// Ids run on from 0, so Count equals the number of real ids (2 here) and is not itself
            /// a data id.
            /// </summary>
            Label = 0,
            SelectionState,
            Count              // Don't change this value, must be the last value
        }

        /// <summary>
        /// Interface of group hierarchy builder data providers
        /// 
        /// The device passes to the group hierarchy builder tools a data provider in order to provide
        /// the device and the groups data.
        /// </summary>
        public interface IGroupHierarchyBuilderDataProvider {
            /// <summary>
            /// Get the Xml group hierarchy as a string
            /// </summary>
            /// <param name="device">Device brick</param>
            /// <returns>The Xml group hierarchy as a string</returns>
            string GetGroupHierarchy(Architecture.IDeviceBrick device);
            
            /// <summary>
            /// Get the list of groups of the parent group
            /// </summary>
            /// <param name="parentGroup">Parent group</param>
            /// <returns>The list of groups of the parent group</returns>
            IList<IGroup> GetGroups(IGroup parentGroup);
            
            /// <summary>
            /// Get a given data for the device
            /// </summary>
            /// <param name="dataId">Data Id</param>
            /// <returns>The given data for the device</returns>
            string GetData(GroupHierarchyDeviceDataId dataId);
            
            /// <summary>
            /// Get a given data for the group
            /// </summary>
            /// <param name="group">IGroup</param>
            /// <param name="groupDataId">Group data Id</param>
            /// <returns>The given data</returns>
            string GetData(IGroup group, GroupHierarchyGroupDataId groupDataId);
        }

        /// <summary>
        /// Group hierarchy builder data provider base class
        /// </summary>
        public abstract class GroupHierarchyBuilderDataProviderBase : IGroupHierarchyBuilderDataProvider {
            private readonly List<IGroup> rootGroups = new List<IGroup>();            // The device root groups collection
            private readonly Architecture.IDeviceBrick device;                        // Device brick
            /// <summary>
            /// An id with no entry means "no data", and GetData then returns null.
            /// </summary>
            private readonly Dictionary<GroupHierarchyDeviceDataId, string> deviceData =
                                                                    // Dictionary of device data.
                                                                    new Dictionary<GroupHierarchyDeviceDataId, string>();

            #region Construction and Initialization

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="theDevice">Device brick</param>
            protected GroupHierarchyBuilderDataProviderBase(Architecture.IDeviceBrick theDevice) {
                device = theDevice;
            }

            #endregion

            #region IGroupHierarchyBuilderDataProvider Implementation

            /// <summary>
            /// Get the device
            /// </summary>
            protected Architecture.IDeviceBrick Device {
                get { return device; }
            }

            /// <summary>
            /// Get the root groups
            /// </summary>
            public IList<IGroup> RootGroups {
                // This returns the live list, so groups added through it are what GetGroups(null)
                // later reports as root groups.
                get { return rootGroups; }
            }

            /// <summary>
            /// Get the Xml group hierarchy as a string
            /// </summary>
            /// <param name="device">Device brick</param>
            /// <returns>The Xml group hierarchy as a string</returns>
            public abstract string GetGroupHierarchy(Architecture.IDeviceBrick device);
            /// <summary>
            /// Get a given data for the group
            /// </summary>
            /// <param name="group">IGroup</param>
            /// <param name="groupDataId">Group data Id</param>
            /// <returns>The given data</returns>
            public abstract string GetData(IGroup group, GroupHierarchyGroupDataId groupDataId);
            /// <summary>
            /// Clear the device data
            /// </summary>
            public virtual void ClearData() {
                deviceData.Clear();
            }
            /// <summary>
            /// Set the device data, or remove it when the data is null
            /// </summary>
            /// <param name="dataId">Data Id</param>
            /// <param name="data">Data</param>
            public void SetData(GroupHierarchyDeviceDataId dataId, string data) {
                // A null value removes the entry rather than storing null, so GetData cannot tell
                // "set to null" from "never set".
                bool dataIdAlreadyUsed = deviceData.ContainsKey(dataId);
                if (data != null) {
                    if (dataIdAlreadyUsed) {
                        deviceData[dataId] = data;
                    }
                    else {
                        // Add would throw on an existing key, which is why an existing id goes
                        // through the indexer instead.
                        deviceData.Add(dataId, data);
                    }
                }
                else {
                    if (dataIdAlreadyUsed) {
                        deviceData.Remove(dataId);
                    }
                }
            }

            #endregion

            #region Other public Methods

            /// <summary>
            /// Get the list of groups of the parent group.
            /// </summary>
            /// <param name="parentGroup">Parent group.
            /// If null, the returned list of groups will be the RootGroups list, else the subgroups of the parent group</param>
            /// <returns>The list of groups of the parent group</returns>
            public virtual IList<IGroup> GetGroups(IGroup parentGroup) {
                // A new list is built on each call, so a caller changing the result does not
                // change RootGroups.
                var groups = new List<IGroup>();
                if (parentGroup != null) {
                    groups.AddRange(parentGroup.GetSubgroups());
                }
                else {
                    groups.AddRange(rootGroups);
                }

                return groups;
            }
            #endregion

            #region Private Methods

            /// <summary>
            /// Get a given data for the device
            /// </summary>
            /// <param name="dataId">Data Id</param>
            /// <returns>The given data for the device</returns>
            public string GetData(GroupHierarchyDeviceDataId dataId) {
                // An unknown id yields null, not an exception.
                string data = null;
                if (deviceData.ContainsKey(dataId)) {
                    data = deviceData[dataId];
                }

                return data;
            }

            #endregion
        }

        #region Constants

        #region Function Names

        private const string _FunctionNameBuildDeviceSelectableGroupHierarchy = "BuildDeviceGroupHierarchy";
        private const string _FunctionNameWriteDeviceSelectedGroupHierarchyRootNodeStart = "WriteDeviceGroupHierarchyRootNodeStart";
        private const string _FunctionNameBuildSelectableGroupHierarchy = "BuildGroupHierarchy";

        #endregion

        #region Parameter Names

        private const string _ParameterNameSelectableGroupHierarchyDataProvider = "selectableGroupHierarchyDataProvider";

        #endregion

        #region Error Messages

        private const string _ErrorMsgParameterCanNotBeNull = "{0}-{1} : parameter \"{2}\" can not be null.";
        private const string _ErrorMsgCanNotRetrieveLabelForGroup = "{0}-{1} : can not retrieve the label for the group \"{2}\".";
        private const string _ErrorMsgCanNotRetrieveLabelForDevice = "{0}-{1} : can not retrieve the label for the device \"{2}\".";
        private const string _ErrorMsgCanBuildGroupHierarchyForGroup = "{0}-{1} : can not build the group hierarchy for the group \"{2}\".";

        #endregion

        // Default length of the Xml group hierarchy
        // This value avoid to change the string builder length too much
        private const int _GroupHierarchyStringDefaultLength = 8192;

        // Group hierarchy Xml attribute names
        public const string _GroupHierarchyVersionXmlAttributeName = "version";   // Group hierarchy version
        public const string _GroupHierarchyDeviceIdXmlAttributeName = "deviceId";   // Group hierarchy root device Id

        public const string _GroupHierarchyLabelXmlAttributeName = "label";   // Label

        // Group hierarchy selected Xml attribute
        public const string _GroupHierarchySelectedXmlAttributeName = "selected";

        // Group Xml node names and attributes
        public const string _GroupHierarchyGroupXmlNodeName = "Group";
        public const string _GroupHierarchyGroupIdXmlAttributeName = "groupId";
        public const string _GroupHierarchyDeviceXmlNodeName = "DeviceGroupHierarchy";

        public const string _GroupHierarchyCurrentVersion = "1.0.0.0";

        #endregion Constants

        #region Private Properties

        // SystemDeviceBrick
        private readonly Architecture.IDeviceBrick deviceBrick;      // The System Device brick

        #endregion

        #region Construction and Initialization

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="myDeviceBrick"> Device brick</param>
        public GroupHierarchyBuilderTools(Architecture.IDeviceBrick myDeviceBrick) {
            deviceBrick = myDeviceBrick;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the   MyDeviceBrick.
        /// </summary>
        /// <value> The   MyDeviceBrick. </value>
        public Architecture.IDeviceBrick MyDeviceBrick {
            get { return deviceBrick; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Build the device group hierarchy if any.
        /// Return the group hierarchy as a string or null if no group has to be selected
        /// </summary>
        /// <param name="groupHierarchyBuilderDataProvider">Selectable group hierarchy builder data provider</param>
        /// <returns> The group hierarchy as a string</returns>
        public string BuildDeviceGroupHierarchy(IGroupHierarchyBuilderDataProvider groupHierarchyBuilderDataProvider) {
            // 8192 is only the starting capacity; the builder still grows if the hierarchy is
            // longer.
            var groupHierarchy = new StringBuilder(_GroupHierarchyStringDefaultLength);
            // This stays false unless a root group with a label is written or a sub-device returns
            // a non-empty hierarchy, and in that case the method returns null.
            bool containsGroup = false;
            // With no XML declaration and fragment conformance, the result can itself be inserted
            // into a parent device's hierarchy through WriteRaw.
            var xmlWriterSettings = new XmlWriterSettings {
                Encoding = Encoding.UTF8,
                Indent = true,
                OmitXmlDeclaration = true,
                ConformanceLevel = ConformanceLevel.Fragment
            };
            
            var xmlWriter = XmlWriter.Create(groupHierarchy, xmlWriterSettings);
            // The root element is opened before any group so that groups and sub-device fragments
            // become its children.
            WriteDeviceGroupHierarchyRootNodeStart(groupHierarchyBuilderDataProvider, xmlWriter);

            // Build the groups hierarchy
            var groups = groupHierarchyBuilderDataProvider.GetGroups(null);
            int groupsCount = groups.Count;
            for (int groupIndex = 0; groupIndex < groupsCount; groupIndex++) {
                // BuildGroupHierarchy is the left operand so it runs for every root group; with
                // containsGroup first, || would stop evaluating once it became true and skip
                // writing the remaining groups.
                containsGroup = BuildGroupHierarchy(groupHierarchyBuilderDataProvider, groups[groupIndex], xmlWriter) || containsGroup;
            }
            
            // Retrieve the sub devices group hierarchy
            foreach (var pairSubIdDevice in deviceBrick.SubDevices) {
                // A null or empty string means the sub-device contributes nothing.
                string subDeviceGroupHierarchy = groupHierarchyBuilderDataProvider.GetGroupHierarchy(pairSubIdDevice.Value);
                var deviceContainsGroup = !string.IsNullOrEmpty(subDeviceGroupHierarchy);
                containsGroup = containsGroup || deviceContainsGroup;
                if (deviceContainsGroup) {
                    // WriteRaw neither escapes nor checks the text, so the sub-device string must
                    // already be a well-formed XML fragment, and Indent does not reformat it.
                    xmlWriter.WriteRaw(subDeviceGroupHierarchy);
                }
            }
            
            // The root is closed only after the sub-device fragments, so they are nested inside
            // DeviceGroupHierarchy.
            WriteDeviceGroupHierarchyRootNodeEnd(groupHierarchyBuilderDataProvider, xmlWriter);

            // The builder only holds the complete text after Flush; Close also ends any element
            // still open.
            xmlWriter.Flush();
            xmlWriter.Close();

            string groupHierarchyBuilt = null;

            // The XML is always written, but it is discarded when nothing was found. For example,
            // a device whose root groups all lack labels and whose sub-devices return empty
            // strings yields null, not an empty DeviceGroupHierarchy element.
            if (containsGroup) {
                groupHierarchyBuilt = groupHierarchy.ToString();
            }

            return groupHierarchyBuilt;
        }

        /// <summary>
        /// Write the selectable group hierarchy root node start
        /// </summary>
        /// <param name="groupHierarchyBuilderDataProvider"> Selectable group hierarchy builder data provider</param>
        /// <param name="xmlWriter"> Xml writer</param>
        public void WriteDeviceGroupHierarchyRootNodeStart(IGroupHierarchyBuilderDataProvider groupHierarchyBuilderDataProvider,
                                                           XmlWriter xmlWriter) {
            // Write root node of the group hierarchy
            xmlWriter.WriteStartElement(_GroupHierarchyDeviceXmlNodeName);
            string label = groupHierarchyBuilderDataProvider.GetData(GroupHierarchyDeviceDataId.Label);
            xmlWriter.WriteAttributeString(_GroupHierarchyLabelXmlAttributeName, label);

            string deviceSelected = groupHierarchyBuilderDataProvider.
                                        GetData(GroupHierarchyDeviceDataId.SelectionState);

            if (deviceSelected != null) {
                // ToLower makes a value such as "True" come out as "true"; when the state is null,
                // the selected attribute is left out.
                xmlWriter.WriteAttributeString(_GroupHierarchySelectedXmlAttributeName, deviceSelected.ToLower());
            }
            xmlWriter.WriteAttributeString(_GroupHierarchyDeviceIdXmlAttributeName, deviceBrick.FullId);
            xmlWriter.WriteAttributeString (_GroupHierarchyVersionXmlAttributeName, _GroupHierarchyCurrentVersion);
        }

        /// <summary>
        /// Write the selectable group hierarchy root node end
        /// </summary>
        /// <param name="groupHierarchyBuilderDataProvider"> Selectable group hierarchy builder data provider</param>
        /// <param name="xmlWriter"> Xml writer</param>
        public void WriteDeviceGroupHierarchyRootNodeEnd(IGroupHierarchyBuilderDataProvider groupHierarchyBuilderDataProvider,
                                                         XmlWriter xmlWriter) {
            // Write root node of the group hierarchy
            xmlWriter.WriteEndElement();    // Device
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Build the group hierarchy
        /// </summary>
        /// <param name="groupHierarchyBuilderDataProvider">Selectable group hierarchy builder data provider</param>
        /// <param name="group">Group</param>
        /// <param name="xmlWriter">Xml writer</param>
        private bool BuildGroupHierarchy(IGroupHierarchyBuilderDataProvider groupHierarchyBuilderDataProvider,
                                         IGroup group,
                                         XmlWriter xmlWriter) {
            // True only when this group itself was written; the results of the subgroups are not
            // used.
            var groupContainsSelectableCategoriesOrDomains = false;
            if (group != null) {
                // Write the group information (Label, IsSelected)
                string label = groupHierarchyBuilderDataProvider.GetData(group, GroupHierarchyGroupDataId.Label);
                string groupSelected = groupHierarchyBuilderDataProvider.GetData(group, GroupHierarchyGroupDataId.SelectionState);

                // A group with no label is skipped together with its whole subtree.
                if (label != null) {
                    xmlWriter.WriteStartElement(_GroupHierarchyGroupXmlNodeName);
                    xmlWriter.WriteAttributeString(_GroupHierarchyLabelXmlAttributeName, label);
                    if (groupSelected != null) {
                        xmlWriter.WriteAttributeString(_GroupHierarchySelectedXmlAttributeName, groupSelected.ToLower());
                    }
                    xmlWriter.WriteAttributeString(_GroupHierarchyGroupIdXmlAttributeName, group.Id);

                    // Subgroups come straight from group.GetSubgroups() and not from the
                    // provider's GetGroups, so an override of GetGroups changes only the top
                    // level.
                    var subgroups = group.GetSubgroups();
                    int subgroupCount = subgroups.Count;
                    for (int groupIndex = 0; groupIndex < subgroupCount; groupIndex++) {
                        // Each call opens and closes its own element, so the nesting of Group
                        // elements follows the group tree, with recursion depth equal to the tree
                        // depth.
                        BuildGroupHierarchy(groupHierarchyBuilderDataProvider, subgroups[groupIndex], xmlWriter);
                    }

                    xmlWriter.WriteEndElement();    // Group

                    groupContainsSelectableCategoriesOrDomains = true;
                }
            }

            return groupContainsSelectableCategoriesOrDomains;
        }

        #endregion
    }
}
