/*
 * Implements a device brick that reads its parameter, dependency, help, function, GUI and print
 * file lists from an XML context, loads them into the consumed ports, and releases them again on
 * shutdown. OnLoadContext fills the file lists that LoadPMAndDE, LoadHelpPM and
 * LoadDataInLinkedBricks read later; InitializeDevice then loads extra data, function services,
 * views and printable data, builds the PM tree and reads scope support. Start prepares the data
 * providers that GetFactorySettings and GetMacroConfigurations use to export group hierarchies.
 * ApplyFactorySettings and ApplyMacroConfigurations parse such hierarchies with nested readers
 * that pass each Group to a kernel service and recurse into sub-devices. The device also tracks
 * parameter edits to start synchronized writes on a new thread, raises save requests when
 * persisted values change, and builds print data through registered provider functions.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.IO;
using System.Globalization;
using System.Text;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Threading;

using CommonDomain.HelpManager.Architecture;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using CD.PrintManager.Services;
using CD.PrintManager.Architecture;
using CD.PrintManager.Tools;
using DD.FM.Architecture;
using RENLAVO.SysDev.Device;
using RENLAVO.SysDev.DeviceServices;
using RENLAVO.SysDev.SystemTools;
using DD.ProtMgr.Architecture;
using RENLAVO.SysDev.Scope.Device;
using RENLAVO.SysDev.Scope.ScopeInterface;
using GroupHierarchyTools.Tools;
using GUIManager.Architecture;
using GUIManager.Common;
using DependenciesEngine;
using ParametersManager.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using Tools.Xml;

namespace RENLAVO.SysDev.Architecture
{
    /// <summary>
    /// Implementation of a device.
    /// </summary>
    public class DeviceBrick : Brick, IDeviceBrick, IServiceOwner, IDataToPrintProvider
    {
        #region Private classes & structures
        /// <summary>
        /// Supplies the macro-configuration hierarchy to the group hierarchy builder. The hierarchy
        /// string comes from the device's GetMacroConfigurations, and each group's data is either a
        /// label attribute path or a selection flag. DeviceBrick owns one instance and resets
        /// RootGroups, data, collector and SelectedGroups at the start of every
        /// GetMacroConfigurations call, so the state below holds only for the current export.
        /// </summary>
        protected class MacroConfigurationsGroupHierarchyBuilderDataProvider : GroupHierarchyBuilderTools.GroupHierarchyBuilderDataProviderBase
        {
            #region Internal construction and access

            /// <summary>
            /// Instanciate a new provider.
            /// </summary>
            public MacroConfigurationsGroupHierarchyBuilderDataProvider(IDeviceBrick theDevice)
                : base(theDevice)
            {
            }

            /// <summary>
            /// Access to the selected groups.
            /// </summary>
            public IList<string> SelectedGroups
            {
                get { return selectedGroups; }
                set { selectedGroups = value; }
            }

            /// <summary>
            /// Access to the hierarchy data providers collector.
            /// </summary>
            public IHierarchyDataProvidersCollector HierarchyDataProvidersCollector
            {
                get { return hierarchyDataProvidersCollector; }
                set { hierarchyDataProvidersCollector = value; }
            }
            #endregion
            #region IGroupHierarchyBuilderDataProvider mambers implementation

            /// <summary>
            /// Builder of a device group hierarchy.
            /// </summary>
            /// <param name="device">The device to work on.</param>
            /// <returns>The managed device group hierarchy.</returns>
            public override string GetGroupHierarchy(IDeviceBrick device)
            {
                // Stays null for a null device, so the caller gets no hierarchy instead of an
                // exception.
                string groupHierarchy = null;

                if (device != null)
                {
                    // Delegates to the device with the collector that GetMacroConfigurations last
                    // assigned to this provider; the collector is null if none has been assigned
                    // yet.
                    groupHierarchy = device.GetMacroConfigurations(hierarchyDataProvidersCollector);
                }

                return groupHierarchy;
            }

            /// <summary>
            /// Builder of a group data.
            /// </summary>
            /// <param name="group">The group to work on.</param>
            /// <param name="groupDataId">Id of the data.</param>
            /// <returns>Group data, "null" if data not managed or not found.</returns>
            public override string GetData(IGroup group, GroupHierarchyBuilderTools.GroupHierarchyGroupDataId groupDataId)
            {
                string retour = null;

                // Only Label and SelectionState are answered; any other data id yields null.
                switch (groupDataId)
                {
                    case GroupHierarchyBuilderTools.GroupHierarchyGroupDataId.Label:
                        #region Label identify
                        string labelAttributeId = null;
                        // Root groups, which GetMacroConfigurations adds to RootGroups, use one
                        // fixed label attribute; every other group embeds its id in the attribute
                        // name, e.g. group "Speed" gives "MacroConfiguration_Speed_Label".
                        if (RootGroups.Contains(group))
                        {
                            labelAttributeId = _RootLabelAttributeName;
                        }
                        else
                        {
                            labelAttributeId = string.Format(CultureInfo.InvariantCulture, _LabelAttributeIdFormat, group.Id);
                        }
                        // The value returned is not the label text but a path naming the label
                        // attribute in the device's PM: the PM id, then the DeviceParameters model
                        // node, the group node and the attribute node.
                        string attributePathId = ElementPath._CreatePathFromNodes(
                            Device.ParametersManager.PMId,
                            ElementPath._CreateNode("MDL", _GroupLabelAttributeModel),
                            ElementPath._CreateNode("GRP", group.Id),
                            ElementPath._CreateNode("ATB", labelAttributeId));
                        retour = attributePathId;
                        #endregion
                        break;
                    case GroupHierarchyBuilderTools.GroupHierarchyGroupDataId.SelectionState:
                        #region Selection identify
                        // Without a selection list the state stays null rather than "false".
                        if (selectedGroups != null)
                        {
                            // Lower-cased bool text: a group id found in the list gives "true",
                            // any other gives "false".
                            retour = selectedGroups.Contains(group.Id).ToString().ToLower();
                        }
                        #endregion
                        break;
                    default:
                        retour = null;
                        break;
                }

                return retour;
            }
            #endregion

            #region Private consts

            private const string _FunctionNameGetGroupHierarchy = "GetGroupHierarchy";
            private const string _FunctionNameGetData = "GetData";
            private const string _ParameterNameDevice = "device";
            private const string _ParameterNameGroup = "group";
            private const string _ErrorMsgParameterCanNotBeNull = "{0}-{1} : parameter \"{2}\" can not be null.";
            /// <summary>
            /// Attribute ids used for labels in GetData; {0} in the format receives the group id.
            /// </summary>
            private const string _RootLabelAttributeName = "MacroConfigurations_Label";
            private const string _LabelAttributeIdFormat = "MacroConfiguration_{0}_Label";
            private const string _GroupLabelAttributeModel = "DeviceParameters";

            #endregion

            #region Private fields

            private IHierarchyDataProvidersCollector hierarchyDataProvidersCollector = null;
            private IList<string> selectedGroups = null;

            #endregion
        }

        /// <summary>
        /// Same logic as the macro-configuration provider, but the hierarchy comes from the
        /// device's GetFactorySettings and labels use the factory-settings attribute names, e.g.
        /// group "Motor" maps to "FactorySetting_Motor_Label". DeviceBrick resets this provider's
        /// roots, data, collector and selection before each GetFactorySettings build.
        /// </summary>
        protected class FactorySettingsGroupHierarchyBuilderDataProvider : GroupHierarchyBuilderTools.GroupHierarchyBuilderDataProviderBase
        {
            #region Internal construction and access

            /// <summary>
            /// Instanciate a new provider.
            /// </summary>
            public FactorySettingsGroupHierarchyBuilderDataProvider(IDeviceBrick theDevice)
                : base(theDevice)
            {
            }

            /// <summary>
            /// Access to the selected groups.
            /// </summary>
            public IList<string> SelectedGroups
            {
                get { return selectedGroups; }
                set { selectedGroups = value; }
            }

            /// <summary>
            /// Access to the hierarchy data providers collector.
            /// </summary>
            public IHierarchyDataProvidersCollector HierarchyDataProvidersCollector
            {
                get { return hierarchyDataProvidersCollector; }
                set { hierarchyDataProvidersCollector = value; }
            }
            #endregion
            #region IGroupHierarchyBuilderDataProvider mambers implementation

            /// <summary>
            /// Builder of a device group hierarchy.
            /// </summary>
            /// <param name="device">The device to work on.</param>
            /// <returns>The managed device group hierarchy.</returns>
            public override string GetGroupHierarchy(IDeviceBrick device)
            {
                string groupHierarchy = null;

                if (device != null)
                {
                    // Uses the collector assigned by the most recent GetFactorySettings call; null
                    // if none has been set.
                    groupHierarchy = device.GetFactorySettings(hierarchyDataProvidersCollector);
                }

                return groupHierarchy;
            }

            /// <summary>
            /// Builder of a group data.
            /// </summary>
            /// <param name="group">The group to work on.</param>
            /// <param name="groupDataId">Id of the data.</param>
            /// <returns>Group data, "null" if data not managed or not found.</returns>
            public override string GetData(IGroup group, GroupHierarchyBuilderTools.GroupHierarchyGroupDataId groupDataId)
            {
                string retour = null;

                switch (groupDataId)
                {
                    case GroupHierarchyBuilderTools.GroupHierarchyGroupDataId.Label:
                        #region Label identify
                        string labelAttributeId = null;
                        // A root group, as added by GetFactorySettings, takes the fixed
                        // FactorySettings_Label attribute instead of a per-group attribute.
                        if (RootGroups.Contains(group))
                        {
                            labelAttributeId = _RootLabelAttributeName;
                        }
                        else
                        {
                            labelAttributeId = string.Format(CultureInfo.InvariantCulture, _LabelAttributeIdFormat, group.Id);
                        }
                        // Builds the path to the label attribute in the DeviceParameters model of
                        // the device's PM, not the label text itself.
                        string attributePathId = ElementPath._CreatePathFromNodes(
                            Device.ParametersManager.PMId,
                            ElementPath._CreateNode("MDL", _GroupLabelAttributeModel),
                            ElementPath._CreateNode("GRP", group.Id),
                            ElementPath._CreateNode("ATB", labelAttributeId));
                        retour = attributePathId;
                        #endregion
                        break;
                    case GroupHierarchyBuilderTools.GroupHierarchyGroupDataId.SelectionState:
                        #region Selection identify
                        // With no selection list assigned, the selection state stays null.
                        if (selectedGroups != null)
                        {
                            // Yields "true" or "false" in lower case, depending on whether the
                            // group id is in the selected list.
                            retour = selectedGroups.Contains(group.Id).ToString().ToLower();
                        }
                        #endregion
                        break;
                    default:
                        retour = null;
                        break;
                }

                return retour;
            }
            #endregion

            #region Private consts

            private const string _FunctionNameGetGroupHierarchy = "GetGroupHierarchy";
            private const string _FunctionNameGetData = "GetData";
            private const string _ParameterNameDevice = "device";
            private const string _ParameterNameGroup = "group";
            private const string _ErrorMsgParameterCanNotBeNull = "{0}-{1} : parameter \"{2}\" can not be null.";
            /// <summary>
            /// Label attribute ids; {0} in the format takes the group id.
            /// </summary>
            private const string _RootLabelAttributeName = "FactorySettings_Label";
            private const string _LabelAttributeIdFormat = "FactorySetting_{0}_Label";
            private const string _GroupLabelAttributeModel = "DeviceParameters";

            #endregion

            #region Private fields

            private IHierarchyDataProvidersCollector hierarchyDataProvidersCollector = null;
            private IList<string> selectedGroups = null;

            #endregion
        }

        /// <summary>
        /// Turns a service id into a predicate usable with List.Exists: set SearchedServiceId, then
        /// pass HasSameServiceId. LoadDataInLinkedBricks reuses a single instance and changes the
        /// id before each test.
        /// </summary>
        private class ServiceListSearch
        {
            #region Acces

            /// <summary>
            /// Access to the service id to search.
            /// </summary>
            public string SearchedServiceId
            {
                get { return searchedServiceId; }
                set { searchedServiceId = value; }
            }
            #endregion

            #region Test service access

            /// <summary>
            /// Search if two service id are the same.
            /// </summary>
            /// <param name="testedService">The tested service.</param>
            /// <returns>true if the services id are the same, false otherwize.</returns>
            public bool HasSameServiceId(RENLAVO.SysDev.Device.IFunctionService testedService)
            {
                bool isTheSame = false;

                // A null searched id matches nothing, so Exists reports false and the service with
                // that id is treated as new.
                if (searchedServiceId != null)
                {
                    // Ordinal, case-sensitive string comparison between the tested service's Id
                    // and the searched id.
                    isTheSame = testedService.Id.Equals(searchedServiceId);
                }

                return isTheSame;
            }
            #endregion

            #region Private fields

            private string searchedServiceId;

            #endregion
        }

        /// <summary>
        /// Shared state for one ApplyFactorySettings pass: every loader built for that pass gets
        /// the same context, which holds the target device, the kernel that runs the apply service,
        /// and the online flag that is passed on to sub-devices.
        /// </summary>
        private class FactorySettingsXmlReaderContext : HierarchyXmlReaderContextBase
        {
            #region Construction

            // <summary>
            // Initialization of the context.
            // </summary>
            // <param name="myDevice">The device to work on.</param>
            // <param name="myKernel">The reference to the kernel.</param>
            // <param name="onlineState">The online state.</param>
            public FactorySettingsXmlReaderContext(IDeviceBrick myDevice, IKernel myKernel, bool onlineState)
            {
                // Fields are readonly, so a context is bound to one device, kernel and online
                // state for its whole life.
                device = myDevice;
                kernel = myKernel;
                isOnline = onlineState;
            }

            #endregion

            #region Context provider

            public bool IsOnline
            {
                get { return isOnline; }
            }
            /// <summary>
            /// Linear search of the device's sub-devices by FullId; the first match wins and the
            /// result is null when none matches.
            /// </summary>
            public IDeviceBrick GetSubDevice(string deviceFullId)
            {
                IDeviceBrick subDevice = null;

                foreach (IDeviceBrick currentDevice in device.SubDevices.Values)
                {
                    if (currentDevice.FullId.Equals(deviceFullId))
                    {
                        subDevice = currentDevice;
                        break;
                    }
                }

                return subDevice;
            }
            public void ApplyFactorySettings(string factorySettingsHierarchy)
            {
                // Applies one Group fragment by running the internal ApplyFactorySettingsService,
                // passing the device in the first two argument positions, then the online flag,
                // the Group XML and the ModelVersion from the base context.
                kernel.ServicesManager.ExecuteInternalService(
                    _ApplyFactorySettingsServiceId,
                    device,
                    device,
                    isOnline,
                    factorySettingsHierarchy,
                    ModelVersion);
            }
            #endregion

            #region Private fields

            private readonly IDeviceBrick device;
            private readonly IKernel kernel;
            private readonly bool isOnline;

            #endregion
        }

        /// <summary>
        /// Base reader for a DeviceGroupHierarchy element: it registers a reader for Group children
        /// that sends each group to the apply service. Both the top-level device loader and the
        /// sub-device loader derive from it.
        /// </summary>
        private class FactorySettingsDeviceBaseXmlLoader : DeviceHierarchyXmlReaderBase<FactorySettingsXmlReaderContext>
        {
            #region Construction

            /// <summary>
            /// Initialization of the context.
            /// </summary>
            /// <param name="myContext">The context to work on.</param>
            public FactorySettingsDeviceBaseXmlLoader(FactorySettingsXmlReaderContext myContext)
                : base(myContext)
            {
                // Child nodes must be visited for the registered Group reader to run.
                HasChilds = true;

                // A static provider hands the same FactorySettingsXmlLoader instance to every
                // matching child, and name checking lets only elements named Group reach it.
                CustomNodeReader.StaticReaderProvider factorySettingsXmlLoaderProvider = new CustomNodeReader.StaticReaderProvider(new FactorySettingsXmlLoader(myContext));
                factorySettingsXmlLoaderProvider.NodeName = "Group";
                factorySettingsXmlLoaderProvider.MustCheckNodeName = true;

                RegisterChildReader(factorySettingsXmlLoaderProvider);
            }
            #endregion
        }

        /// <summary>
        /// Reader for this device's own hierarchy: besides Group children it handles nested
        /// DeviceGroupHierarchy elements, which describe sub-devices and go to
        /// FactorySettingsSubDeviceXmlLoader.
        /// </summary>
        private class FactorySettingsDeviceXmlLoader : FactorySettingsDeviceBaseXmlLoader
        {
            #region Construction

            /// <summary>
            /// Initialization of the context.
            /// </summary>
            /// <param name="myContext">The context to work on.</param>
            public FactorySettingsDeviceXmlLoader(FactorySettingsXmlReaderContext myContext)
                : base(myContext)
            {
                // Nested device hierarchies are routed to the sub-device loader, which applies
                // them on the matching sub-device rather than on this one.
                CustomNodeReader.StaticReaderProvider factorySettingsXmlLoaderProvider = new CustomNodeReader.StaticReaderProvider(new FactorySettingsSubDeviceXmlLoader(myContext));
                factorySettingsXmlLoaderProvider.NodeName = "DeviceGroupHierarchy";
                factorySettingsXmlLoaderProvider.MustCheckNodeName = true;

                RegisterChildReader(factorySettingsXmlLoaderProvider);
            }
            #endregion
        }

        /// <summary>
        /// Reader for a nested DeviceGroupHierarchy element: if that sub-device is selected, its
        /// whole fragment is passed to the sub-device's own ApplyFactorySettings.
        /// </summary>
        private class FactorySettingsSubDeviceXmlLoader : FactorySettingsDeviceBaseXmlLoader
        {
            #region Construction

            /// <summary>
            /// Initialization of the context.
            /// </summary>
            /// <param name="myContext">The context to work on.</param>
            public FactorySettingsSubDeviceXmlLoader(FactorySettingsXmlReaderContext myContext)
                : base(myContext)
            {
                // Overrides the HasChilds value set by the base constructor; the nested hierarchy
                // is not walked here but handed whole to the sub-device in ReadRoot.
                HasChilds = false;
            }
            #endregion

            #region Read

            protected override void ReadRoot()
            {
                // IsSelected and DeviceId come from the base reader and are read only after its
                // ReadRoot has run.
                base.ReadRoot();

                // Unselected sub-devices are skipped, with no service call for them or their
                // groups.
                if (IsSelected)
                {
                    // DeviceId is matched against the FullId of this device's sub-devices;
                    // GetSubDevice returns null when none matches, and the call below needs a
                    // non-null result.
                    IDeviceBrick subDevice = Context.GetSubDevice(DeviceId);
                    // ReadSubtree starts before the element, so one Read moves onto it and
                    // ReadOuterXml returns the whole DeviceGroupHierarchy markup, children
                    // included.
                    XmlReader xmlReaderSubTree = ProvidedXmlReader.ReadSubtree();
                    xmlReaderSubTree.Read();
                    string factorySettingsHierarchy = xmlReaderSubTree.ReadOuterXml();
                    // Recursion: the sub-device parses the fragment as its own top-level hierarchy
                    // with the same online flag, so deeper sub-device levels go through the same
                    // code.
                    subDevice.ApplyFactorySettings(Context.IsOnline, factorySettingsHierarchy);
                    // Closing the subtree reader leaves the parent reader on the end of this
                    // element, so reading resumes at the next sibling.
                    xmlReaderSubTree.Close();
                }
            }

            #endregion

            #region Private constants

            private const string _ErrorMsgCanNotFindFactorySettingsDevice = "{0}-{1} : can not find the factory settings device \"{2}\".";

            #endregion
        }

        /// <summary>
        /// Reader for a Group element: it sends the group's full XML to the context's apply
        /// service. It also registers a dynamic provider for nested Group elements, which creates
        /// more instances of this class bound to the same context.
        /// </summary>
        private class FactorySettingsXmlLoader : GroupHierarchyXmlReaderBase<FactorySettingsXmlReaderContext>
        {
            #region Construction

            /// <summary>
            /// Initialization of the context.
            /// </summary>
            /// <param name="myContext">The context to work on.</param>
            public FactorySettingsXmlLoader(FactorySettingsXmlReaderContext myContext)
                : base(myContext)
            {
                // Children are enabled so the nested Group provider registered below can take part
                // in reading.
                HasChilds = true;

                factorySettingsXmlLoaderProvider = new FactorySettingsXmlLoaderProvider(myContext);
                factorySettingsXmlLoaderProvider.NodeName = "Group";
                factorySettingsXmlLoaderProvider.MustCheckNodeName = true;

                RegisterChildReader(factorySettingsXmlLoaderProvider);
            }

            #endregion

            #region Read

            protected override void ReadRoot()
            {
                // Unlike the sub-device loader, this reader makes no selection check: every Group
                // element it receives is sent on.
                XmlReader xmlReaderSubTree = ProvidedXmlReader.ReadSubtree();

                // One Read moves the subtree reader onto the Group element, so ReadOuterXml
                // returns the element with all its children.
                xmlReaderSubTree.Read();
                string factorySettingsHierarchy = xmlReaderSubTree.ReadOuterXml();
                // One kernel service call for each Group element this reader handles.
                Context.ApplyFactorySettings(factorySettingsHierarchy);

                // Closing the subtree reader places the parent reader at the end of the Group
                // element.
                xmlReaderSubTree.Close();
            }
            #endregion

            #region Private fields

            private readonly FactorySettingsXmlLoaderProvider factorySettingsXmlLoaderProvider;

            #endregion

            #region Private class

            /// <summary>
            /// Provider for nested Group elements; CreateReader builds a new
            /// FactorySettingsXmlLoader on the same context, so every nesting level gets its own
            /// reader without a fixed set of readers.
            /// </summary>
            public class FactorySettingsXmlLoaderProvider : CustomNodeReader.ContextualDynamicReaderProviderBase<FactorySettingsXmlReaderContext>
            {
                #region Construction

                /// <summary>
                /// Initialization of the context.
                /// </summary>
                /// <param name="loadingContext">The loading context to work on.</param>
                public FactorySettingsXmlLoaderProvider(FactorySettingsXmlReaderContext loadingContext)
                    : base(loadingContext)
                {
                    AllowPersistentReader = true;
                }
                #endregion

                #region ContextualDynamicReaderProviderBase members overriding

                /// <summary>
                /// The way to create the reader to provide.
                /// </summary>
                /// <returns>The newly created reader.</returns>
                protected override CustomNodeReader CreateReader()
                {
                    return new FactorySettingsXmlLoader(ReaderContext);
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Macro-configuration counterpart of FactorySettingsXmlReaderContext: the same device,
        /// kernel and online flag, but each Group is applied through
        /// ApplyMacroConfigurationsService.
        /// </summary>
        private class MacroConfigurationsXmlReaderContext : HierarchyXmlReaderContextBase
        {
            #region Construction

            // <summary>
            // Initialization of the context.
            // </summary>
            // <param name="myDevice">The device to work on.</param>
            // <param name="myKernel">The reference to the kernel.</param>
            // <param name="onlineState">The online state.</param>
            public MacroConfigurationsXmlReaderContext(IDeviceBrick myDevice, IKernel myKernel, bool onlineState)
            {
                device = myDevice;
                kernel = myKernel;
                isOnline = onlineState;
            }

            #endregion

            #region Context provider

            public bool IsOnline
            {
                get { return isOnline; }
            }
            /// <summary>
            /// Returns the first sub-device whose FullId equals the given id, or null if none
            /// matches.
            /// </summary>
            public IDeviceBrick GetSubDevice(string deviceFullId)
            {
                IDeviceBrick subDevice = null;

                foreach (IDeviceBrick currentDevice in device.SubDevices.Values)
                {
                    if (currentDevice.FullId.Equals(deviceFullId))
                    {
                        subDevice = currentDevice;
                        break;
                    }
                }

                return subDevice;
            }
            public void ApplyMacroConfigurations(string macroConfigurationsHierarchy)
            {
                // Passes the device in the first two argument positions, then the online flag, the
                // Group XML and the base context's ModelVersion.
                kernel.ServicesManager.ExecuteInternalService(
                    _ApplyMacroConfigurationsServiceId,
                    device,
                    device,
                    isOnline,
                    macroConfigurationsHierarchy,
                    ModelVersion);
            }
            #endregion

            #region Private fields

            private readonly IDeviceBrick device;
            private readonly IKernel kernel;
            private readonly bool isOnline;

            #endregion
        }

        /// <summary>
        /// Base reader for a macro-configuration DeviceGroupHierarchy element; every Group child
        /// goes to one shared MacroConfigurationsXmlLoader.
        /// </summary>
        private class MacroConfigurationsDeviceBaseXmlLoader : DeviceHierarchyXmlReaderBase<MacroConfigurationsXmlReaderContext>
        {
            #region Construction

            /// <summary>
            /// Initialization of the context.
            /// </summary>
            /// <param name="myContext">The context to work on.</param>
            public MacroConfigurationsDeviceBaseXmlLoader(MacroConfigurationsXmlReaderContext myContext)
                : base(myContext)
            {
                // Child visiting is required for the Group reader to be reached.
                HasChilds = true;

                // Only elements named Group are passed to the reader, because node names are
                // checked.
                CustomNodeReader.StaticReaderProvider macroConfigurationsXmlLoaderProvider = new CustomNodeReader.StaticReaderProvider(new MacroConfigurationsXmlLoader(myContext));
                macroConfigurationsXmlLoaderProvider.NodeName = "Group";
                macroConfigurationsXmlLoaderProvider.MustCheckNodeName = true;

                RegisterChildReader(macroConfigurationsXmlLoaderProvider);
            }
            #endregion
        }

        /// <summary>
        /// Top-level macro-configuration reader for this device; nested DeviceGroupHierarchy
        /// elements go to the sub-device loader.
        /// </summary>
        private class MacroConfigurationsDeviceXmlLoader : MacroConfigurationsDeviceBaseXmlLoader
        {
            #region Construction

            /// <summary>
            /// Initialization of the context.
            /// </summary>
            /// <param name="myContext">The context to work on.</param>
            public MacroConfigurationsDeviceXmlLoader(MacroConfigurationsXmlReaderContext myContext)
                : base(myContext)
            {
                CustomNodeReader.StaticReaderProvider macroConfigurationsXmlLoaderProvider = new CustomNodeReader.StaticReaderProvider(new MacroConfigurationsSubDeviceXmlLoader(myContext));
                macroConfigurationsXmlLoaderProvider.NodeName = "DeviceGroupHierarchy";
                macroConfigurationsXmlLoaderProvider.MustCheckNodeName = true;

                RegisterChildReader(macroConfigurationsXmlLoaderProvider);
            }
            #endregion
        }

        /// <summary>
        /// Reads a nested sub-device hierarchy and, when it is selected, forwards the whole
        /// fragment to that sub-device.
        /// </summary>
        private class MacroConfigurationsSubDeviceXmlLoader : MacroConfigurationsDeviceBaseXmlLoader
        {
            #region Construction

            /// <summary>
            /// Initialization of the context.
            /// </summary>
            /// <param name="myContext">The context to work on.</param>
            public MacroConfigurationsSubDeviceXmlLoader(MacroConfigurationsXmlReaderContext myContext)
                : base(myContext)
            {
                // Turns off child visiting enabled by the base constructor; the fragment is handed
                // on as a whole instead.
                HasChilds = false;
            }
            #endregion

            #region Read

            protected override void ReadRoot()
            {
                base.ReadRoot();

                // Unselected sub-devices are skipped entirely.
                if (IsSelected)
                {
                    // The sub-device is looked up by FullId and must exist for the call below to
                    // succeed.
                    IDeviceBrick subDevice = Context.GetSubDevice(DeviceId);
                    XmlReader xmlReaderSubTree = ProvidedXmlReader.ReadSubtree();
                    xmlReaderSubTree.Read();
                    // Full DeviceGroupHierarchy markup of the sub-device, read after one Read has
                    // placed the subtree reader on the element.
                    string macroConfigurationsHierarchy = xmlReaderSubTree.ReadOuterXml();
                    // The sub-device parses this fragment as its own top-level hierarchy with the
                    // same online flag, which handles deeper levels recursively.
                    subDevice.ApplyMacroConfigurations(Context.IsOnline, macroConfigurationsHierarchy);
                    // Closing returns the parent reader to the end of this element.
                    xmlReaderSubTree.Close();
                }
            }

            #endregion

            #region Private constants

            private const string _ErrorMsgCanNotFindMacroConfigurationsDevice = "{0}-{1} : can not find the macro configurations device \"{2}\".";

            #endregion
        }

        /// <summary>
        /// Reader for a macro-configuration Group element: it forwards the group XML to the apply
        /// service and handles nested Group elements through a dynamic provider that builds more
        /// instances of this class.
        /// </summary>
        private class MacroConfigurationsXmlLoader : GroupHierarchyXmlReaderBase<MacroConfigurationsXmlReaderContext>
        {
            #region Construction

            /// <summary>
            /// Initialization of the context.
            /// </summary>
            /// <param name="myContext">The context to work on.</param>
            public MacroConfigurationsXmlLoader(MacroConfigurationsXmlReaderContext myContext)
                : base(myContext)
            {
                HasChilds = true;

                macroConfigurationsXmlLoaderProvider = new MacroConfigurationsXmlLoaderProvider(myContext);
                macroConfigurationsXmlLoaderProvider.NodeName = "Group";
                macroConfigurationsXmlLoaderProvider.MustCheckNodeName = true;

                RegisterChildReader(macroConfigurationsXmlLoaderProvider);
            }

            #endregion

            #region Read

            /// <summary>
            /// No selection check here; every Group element that reaches this reader is sent to the
            /// service.
            /// </summary>
            protected override void ReadRoot()
            {
                XmlReader xmlReaderSubTree = ProvidedXmlReader.ReadSubtree();

                xmlReaderSubTree.Read();
                string macroConfigurationsHierarchy = xmlReaderSubTree.ReadOuterXml();
                // One ApplyMacroConfigurationsService call for each Group element handled.
                Context.ApplyMacroConfigurations(macroConfigurationsHierarchy);

                xmlReaderSubTree.Close();
            }
            #endregion

            #region Private fields

            private readonly MacroConfigurationsXmlLoaderProvider macroConfigurationsXmlLoaderProvider;

            #endregion

            #region Private class

            /// <summary>
            /// Creates a fresh MacroConfigurationsXmlLoader on the shared context for each nested
            /// Group level.
            /// </summary>
            public class MacroConfigurationsXmlLoaderProvider : CustomNodeReader.ContextualDynamicReaderProviderBase<MacroConfigurationsXmlReaderContext>
            {
                #region Construction

                /// <summary>
                /// Initialization of the context.
                /// </summary>
                /// <param name="loadingContext">The loading context to work on.</param>
                public MacroConfigurationsXmlLoaderProvider(MacroConfigurationsXmlReaderContext loadingContext)
                    : base(loadingContext)
                {
                    AllowPersistentReader = true;
                }
                #endregion

                #region ContextualDynamicReaderProviderBase members overriding

                /// <summary>
                /// The way to create the reader to provide.
                /// </summary>
                /// <returns>The newly created reader.</returns>
                protected override CustomNodeReader CreateReader()
                {
                    return new MacroConfigurationsXmlLoader(ReaderContext);
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// XML validation permet de savoir que le fichier lu respecte le schema XML
        /// </summary>
        protected class XmlValidationState
        {
            /// <summary>
            /// Starts false and becomes true only when the handler is fetched.
            /// </summary>
            private bool isValid;

            /// <summary>
            /// Etat de la validation 
            /// </summary>
            public ValidationEventHandler ValidationEventHandler
            {
                get
                {
                    // Fetching the handler resets the flag to true, so fetch it once just before
                    // Validate and read IsValid afterwards; fetching it again after validation
                    // would erase a recorded failure.
                    isValid = true;
                    return new ValidationEventHandler(InternalValidationEventHandler);
                }
            }

            /// <summary>
            /// Information sur validité du fichier XML
            /// </summary>
            public bool IsValid
            {
                get { return isValid; }
            }

            /// <summary>
            /// Methode de validation de fichier XML
            /// </summary>
            /// <param name="sender">sender</param>
            /// <param name="eventArguments">arguments</param>
            private void InternalValidationEventHandler(object sender, ValidationEventArgs eventArguments)
            {
                // Any schema event, warning or error alike, marks the document as invalid.
                isValid = false;
            }
        }
        #endregion

        #region "IDeviceBrick" public accessors

        /// <summary>
        /// Accessor for DevicePMTree.
        /// </summary>
        public ScopeGUI.tools.ITreeElement DevicePMTree
        {
            get
            {
                return devicePMTree;
            }
        }

        /// <summary>
        /// Accessor for protocolsManager.
        /// </summary>
        public IProtocolsManagerPort ProtocolManager
        {
            get
            {
                // ProtocolManager and ProtocolsManager both return the same consumed port field.
                return protocolsManager;
            }
        }

        /// <summary>
        /// Accessor for protocolsManager.
        /// </summary>
        public IProtocolsManagerPort ProtocolsManager
        {
            get
            {
                return protocolsManager;
            }
        }

        /// <summary>
        /// Accessor for deviceServicesManager.
        /// </summary>
        public DeviceServicesManager DeviceServicesManager
        {
            get
            {
                return deviceServicesManager;
            }
        }

        public IDependenciesEngine DependenciesEngine
        {
            get { return dependenciesEngine; }
        }

        public IFunctionsProvider FunctionManager
        {
            get { return functionManager; }
        }
    #endregion
        /// <summary>
        /// Builder shared by both hierarchy exports; created once in the constructor.
        /// </summary>
        protected GroupHierarchyBuilderTools MyGroupHierarchyBuilderTools
        {
            get { return groupHierarchyBuilderTools; }
        }

        protected FactorySettingsGroupHierarchyBuilderDataProvider MyFactorySettingsGroupHierarchyBuilderDataProvider
        {
            get { return factorySettingsGroupHierarchyBuilderDataProvider; }
        }
        /// <summary>
        /// Mutable list of selected factory-settings group ids; GetFactorySettings gives it to the
        /// builder provider and marks the device selected when it is not empty.
        /// </summary>
        protected IList<string> SelectedFactorySettings
        {
            get { return selectedFactorySettings; }
        }

        protected MacroConfigurationsGroupHierarchyBuilderDataProvider MyMacroConfigurationsGroupHierarchyBuilderDataProvider
        {
            get { return macroConfigurationsGroupHierarchyBuilderDataProvider; }
        }
        /// <summary>
        /// Mutable list of selected macro-configuration group ids; GetMacroConfigurations reads it
        /// the same way.
        /// </summary>
        protected IList<string> SelectedMacroConfigurations
        {
            get { return selectedMacroConfigurations; }
        }

        /// <summary>
        /// IParametersManager accessor.
        /// </summary>
        public IParametersManagerPort ParametersManager
        {
            get
            {
                return parametersManager;
            }
        }

        /// <summary>
        /// ExtraDataParametersManager accessor.
        /// </summary>
        public IParametersManagerPort ExtraDataParametersManager
        {
            get
            {
                return extraDataParametersManager;
            }
        }

        /// <summary>
        /// Accessor for the HelpManager.
        /// </summary>
        public IHelpManagerPort HelpManager
        {
            get
            {
                return helpManagerPort;
            }
        }
        /// <summary>
        /// Device label settings for the hierarchy exports; Start fills them with the PM port and
        /// the full label attribute path.
        /// </summary>
        private IParametersManagerPort factorySettingsGroupHierarchyDeviceInformationsParametersManager = null;
        private string factorySettingsGroupHierarchyDeviceLabelId = string.Empty;
        private IParametersManagerPort macroConfigurationsGroupHierarchyDeviceInformationsParametersManager = null;
        private string macroConfigurationsGroupHierarchyDeviceLabelId = string.Empty;

        protected IParametersManagerPort FactorySettingsGroupHierarchyDeviceInformationsParametersManager
        {
            get { return factorySettingsGroupHierarchyDeviceInformationsParametersManager; }
            set { factorySettingsGroupHierarchyDeviceInformationsParametersManager = value; }
        }

        protected string FactorySettingsGroupHierarchyDeviceLabelId
        {
            get { return factorySettingsGroupHierarchyDeviceLabelId; }
            set { factorySettingsGroupHierarchyDeviceLabelId = value; }
        }

        protected IParametersManagerPort MacroConfigurationsGroupHierarchyDeviceInformationsParametersManager
        {
            get { return macroConfigurationsGroupHierarchyDeviceInformationsParametersManager; }
            set { macroConfigurationsGroupHierarchyDeviceInformationsParametersManager = value; }
        }

        protected string MacroConfigurationsGroupHierarchyDeviceLabelId
        {
            get { return macroConfigurationsGroupHierarchyDeviceLabelId; }
            set { macroConfigurationsGroupHierarchyDeviceLabelId = value; }
        }

        #region Protected constants

        /// <summary>
        /// Name of the element Saving appends under the saved data element on every save.
        /// </summary>
        protected const string _DeviceDataNodeName = "DeviceData";
        protected const string _ParametersManagerDataNodeName = "ParametersManagerData";
        /// <summary>
        /// Attribute name and default value for a PM data version.
        /// </summary>
        protected const string _ParametersManagerDataVersionAttributeName = "version";
        protected const string _ParametersManagerDataVersionAttributeDefaultValue = "1.0.0.0";
        /// <summary>
        /// Schema files used to validate the brick context in OnLoadContext, made absolute through
        /// Kernel.GetFullAbsoluteDataPath; they are only loaded when the data folder is not zipped.
        /// </summary>
        protected const string _ContextXmlFileModuleValidationSchemaName = ".\\data\\Schemas\\CommonFmk\\CommonDomain\\ParametersManager\\CD.PM.context.xsd";
        protected const string _ContextXmlFileAkValidationSchemaName = ".\\data\\Schemas\\CommonFmk\\ArchitectureLayer\\modules.context.xsd";
        protected const string _ContextXmlFileDeviceValidationSchemaName = ".\\data\\Schemas\\DtmFmk\\DeviceDomain\\SystemDevice\\DD.Device.context.xsd";
        protected const string _ContextXmlFileSystemDeviceValidationSchemaName = ".\\data\\Schemas\\DtmFmk\\DeviceDomain\\SystemDevice\\DD.SysDev.context.xsd";
        protected const string _DeviceViewGuiId = "DeviceView.TabsPanel";
        #endregion

        /// <summary>
        /// Update the device view with devices services in relation with the protocol.
        /// </summary>
        /// <param name="protocolId">The protocol Id.</param>
        /// <returns>true if the update is successfull, false otherwize.</returns>
        public virtual bool UpdateDeviceServices(string protocolId)
        {
            // Delegates to the DeviceServicesManager created in Loading; before Loading the
            // manager is null and this call throws.
            return deviceServicesManager.UpdateDeviceServices(protocolId);
        }

        /// <summary>
        /// Set a sub device.
        /// </summary>
        /// <param name="slotId">The slotId identifier.</param>
        /// <param name="deviceId">The deviceId identifier.</param>
        /// <param name="newDevice">The sub device.</param>
        public void SetSubDevice(string slotId, string deviceId, IDeviceBrick newDevice)
        {
            // A null slot or a null device means removal: the sub-device whose DeviceId equals
            // deviceId is detached from whichever slot holds it, and the slot entry is removed.
            if ((slotId == null) || (newDevice == null))
            {
                string keySubDeviceToRemove = null;
                // The scan stops at the first match; the key is kept and the removal done after
                // the loop, because a Dictionary cannot be changed while it is being enumerated.
                foreach (KeyValuePair<string, IDeviceBrick> ss in subDevices)
                {
                    if (ss.Value.DeviceId == deviceId)
                    {
                        keySubDeviceToRemove = ss.Key;
                        break;
                    }
                }
                if (keySubDeviceToRemove != null)
                {
                    // The back-link is cleared before the entry is dropped, so the removed device
                    // no longer points to this parent.
                    subDevices[keySubDeviceToRemove].ParentDevice = null;
                    subDevices.Remove(keySubDeviceToRemove);
                }
            }
            else
            {
                IDeviceBrick precDev = null;
                // Placing a device in an occupied slot detaches the previous occupant; in both
                // cases the new device gets this brick as parent.
                if (subDevices.ContainsKey(slotId))
                {
                    precDev = subDevices[slotId];
                }
                if (precDev == null)
                {
                    newDevice.ParentDevice = this;
                    subDevices[slotId] = newDevice;
                }
                else
                {
                    precDev.ParentDevice = null;
                    newDevice.ParentDevice = this;
                    subDevices[slotId] = newDevice;
                }
                // The slot id is stored on the device too; InitializeDevicePMTree uses it to build
                // the device's tree node name.
                newDevice.SlotId = slotId;
            }
        }

        /// <summary>
        /// Set an additional module.
        /// </summary>
        /// <param name="moduleId">The module Id.</param>
        /// <param name="additionalModule">The additional module.</param>
        public void SetAdditionalModule(string moduleId, IAdditionalModule additionalModule)
        {
            // A missing key is handled like a stored null.
            IAdditionalModule precDev = null;
            if (additionalModules.ContainsKey(moduleId))
            {
                precDev = additionalModules[moduleId];
            }
            // Four cases by old and new module: old only clears the slot but keeps the key with a
            // null value; new only links it; both present detaches the old one and links the new
            // one; both null changes nothing.
            if (precDev != null && additionalModule == null)
            {
                precDev.AssociatedDevice = null;
                additionalModules[moduleId] = null;
            }
            else if (precDev == null && additionalModule != null)
            {
                additionalModule.AssociatedDevice = this;
                additionalModules[moduleId] = additionalModule;
            }
            else if (precDev != null)
            {
                precDev.AssociatedDevice = null;
                additionalModule.AssociatedDevice = this;
                additionalModules[moduleId] = additionalModule;
            }
        }

        /// <summary>
        /// Accessor to the parent device.
        /// </summary>
        public IDeviceBrick ParentDevice
        {
            get
            {
                return parentDevice;
            }
            set
            {
                parentDevice = value;
            }
        }

        /// <summary>
        /// Gets the identifier of the device.
        /// </summary>
        public string DeviceId
        {
            get
            {
                return deviceId;
            }
        }

        /// <summary>
        /// Accessor to the subdevices.
        /// </summary>
        public Dictionary<string, IDeviceBrick> SubDevices
        {
            get
            {
                // Returns the live dictionary keyed by slot id, the same instance SetSubDevice
                // maintains.
                return subDevices;
            }
        }

        /// <summary>
        /// Accessor for slotID.
        /// </summary>
        public string SlotId
        {
            get
            {
                return slotId;
            }
            set
            {
                slotId = value;
            }
        }

        /// <summary>
        /// Access to the datas to print provider of the device.
        /// </summary>
        public DataToPrintProvider MyDatasToPrintProvider
        {
            get { return datasToPrintProvider; }
        }

        /// <summary>
        /// Accessor on the owner of the DeviceBrick.
        /// </summary>
        public OwnerUI OwnerUI
        {
            get { return ownerUI; }
        }

        /// <summary>
        /// Tells whether the brick has already been started.
        /// </summary>
        protected bool BrickIsAlreadyStarted
        {
            // Set only by Start, which uses it to run its setup just once.
            get { return brickIsAlreadyStarted; }
        }

        #region Consumed ports management

        /// <summary>
        /// Public fields tagged as consumed ports, each with a port name constant from below; the
        /// system device port is marked Immediate and all the others Lazy, and most of the code
        /// checks them for null before use.
        /// </summary>
        [ConsumedPort(_SystemDevicePortName, InitializationRequired.Immediate)]
        public ISystemDevicePort consumedSystemDevicePort;

        [ConsumedPort(_DependenciesEnginePortName, InitializationRequired.Lazy)]
        public IDependenciesEngine dependenciesEngine;

        [ConsumedPort(_FunctionsManagerPortName, InitializationRequired.Lazy)]
        public IFunctionsProvider functionManager;

        [ConsumedPort(_GUIManagerPortName, InitializationRequired.Lazy)]
        public IGUIManagerPort guiManager;

        [ConsumedPort(_ParametersManagerPortName, InitializationRequired.Lazy)]
        public IParametersManagerPort parametersManager;

        [ConsumedPort(_IHMParametersManagerPortName, InitializationRequired.Lazy)]
        public IParametersManagerPort extraDataParametersManager;

        [ConsumedPort(_PrintManagerPortName, InitializationRequired.Lazy)]
        public IPrintManagerPort printManager;

        [ConsumedPort(_ProtocolsManagerPortName, InitializationRequired.Lazy)]
        public IProtocolsManagerPort protocolsManager;

        [ConsumedPort(_HelpManagerPortName, InitializationRequired.Lazy)]
        public IHelpManagerPort helpManagerPort;

        #endregion

        #region Provided services

        /// <summary>
        /// Provided service objects, all created in Loading; the acquisition, scope and trigger
        /// services stay null for a system device.
        /// </summary>
        [ProvidedService]
        private DeviceGetParameterTableToPrint deviceGetParameterTableToPrint;

        [ProvidedService]
        private DeviceStartAcquisition deviceStartAcquisition;

        [ProvidedService]
        private DeviceStopAcquisition deviceStopAcquisition;

        [ProvidedService]
        private DeviceConfigureScope deviceConfigureScope;

        [ProvidedService]
        private DeviceGetScopeData deviceGetScopeData;

        [ProvidedService]
        private DeviceForceTriggerStart deviceForceTriggerStart;

        [ProvidedService]
        private DeviceForceTriggerStop deviceForceTriggerStop;

        [ProvidedService]
        private ExportDeviceLoaderData exportDeviceLoaderData;

        [ProvidedService]
        private ImportDeviceLoaderData importDeviceLoaderData;

        [ProvidedService]
        private GetFunctionsIdToHideOrShow getFunctionsIdToHideOrShow;

        #endregion

        #region Private consts

        /// <summary>
        /// Port names given to the ConsumedPort attributes above.
        /// </summary>
        private const string _DependenciesEnginePortName = "DependenciesEngine";
        private const string _FunctionsManagerPortName = "FunctionsManager";
        private const string _ParametersManagerPortName = "ParametersManagerPort";
        private const string _IHMParametersManagerPortName = "ExtraData.ParametersManagerPort";
        private const string _PrintManagerPortName = "PrintManager";
        private const string _ProtocolsManagerPortName = "ProtocolsManager";
        private const string _SystemDevicePortName = "ConsumedSystemDevicePort";
        private const string _GUIManagerPortName = "GUIManagerPort";
        private const string _HelpManagerPortName = "HelpManagerPort";
        /// <summary>
        /// Paths below the context element queried by FoundPMandDeFiles and FoundHelpProviderFiles;
        /// each holds PMFile, DEFile or HelpFile children.
        /// </summary>
        private const string _ContextXmlFileParametersManagerFilesNodeName = "ParametersManagerFiles/Physical";
        private const string _ContextXmlFileExtraDataParametersManagerFilesNodeName = "ParametersManagerFiles/ExtraData";
        private const string _ContextXmlFileHelpParametersManagerFilesNodeName = "ParametersManagerFiles/Help";
        private const string _ContextXmlFileHelpProviderFilesNodeName = "ParametersManagerFiles/HelpProvider";
        private const string _ContextXmlFileDeviceParametersManagerDependenciesEngineFileAttributeName = "file";
        private const string _ContextXmlFileParametersManagerModelFileAttributeName = "file";
        private const string _ContextXmlFileParametersManagerModelCultureAttributeName = "culture";
        /// <summary>
        /// Element and attribute names that OnLoadContext reads for function services, function
        /// files, user interface files and device services.
        /// </summary>
        private const string _ContextXmlFileFunctionServicesListNodeName = "FunctionServices";
        private const string _ContextXmlFileFunctionServiceNodeName = "FunctionService";
        private const string _ContextXmlFileFunctionServiceAssemblyPathAttributeName = "assemblyPath";
        private const string _ContextXmlFileFunctionFilesListNodeName = "FunctionsFiles";
        private const string _ContextXmlFileFunctionFileNodeName = "FunctionFile";
        private const string _ContextXmlFileFunctionFileModelFileAttributeName = "functionFile.pm.file";
        private const string _ContextXmlFileFunctionFileModelIdAttributeName = "functionFile.pm.modelId";
        private const string _ContextXmlFileFunctionFileDependenciesFileAttributeName = "functionFile.de.file";
        private const string _ContextXmlFileUserInterfacesFilesNodeName = "UserInterfacesFiles";
        private const string _ContextXmlFileUserInterferfacesGUIModuleNode = "GUIModuleFiles";
        private const string _ContextXmlFileUserInterferfacesFileViewsAttributeName = "xmlOfViews";
        private const string _ContextXmlFileDeviceViewFilesNode = "DeviceViewFiles";
        private const string _ContextXmlFileDeviceViewTabsPanelFilesNode = "TabsPanelFiles";
        private const string _ContextXmlFileDeviceViewTabsPanelTabPageListFileAttributeName = "xmlOfTabPages";
        private const string _ContextXmlFileDeviceServicesListNodeName = "DeviceServices";
        private const string _SavedDatasParametersManagerModelsDatasNodeName = "ParametersManagerData";
        /// <summary>
        /// Prefixes for GUI manager functional property keys; "#" and the device id are appended.
        /// </summary>
        private const string _REGISTER_CLIENT = "REGISTER_CLIENT";
        private const string _UNREGISTER_CLIENT = "UNREGISTER_CLIENT";

        #endregion

        #region Protected constants

        /// <summary>
        /// Expands to ".//ParametersManagerData", which matches that element at any depth below the
        /// context node.
        /// </summary>
        protected const string _SavedDatasParametersManagerModelsDatasXPath = ".//" + _SavedDatasParametersManagerModelsDatasNodeName;
        /// <summary>
        /// Attribute paths use the PM form MDL#model|CFG#configuration|...|ATB#attribute, the same
        /// form GetDataToPrintTitle builds.
        /// </summary>
        protected const string _SynchronizedAttributeParametersManagerPath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value";
        protected const string _SynchronizedAttributeEnumYesId = "YES";
        protected const string TOOLBAR_PANEL_ID = "DeviceView.ToolBarsPanel";
        protected const string ParameterListPanelId = "DeviceView.TabsPanel.ParametersListPanel";
        protected const string FaultPanelId = "DeviceView.TabsPanel.FaultPanel";
        protected const string MONITORING_PANEL_ID = "DeviceView.TabsPanel.MonitoringPanel";
        /// <summary>
        /// Read from the system device's extra data PM; any status text other than OFFLINE counts
        /// as connected when printing.
        /// </summary>
        private const string _CONNEXION_STATUS_ATTRIBUTE_PATH = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#ConnexionStatus|ATB#value";
        private const string OFFLINE_VALUE = "OFFLINE";
        /// <summary>
        /// Read by InitializeScope to set ScopeSupported.
        /// </summary>
        private const string ATTR_PATH_SCOPE_FUNCTION_SUPORTED = "MDL#DeviceParameters|GRP#Scope|ATB#ScopeFunctionSupported";
        #endregion

        #region Private consts

        /// <summary>
        /// Error message formats filled with the type name and function name through string.Format.
        /// </summary>
        private const string _ErrorMsgBrickContextNotValid = "{0}-{1} : the brick context xml is not valid";
        private const string _ErrorMsgInvalidParametersListColumnPrintedWidth = "{0}-{1} : the column width of parameters list for printing must be greater than 0 : \"{2}\" is not valid.";
        private const string _FunctionNameOnLoadContext = "OnLoadContext";
        private const string _FunctionNameBuildDeviceSelectableGroupHierarchy = "BuildDeviceSelectableGroupHierarchy";
        private const string _FunctionNameWriteDeviceSelectedGroupHierarchyRootNodeStart = "WriteDeviceSelectedGroupHierarchyRootNodeStart";
        private const string _FunctionNameWriteDeviceSelectedGroupHierarchyRootNodeEnd = "WriteDeviceSelectedGroupHierarchyRootNodeEnd";
        private const string _FunctionNameBuildSelectableGroupHierarchy = "BuildSelectableGroupHierarchy";
        private const string _ParameterNameSelectableGroupHierarchyDataProvider = "selectableGroupHierarchyDataProvider";
        private const string _ParameterNameXmlWriter = "xmlWriter";
        private const string _GetParameterTableToPrintServiceId = "DeviceGetParameterTableToPrint";
        private const string _ErrorMsgParameterCanNotBeNull = "{0}-{1} : parameter \"{2}\" can not be null.";
        private const string _ErrorMsgCanNotRetrieveLabelForGroup = "{0}-{1} : can not retrieve the label for the group \"{2}\".";
        private const string _ErrorMsgCanNotRetrieveLabelForDevice = "{0}-{1} : can not retrieve the label for the device \"{2}\".";
        private const string _ErrorMsgCanBuildGroupHierarchyForGroup = "{0}-{1} : can not build the group hierarchy for the group \"{2}\".";
        private const string _DeviceViewOwnerIdGuiPropertyId = "PROPERTY_OWNER_ID";
        private const string _DeviceViewAttributeProviderToAddGuiPropertyId = "ATTRIBUTE_PROVIDER_TO_ADD";
        private const string _DeviceViewTabPageListBufferToAddGuiPropertyId = "TAB_PAGE_LIST_BUFFER_TO_ADD";
        private const string _DeviceViewOwnerIdTabPagesToRemoveGuiPropertyId = "OWNER_ID_TAB_PAGES_TO_REMOVE";
        private const string _DeviceViewOwnerIdAttributeProvidersToRemoveGuiPropertyId = "OWNER_ID_ATTRIBUTE_PROVIDERS_TO_REMOVE";
        #endregion

        #region Protected fields
        /// <summary>
        /// Guards Start so its setup runs only once.
        /// </summary>
        private bool brickIsAlreadyStarted = false;

        /// <summary>
        /// List of all functions services of the device.
        /// </summary>
        protected List<RENLAVO.SysDev.Device.IFunctionService> functionServices = new List<RENLAVO.SysDev.Device.IFunctionService>();

        /// <summary>
        /// Dictionary of all sub devices.
        /// </summary>
        protected Dictionary<string, IDeviceBrick> subDevices = new Dictionary<string, IDeviceBrick>();

        /// <summary>
        /// Dictionary of all additional module.
        /// </summary>
        protected readonly Dictionary<string, IAdditionalModule> additionalModules =
            new Dictionary<string, IAdditionalModule>();

        /// <summary>
        /// List of DE files cultural.
        /// </summary>
        protected readonly List<string> dependenciesEngineFiles = new List<string>();

        /// <summary>
        /// List of PM files cultural
        /// </summary>
        protected readonly List<string> parametersManagerModelFiles = new List<string>();

        /// <summary>
        /// List of Help PM files cultural.
        /// </summary>
        protected readonly List<string> helpParametersManagerModelFiles = new List<string>();

        /// <summary>
        /// List of Help provider files.
        /// </summary>
        protected readonly List<string> helpProviderFiles = new List<string>();

        /// <summary>
        ///  List of DE extra data files cultural.
        /// </summary>
        protected readonly List<string> extraDataDependenciesEngineFiles = new List<string>();

        /// <summary>
        /// List of PM extra data files cultural.
        /// </summary>
        protected readonly List<string> extraDataParametersManagerModelFiles = new List<string>();

        /// <summary>
        /// List containing services assembly path.
        /// </summary>
        private readonly List<string> functionServiceAssemblyPathes = new List<string>();

        /// <summary>
        /// List of functions pm files cultural
        /// </summary>
        private List<string> functionFileModelFiles = new List<string>();

        /// <summary>
        /// List of functions pm ids cultural.
        /// </summary>
        private readonly List<string> functionFileModelIds = new List<string>();

        /// <summary>
        /// List of functions de files cultural.
        /// </summary>
        private readonly List<string> functionFileDependenciesFiles = new List<string>();

        /// <summary>
        /// Dictionary of graphical files.
        /// </summary>
        private readonly Dictionary<string, string> userInterfacesFiles = new Dictionary<string, string>();

        /// <summary>
        /// Dictionary of device view bricks' tab page files.
        /// </summary>
        private readonly Dictionary<string, string> DeviceViewTabsPanelFiles = new Dictionary<string, string>();
        #endregion

        #region Private fields

        /// <summary>
        /// When false, OnValueAttributeChanged ignores every value change, so no save requests are
        /// raised; set through NotifyFDTEnabled.
        /// </summary>
        private bool m_notifyFDTEnabled = true;

        /// <summary>
        /// Tree element for ScopeGUI.
        /// </summary>
        protected ScopeGUI.tools.TreeElement devicePMTree = new ScopeGUI.tools.TreeElement();

        /// <summary>
        /// Guards editedParametersOriginalValues inside OnEditingAttributeChanged.
        /// </summary>
        private object editLock = new object();

        /// <summary>
        /// Set by the parent's SetSubDevice and cleared when the device is removed or replaced
        /// there.
        /// </summary>
        private IDeviceBrick parentDevice;

        /// <summary>
        /// Clone of the DeviceServices context element, kept from OnLoadContext until
        /// LoadDataInLinkedBricks gives it to the DeviceServicesManager.
        /// </summary>
        private XmlElement deviceServicesXmlElement;
        #endregion
        #region Loading sequence

        /// <summary>
        /// Brick loading sequence
        /// </summary>
        protected override void Loading(XmlDocument architectureElementConfiguration)
        {
            // The services manager and the loader services are created for every device, each
            // given this brick to act on.
            deviceServicesManager = new DeviceServicesManager(kernel, this);
            exportDeviceLoaderData = new ExportDeviceLoaderData(this);
            importDeviceLoaderData = new ImportDeviceLoaderData(this);
            getFunctionsIdToHideOrShow = new GetFunctionsIdToHideOrShow(this);

            // isSystemDevice is read here, so it must already hold its final value; a system
            // device gets no acquisition, scope or trigger services.
            if (!isSystemDevice)
            {
                deviceStartAcquisition = new DeviceStartAcquisition(this);
                deviceStopAcquisition = new DeviceStopAcquisition(this);
                deviceConfigureScope = new DeviceConfigureScope(this);
                deviceGetScopeData = new DeviceGetScopeData(this);
                deviceForceTriggerStart = new DeviceForceTriggerStart(this);
                deviceForceTriggerStop = new DeviceForceTriggerStop(this);
            }
            deviceGetParameterTableToPrint = new DeviceGetParameterTableToPrint(this);
            // The device id is the owning element's id; it keys PM models, DE groups, function
            // providers and GUI registrations throughout the class.
            deviceId = elementOwner.Id;
        }

        /// <summary>
        /// Brick initialization sequence
        /// </summary>
        protected override void Initializing()
        {
            // Loading parametersManager definition and Data
            LoadPMAndDE();

            // Loading HelpPM files
            LoadHelpPM();

            // Registering the device to the consumed system device port
            if (consumedSystemDevicePort != null)
            {
                // Registration comes after PM, DE and help loading, so the system device receives
                // a device whose models are already loaded.
                consumedSystemDevicePort.RegisterDevice(this);
            }
        }

        private void InitializeLoaderServices()
        {
            // Registers the import and export loader services under the "<deviceId>Functions"
            // provider, e.g. "Drive1Functions", using each service's Id as both the function model
            // id and the service id.
            functionManager.RegisterFunctionService(deviceId + "Functions", importDeviceLoaderData.Id, importDeviceLoaderData.Id);
            functionManager.RegisterFunctionService(deviceId + "Functions", exportDeviceLoaderData.Id, exportDeviceLoaderData.Id);
        }

        /// <summary>
        /// Initializes the device view.
        /// </summary>
        protected virtual void InitializeDeviceView(OwnerUI ownerUI)
        {
            // The array carries device id, extra data PM and PM, plus the tab page XML when a tabs
            // panel file was declared in the context.
            object[] infoToRegisterForGUIManager = null;
            // Filled only by OnLoadContext from DeviceViewFiles/TabsPanelFiles, keyed by the
            // xmlOfTabPages attribute name read below.
            if (DeviceViewTabsPanelFiles.Count > 0)
            {
                string tabPageListToAdd = null;
                if (kernel != null)
                {
                    tabPageListToAdd =
                        kernel.FilesManager.BuildStringReader(DeviceViewTabsPanelFiles[_ContextXmlFileDeviceViewTabsPanelTabPageListFileAttributeName]);
                }
                if (tabPageListToAdd != null)
                {
                    // Each {moduleId} placeholder in the tab page XML becomes the device id, e.g.
                    // "{moduleId}.Panel" turns into "Drive1.Panel" for device Drive1.
                    tabPageListToAdd = tabPageListToAdd.Replace(_ModuleIdDynamicTag, deviceId);
                }
                infoToRegisterForGUIManager = new object[] { deviceId, extraDataParametersManager, parametersManager, tabPageListToAdd };
            }
            else
            {
                infoToRegisterForGUIManager = new object[] { deviceId, extraDataParametersManager, parametersManager };
            }
            // Key is "REGISTER_CLIENT#" plus the device id; ReleaseDeviceView later sends the
            // matching UNREGISTER_CLIENT key.
            guiManager.SetFunctionalProperty(_REGISTER_CLIENT + "#" + deviceId, infoToRegisterForGUIManager);
        }

        /// <summary>
        /// Initializes PM tree with this device and subdevices.
        /// </summary>
        private void InitializeDevicePMTree()
        {
            // Nothing is added to the tree when the PM port is absent.
            if (parametersManager != null)
            {
                // Add nodes associated to this device
                string ident = string.Empty;
                if (SlotId != null)
                {
                    ident += SlotId;
                }
                // The node name is the slot id, a comma, then the device id: slot "2" with device
                // "Drive1" gives "2,Drive1", and a device without a slot gives ",Drive1".
                ident += ",";
                ident += deviceId;
                // The node maps to this device's PM.
                devicePMTree.SetElement(ident, parametersManager);

                // Add node to parent device, if isn't itself
                if (parentDevice != null)
                {
                    // Hangs this tree under the parent's tree by device id; Releasing removes it
                    // with the same id.
                    parentDevice.AddChildPMTree(deviceId, devicePMTree);
                }
            }
        }

        /// <summary>
        /// Loads data of linked bricks.
        /// DependenciesEngine.
        /// ParametersManager.
        /// FunctionsManager.
        /// PrintManager.
        /// </summary>
        protected virtual void LoadDataInLinkedBricks()
        {
            // Walks only the main PM, whose models Initializing has already loaded; the extra data
            // models loaded next get no handlers.
            RegisterToAttributesChanges();

            // Load extra data PM
            foreach (string PM_filePath in extraDataParametersManagerModelFiles)
            {
                // Extra data models are loaded under the device id; the loop assumes
                // extraDataParametersManager is set whenever extra data files were listed.
                extraDataParametersManager.LoadModelFromResource(deviceId, PM_filePath, null);
            }

            // Load extra data DE
            if (dependenciesEngine != null)
            {
                if (extraDataParametersManager != null)
                {
                    // The extra data PM is registered as an attribute provider before its
                    // dependency files load, the same order LoadPMAndDE uses for the main PM.
                    dependenciesEngine.RegisterAttributeProvider(extraDataParametersManager);
                }
                foreach (string DE_filePath in extraDataDependenciesEngineFiles)
                {
                    dependenciesEngine.LoadDependencies(deviceId, DE_filePath, true, null);
                }
            }

            // Load services
            int nbrServicesAssemblyPathes = functionServiceAssemblyPathes.Count;
            // Each listed assembly is scanned for IFunctionService types, each instantiated with
            // this brick as the only constructor argument.
            List<RENLAVO.SysDev.Device.IFunctionService> servicesFromAssembly = new List<RENLAVO.SysDev.Device.IFunctionService>();
            object[] serviceConstructionParameters = new object[] { this };
            for (int i = 0; i < nbrServicesAssemblyPathes; i++)
            {
                // Assembly paths from the context are relative to the bin folder and made absolute
                // by the kernel.
                string currentFullAbsoluteBinPath =
                    base.Kernel.GetFullAbsoluteBinPath(functionServiceAssemblyPathes[i]);
                servicesFromAssembly.AddRange(
                    Utilities._GetClassTypeInstancesFromAssembly<RENLAVO.SysDev.Device.IFunctionService>(currentFullAbsoluteBinPath, serviceConstructionParameters));
            }
            int nbrServices = servicesFromAssembly.Count;
            ServiceListSearch serviceListSearchTool = new ServiceListSearch();
            for (int i = 0; i < nbrServices; i++)
            {
                RENLAVO.SysDev.Device.IFunctionService currentService = servicesFromAssembly[i];
                serviceListSearchTool.SearchedServiceId = currentService.Id;
                // Services are de-duplicated by Id against those already held, so a repeated id,
                // from another assembly or from a second call, is skipped.
                if (!functionServices.Exists(serviceListSearchTool.HasSameServiceId))
                {
                    // Register service to Kernel
                    if (typeof(RENLAVO.SysDev.Device.FunctionService).IsInstanceOfType(currentService))
                    {
                        // FunctionService instances go to the kernel as asynchronous services and
                        // GraphicalFunctionService instances as graphical ones; any other
                        // implementation is kept in functionServices without kernel registration.
                        kernel.ServicesManager.RegisterAsynchronousService((AsynchronousService)currentService);
                    }
                    else if (typeof(RENLAVO.SysDev.Device.GraphicalFunctionService).IsInstanceOfType(currentService))
                    {
                        kernel.ServicesManager.RegisterGraphicalService((GraphicalService)currentService);
                    }
                    functionServices.Add(currentService);
                }
            }
            // Load functions PM
            int nbrFunctionModelFiles = functionFileModelFiles.Count;
            for (int i = 0; i < nbrFunctionModelFiles; i++)
            {
                // The three function file lists are indexed together, so the id and dependency
                // lists need at least as many entries as the model files list.
                functionManager.LoadFunctionsModelBuffer(
                    functionFileModelIds[i],
                    deviceId,
                    functionFileModelFiles[i],
                    functionFileDependenciesFiles[i]);
            }

            foreach (RENLAVO.SysDev.Device.IFunctionService service in functionServices)
            {
                // Each held service adds its FunctionModelId to Id pair to the pairs read from the
                // context's Mappings element.
                functionsToRegister.Add(new KeyValuePair<string, string>(service.FunctionModelId, service.Id));
            }

            foreach (KeyValuePair<string, string> kvp in functionsToRegister)
            {
                // Every pair is registered under the one provider id "<deviceId>Functions";
                // FreeFunctionsManager unregisters each by model id under the same provider.
                functionManager.RegisterFunctionService(deviceId + "Functions", kvp.Key, kvp.Value);
            }

            // Service definitions come from the DeviceServices element cloned in OnLoadContext.
            deviceServicesManager.LoadDeviceServicesDefinition(deviceServicesXmlElement, deviceId);

            #region GUIManager

            // Load user interfaces files
            if (userInterfacesFiles.Count > 0)
            {
                // The views file was chosen for the current culture by OnLoadContext and stored
                // under the xmlOfViews key.
                guiManager.LoadGraphicalViews(deviceId, ownerUI, userInterfacesFiles[_ContextXmlFileUserInterferfacesFileViewsAttributeName]);
            }
            // Only the device whose id is "System" registers dialog boxes for its own provider id;
            // function model dialog boxes below are registered for every device.
            if (deviceId == "System")
            {
                functionManager.RegisterDialogBoxFunctions(deviceId + "Functions", ownerUI);
            }
            // Load functions dialog boxes
            for (int i = 0; i < nbrFunctionModelFiles; i++)
            {
                functionManager.RegisterDialogBoxFunctions(functionFileModelIds[i], ownerUI);
            }
            #endregion

            #region PrintManager
            // Load PrintableData models

            foreach (KeyValuePair<string, string> name_PM in printableDataFilePaths)
            {
                // A printable data model is registered only if its file exists, checked in the
                // zipped data store or on disk; missing files are skipped with no error.
                bool fileExists = false;
                if (kernel != null && kernel.FilesManager.DataFolderZipped)
                {
                    fileExists = kernel.FilesManager.IsFileExist(name_PM.Value);
                }
                else
                {
                    fileExists = File.Exists(name_PM.Value);
                }
                if (fileExists)
                {
                    // The dictionary key, the context attribute from the context XML, is passed as
                    // the last argument, and the absolute path before it.
                    printManager.RegisterPrintableDataModelFromBuffer(deviceId, deviceId, this, name_PM.Value, name_PM.Key);
                }
            }
            #endregion
        }

        /// <summary>
        ///Loads help files from context information.
        /// </summary>
        protected virtual void LoadHelpPM()
        {
            // Requires the PM port and at least one help file; only the first help PM file and the
            // first help provider file are read, and provider data stays null when none was
            // listed.
            if (parametersManager != null && helpParametersManagerModelFiles.Count > 0)
            {
                DateTime chrono = DateTime.Now;
                string content = null;
                string helpProviderData = null;

                if (kernel != null)
                {
                    // Without a kernel both contents stay null, yet RegisterHelp is still called
                    // below.
                    content = kernel.FilesManager.BuildStringReader(helpParametersManagerModelFiles[0]);
                    helpProviderData = helpProviderFiles.Count > 0 ? kernel.FilesManager.BuildStringReader(helpProviderFiles[0]) : null;
                }
                HelpManager.RegisterHelp(this, content, helpProviderData);
                TimeSpan timeSpan = DateTime.Now - chrono;
            }
        }

        /// <summary>
        /// Loads PM And DE files from context information.
        /// </summary>
        protected virtual void LoadPMAndDE()
        {
            // Load PM
            if (parametersManager != null)
            {
                // Each model file was already resolved for the current culture by OnLoadContext
                // and is loaded under the device id.
                foreach (string file in parametersManagerModelFiles)
                {
                    DateTime chrono = DateTime.Now;
                    parametersManager.LoadModelFromResource(deviceId, file, null);
                    TimeSpan timeSpan = DateTime.Now - chrono;
                }
            }

            // Load DE
            if (dependenciesEngine != null)
            {
                if (parametersManager != null)
                {
                    // The PM is registered with the DE before dependency files load;
                    // FreeDependenciesEngine undoes both.
                    dependenciesEngine.RegisterAttributeProvider(parametersManager);
                }

                foreach (string file in dependenciesEngineFiles)
                {
                    // Dependencies are loaded into the group named by the device id, which
                    // FreeDependenciesEngine unloads for non-system devices.
                    dependenciesEngine.LoadDependencies(deviceId, file, true, null);
                }
            }
        }

        protected virtual void RegisterToAttributesChanges()
        {
            // systemDevice is set by InitializeDevice just before this runs and must also be an
            // IDeviceBrick for this cast; the IsEditing attribute read from its extra data PM is
            // later updated by OnEditingAttributeChanged.
            IDeviceBrick systemDeviceBrick = (IDeviceBrick)systemDevice;
            isEditing = systemDeviceBrick.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#IsEditing");

            // Visits every root configuration of every PM model; each call adds handlers again, so
            // calling it twice fires every handler twice.
            foreach (IModel model in parametersManager.GetModels())
            {
                foreach (IConfiguration conf in model.GetRootConfigurations())
                {
                    RegisterToAttributesChanges(conf);
                }
            }
        }
        private const string EDITING_ATT = "editing";
        private void RegisterToAttributesChanges(IConfiguration config)
        {
            // Configurations carry only an editing handler; recursion continues through their
            // parameters and all sub-configurations.
            IAttribute editing = config.GetAttribute(EDITING_ATT);
            if (editing != null)
            {
                editing.ValueChanged += OnEditingAttributeChanged;
            }
            foreach (IParameter p in config.GetParameters())
            {
                RegisterToAttributesChanges(p);
            }
            foreach (IConfiguration subConfig in config.GetSubConfigurations())
            {
                RegisterToAttributesChanges(subConfig);
            }
        }

        private void RegisterToAttributesChanges(IParameter param)
        {
            // Parameters are leaves: they get an editing handler and a Value handler, with no
            // recursion below them.
            IAttribute editing = param.GetAttribute(EDITING_ATT);
            IAttribute value = param.GetAttribute("Value");
            if (editing != null)
            {
                editing.ValueChanged += OnEditingAttributeChanged;
            }
            if (value != null)
            {
                value.ValueChanged += OnValueAttributeChanged;
            }
        }

        /// <summary>
        /// Follows ParentDevice links upward and stops at a device with no parent or whose parent
        /// is itself, so a device in a slot of another device returns that top device.
        /// </summary>
        protected IDeviceBrick GetRootDevice()
        {
            IDeviceBrick device = this;
            while ((device.ParentDevice != null) && !ReferenceEquals(device.ParentDevice, device))
            {
                device = device.ParentDevice;
            }
            return device;
        }
        private void OnEditingAttributeChanged(object sender, IAttribute attribute)
        {
            // Every editing flag change of a hooked parameter or configuration is copied to the
            // system device's IsEditing attribute, with this brick as the source of the change.
            bool v = attribute.AsBoolean();
            if (isEditing != null)
            {
                isEditing.ChangeFrom(this, v);
            }
            IParameter p = attribute.Parent as IParameter;
            // The rest runs only in synchro mode and only for parameter-level flags; configuration
            // flags have no parent parameter.
            if (systemDevice.IsInSynchroMode && p != null)
            {
                lock (editLock)
                {
                    string currentValue = string.Empty;
                    if (p != null)
                    {
                        IAttribute valueAttribute = p.GetAttribute("Value");
                        if (valueAttribute != null)
                        {
                            currentValue = valueAttribute.AsString();
                        }
                    }
                    // Entering edit mode records the current value, replacing any earlier record;
                    // leaving it compares against that record and then drops it.
                    if (v)
                    {
                        if (editedParametersOriginalValues.ContainsKey(p))
                        {
                            editedParametersOriginalValues[p] = currentValue;
                        }
                        else
                        {
                            editedParametersOriginalValues.Add(p, currentValue);
                        }
                    }
                    else
                    {
                        if (editedParametersOriginalValues.ContainsKey(p))
                        {
                            string originalValue = editedParametersOriginalValues[p];
                            editedParametersOriginalValues.Remove(p);
                            // Example: value "10" when editing starts and "12" when it ends
                            // launches a write; if the user returns to "10", nothing is sent.
                            // Parameters whose id is in the exclusion list never trigger a write.
                            if ((currentValue != originalValue)
                                && !synchronizedParameterExclusionList.Contains(p.Id))
                            {
                                UpdateSynchronizedAttribute updateSynchronizedAttribute =
                                    new UpdateSynchronizedAttribute(p, kernel, this);

                                // The write runs on a new named thread so the change handler
                                // returns at once; each finished edit with a change starts its own
                                // thread.
                                Thread currentCommunicationThread = new Thread(updateSynchronizedAttribute.ExecuteWriteParam);
                                currentCommunicationThread.Name = "DeviceBrick.OnEditingAttributeChanged";
                                currentCommunicationThread.Start();
                            }
                        }
                    }
                } // lock (editLock)
            }
        }

        private void OnValueAttributeChanged(object sender, IAttribute attribute)
        {
            // With notifications disabled, value changes raise no save requests at all.
            if (m_notifyFDTEnabled)
            {
                bool acquirePreviousValue = false;
                IParameter p = attribute.Parent as IParameter;
                // Only the Value attribute counts; enum attributes are ignored when only their
                // displayed value changed.
                if (attribute.Id == "Value")
                {
                    if (!(attribute is IEnumAttribute) ||
                        ((attribute is IEnumAttribute) && ((IEnumAttribute)attribute).IsDisplayedValueChanged == false))
                    {
                        // Only persisted parameters cause a save request.
                        if (p != null && p.Persisted)
                        {
                            // saveNow is true only once the topology and this device are fully
                            // initialized, no load is in progress, a kernel exists and
                            // UploadSystem is not running; otherwise the request is still sent
                            // with saveNow false.
                            if (systemDevice.IsTopologyInitialized && isDeviceFullyInitialized && !isLoading &&
                                kernel != null && kernel.ServicesManager.IsRunning("UploadSystem") == false)
                                acquirePreviousValue = true;

                            NotifyToFDTSaveRequest(acquirePreviousValue);
                        }
                    }
                }
            }
        }

        ///<inheritdoc/>
        protected override void LoadingData(XmlElement dataElement)
        {
        }

        #endregion

        #region Releasing sequence

        /// <summary>
        /// Brick releasing sequence.
        /// </summary>
        protected override void Releasing()
        {
            // The PM tree is emptied and detached from the parent before the field is set to null,
            // after which AddChildPMTree and RemoveChildPMTree do nothing.
            devicePMTree.RemoveAllChilds();
            if (parentDevice != null)
            {
                parentDevice.RemoveChildPMTree(deviceId);
            }
            devicePMTree = null;

            // The view is unregistered while the GUI manager is still set; FreeUserInterfaces
            // clears it further on.
            ReleaseDeviceView();

            FreePrintManager();

            FreeFunctionsManager();

            FreeUserInterfaces();

            // The services manager gets to release its services before the reference is dropped.
            deviceServicesManager.PrepareToRelease();
            deviceServicesManager = null;

            FreeDependenciesEngine();                   // DE must be released before PM to detach providers
            // FreeDependenciesEngine has already unregistered both PMs and set dependenciesEngine
            // to null, so this call only clears the two PM fields.
            FreeParametersManager();

            // The system device port is released last, after every other port.
            FreeSystemDevice();
        }

        protected virtual void ReleaseDeviceView()
        {
            if (guiManager != null)
            {
                // Uses ownerUI, which InitializeDevice creates; the key matches the
                // REGISTER_CLIENT key sent by InitializeDeviceView.
                guiManager.SetFunctionalProperty(
                    _UNREGISTER_CLIENT + "#" + deviceId,
                    new object[] { ownerUI.UIOwnerId });
            }
        }

        private void FreePrintManager()
        {
            if (printManager != null)
            {
                // Removes the printable data models registered under the device id in
                // LoadDataInLinkedBricks.
                printManager.UnregisterPrintableDataModel(deviceId);
            }
            printManager = null;
        }
        private void FreeSystemDevice()
        {
            if (consumedSystemDevicePort != null)
            {
                // Counterpart of the RegisterDevice call in Initializing.
                consumedSystemDevicePort.UnregisterDevice(this);
            }
        }

        private void FreeParametersManager()
        {
            // Unregisters both PMs from the DE if it is still present, then drops both references;
            // PortReleasing also calls this alone when the PM port goes away.
            if (dependenciesEngine != null)
            {
                if (parametersManager != null)
                {
                    dependenciesEngine.UnregisterAttributeProvider(parametersManager);
                }
                if (extraDataParametersManager != null)
                {
                    dependenciesEngine.UnregisterAttributeProvider(extraDataParametersManager);
                }
            }

            parametersManager = null;
            extraDataParametersManager = null;
        }

        private void FreeDependenciesEngine()
        {
            if (dependenciesEngine != null)
            {
                // A system device's dependencies are unloaded by the kernel domain id, any other
                // device's by its DeviceId.
                if (isSystemDevice)
                {
                    dependenciesEngine.UnloadDependenciesFromGroup(kernel.DomainId);
                }
                else
                {
                    dependenciesEngine.UnloadDependenciesFromGroup(DeviceId);
                }

                if (parametersManager != null)
                {
                    dependenciesEngine.UnregisterAttributeProvider(parametersManager);
                }
                if (extraDataParametersManager != null)
                {
                    dependenciesEngine.UnregisterAttributeProvider(extraDataParametersManager);
                }
            }
            dependenciesEngine = null;
        }

        private void FreeFunctionsManager()
        {
            if (functionManager != null)
            {
                // Uses the same "<deviceId>Functions" provider id as registration; clearing
                // functionsToRegister leaves nothing to unregister on a later call.
                string dataProviderId = deviceId + "Functions";
                foreach (KeyValuePair<string, string> kvp in functionsToRegister)
                {
                    functionManager.UnregisterFunctionService(dataProviderId, kvp.Key);
                }
                functionManager.UnregisterDialogBoxFunctions(dataProviderId, ownerUI);
                functionManager.UnloadFunctionsModel(dataProviderId);
                functionsToRegister.Clear();
            }
            functionManager = null;
        }

        private void FreeUserInterfaces()
        {
            if (guiManager != null)
            {
                // Unloads the views loaded for this device's ownerUI in LoadDataInLinkedBricks.
                guiManager.UnLoadGraphicalViews(ownerUI);
            }
            guiManager = null;
        }

        #endregion

        #region Saving sequence

        /// <summary>
        /// Brick Saving sequence.
        /// </summary>
        /// <param name="savedDataElement">the brick saved data element</param>
        protected override void Saving(XmlElement savedDataElement)
        {
            // Device data
            XmlElement deviceDataElement = savedDataElement.OwnerDocument.CreateElement(_DeviceDataNodeName);
            // Every save appends a new DeviceData element; SavePM and then DoSave write into it,
            // DoSave being the hook derived classes override.
            savedDataElement.AppendChild(deviceDataElement);

            // Saving PM data
            SavePM(deviceDataElement);
            DoSave(deviceDataElement);
        }

        private void SavePM(XmlElement deviceDataElement)
        {
        }

        protected virtual void DoSave(XmlElement deviceDataElement)
        {
        }
        #endregion

        #region Port management

        /// <summary>
        /// Releases port event handler
        /// </summary>
        protected override void PortReleasing(string consumedPortId, IFunctionalPort releasingFunctionalPort)
        {
            // Checks if the parameters manager must be released
            if (parametersManager != null && ReferenceEquals(releasingFunctionalPort, parametersManager))
            {
                // Losing the PM port first unregisters the device view, then detaches both PMs
                // from the DE and clears them.
                ReleaseDeviceView();

                FreeParametersManager();
            }
            // Checks if the DependenciesEngine must be released
            if (this.dependenciesEngine != null && ReferenceEquals(releasingFunctionalPort, this.dependenciesEngine))
            {
                // Unloads the device's dependency group and detaches the PMs from the DE before
                // dropping it.
                FreeDependenciesEngine();
            }
            // Checks if the FunctionsManager must be released
            if (functionManager != null && ReferenceEquals(releasingFunctionalPort, functionManager))
            {
                // Unregisters every function mapping and the dialog boxes before the port
                // reference is cleared.
                FreeFunctionsManager();
            }
            // Checks if the PrintManager must be released
            if (printManager != null && ReferenceEquals(releasingFunctionalPort, printManager))
            {
                FreePrintManager();
            }
            // Checks if the SystemDevice must be released
            if (consumedSystemDevicePort != null && ReferenceEquals(releasingFunctionalPort, consumedSystemDevicePort))
            {
                // The view is unregistered before the system device link is released.
                ReleaseDeviceView();

                FreeSystemDevice();
            }
            // Checks if the ParametersManager must be released
            if (parametersManager != null && dependenciesEngine != null && consumedPortId.Equals(parametersManager.Id))
            {
                // This check goes by port id rather than by reference: when the released port's id
                // equals the PM's id, the PM is detached from the DE even if the references
                // differ.
                dependenciesEngine.UnregisterAttributeProvider(parametersManager);
                parametersManager = null;
            }
            // Checks if the extradata ParametersManager must be released
            if (extraDataParametersManager != null && dependenciesEngine != null && consumedPortId.Equals(extraDataParametersManager.Id))
            {
                // Same id-based check for the extra data PM.
                dependenciesEngine.UnregisterAttributeProvider(extraDataParametersManager);
                extraDataParametersManager = null;
            }
            // Checks if the GUIManager must be released
            if (guiManager != null && ReferenceEquals(releasingFunctionalPort, guiManager))
            {
                // The device view is unregistered while the GUI manager is still reachable, then
                // the reference is cleared.
                ReleaseDeviceView();

                guiManager = null;
            }
        }

        /// <summary>
        /// Initialized port event handler
        /// </summary>
        protected override void PortInitialized(string consumedPortId, IFunctionalPort initializedFunctionalPort)
        {
        }
        #endregion

        #region Events management

         #region Domain informations events management

        /// <summary>
        /// Manages information list changed event.
        /// </summary>
        /// <param name="domainId">The domain id.</param>
        /// <param name="addedInformations">The informations list that contains the informational identification of all added informations.</param>
        /// <param name="removedInformations">The informations list that contains the informational identification of all removed informations.</param>
        protected override void DomainInformationsListChanged(string domainId, List<string> addedInformations, List<string> removedInformations)
        {
        }

        /// <summary>
        /// Manages a remote domain addition event.
        /// </summary>
        /// <param name="addedRemoteDomainId">The added remote domain id.</param>
        /// <param name="addedRemoteDomainInformationsList">The informations list that contains the informational identification of the remote domain.</param>
        protected override void RemoteDomainAdded(string addedRemoteDomainId, List<string> addedRemoteDomainInformationsList)
        {
        }

        /// <summary>
        /// Manages a remote domain removal event.
        /// </summary>
        /// <param name="removedRemoteDomainId">The removed remote domain id.</param>
        protected override void RemoteDomainRemoved(string removedRemoteDomainId)
        {
        }

        #endregion

        #endregion

        #region IBrick Members

        /// <summary>
        /// Clean services and tools.
        /// </summary>
        public override void BeforeRelease()
        {
        }

        /// <summary>
        /// Start the brick
        /// </summary>
        public override void Start()
        {
            // Runs its setup once; both parameter managers must be set, since their PMIds are
            // read.
            if (!BrickIsAlreadyStarted)
            {
                // Factory-settings device data provider for this FullId, with labels resolvable
                // from either PM by PMId.
                factorySettingsGroupHierarchyDataProvider = new GroupHierarchyDeviceDataProvidersDefault(FullId);
                factorySettingsGroupHierarchyDataProvider.AddLabelProvider(parametersManager.PMId, parametersManager);
                factorySettingsGroupHierarchyDataProvider.AddLabelProvider(extraDataParametersManager.PMId, extraDataParametersManager);
                FactorySettingsGroupHierarchyDeviceInformationsParametersManager = ParametersManager;
                string labelId = ParametersManager.PMId;
                string modelId = ElementPath._CreateNode(
                    "MDL",
                    _FactorySettingsDeviceInformationsParametersManagerModel);
                string configurationId = ElementPath._CreateNode(
                    "CFG",
                    _FactorySettingsDeviceInformationsConfigurationsId);
                string attributeId = ElementPath._CreateNode(
                    "ATB",
                    _FactorySettingsDeviceLabelAttributeId);
                // Device label path: the PM id, the DeviceParameters model node, the
                // DeviceIdentificationData configuration node and the DeviceName attribute node.
                string deviceLabelId = ElementPath._CreatePathFromNodes(
                    labelId,
                    modelId,
                    configurationId,
                    attributeId);
                FactorySettingsGroupHierarchyDeviceLabelId = deviceLabelId;
                // Macro-configuration device data provider, built the same way as the
                // factory-settings one.
                macroConfigurationsGroupHierarchyDataProvider = new GroupHierarchyDeviceDataProvidersDefault(FullId);
                macroConfigurationsGroupHierarchyDataProvider.AddLabelProvider(parametersManager.PMId, parametersManager);
                macroConfigurationsGroupHierarchyDataProvider.AddLabelProvider(extraDataParametersManager.PMId, extraDataParametersManager);
                MacroConfigurationsGroupHierarchyDeviceInformationsParametersManager = ParametersManager;
                MacroConfigurationsGroupHierarchyDeviceLabelId = _MacroConfigurationsDeviceInformationsParametersManagerModel;
                labelId = ParametersManager.PMId;
                modelId = ElementPath._CreateNode(
                    "MDL",
                    _MacroConfigurationsDeviceInformationsParametersManagerModel);
                configurationId = ElementPath._CreateNode(
                    "CFG",
                    _MacroConfigurationsDeviceInformationsConfigurationsId);
                attributeId = ElementPath._CreateNode(
                    "ATB",
                    _MacroConfigurationsDeviceLabelAttributeId);
                // The full label path replaces the model name assigned above.
                deviceLabelId = ElementPath._CreatePathFromNodes(
                    labelId,
                    modelId,
                    configurationId,
                    attributeId);
                MacroConfigurationsGroupHierarchyDeviceLabelId = deviceLabelId;
                // Marks setup as done so later Start calls change nothing.
                brickIsAlreadyStarted = true;
            }
        }

        /// <summary>
        /// Add Child PM Tree to Device PM Tree
        /// </summary>
        /// <param name="ident">child ident</param>
        /// <param name="devPMTree">child tree</param>
        public void AddChildPMTree(string ident, ScopeGUI.tools.TreeElement devPMTree)
        {
            if (devicePMTree != null)
            {
                // After Releasing has cleared devicePMTree, child trees are no longer added.
                devicePMTree.AddChild(ident, devPMTree);
            }
        }

        /// <summary>
        /// Remove Child PM Tree from Device PM Tree
        /// </summary>
        /// <param name="ident">child ident</param>
        public void RemoveChildPMTree(string ident)
        {
            if (devicePMTree != null)
            {
                // Called by a sub-device's Releasing with its device id.
                devicePMTree.RemoveChild(ident);
            }
        }

        /// <summary>
        /// Stop the brick.
        /// </summary>
        public override void Stop()
        {
        }

        #endregion

        #region ArchitectureElement virtual methods

        /// <summary>
        /// Context loading at initialization sequence.
        /// </summary>
        /// <param name="elementContext">the configuration context element.</param>
        protected override void OnLoadContext(XmlElement elementContext)
        {
            if (elementContext != null)
            {
                // When the data folder is zipped no schema validation is done and the context is
                // taken as valid.
                bool valid = true;
                if (!base.Kernel.FilesManager.DataFolderZipped)
                {
                    XmlDocument document = new XmlDocument();
                    // Copies the element into a standalone document so the schemas can be attached
                    // and Validate run on it.
                    document.InnerXml = elementContext.OuterXml;
                    document.Schemas.Add(null, base.Kernel.GetFullAbsoluteDataPath(null, _ContextXmlFileAkValidationSchemaName));
                    document.Schemas.Add(null, base.Kernel.GetFullAbsoluteDataPath(null, _ContextXmlFileModuleValidationSchemaName));
                    document.Schemas.Add(null, base.Kernel.GetFullAbsoluteDataPath(null, _ContextXmlFileDeviceValidationSchemaName));
                    document.Schemas.Add(null, base.Kernel.GetFullAbsoluteDataPath(null, _ContextXmlFileSystemDeviceValidationSchemaName));
                    DeviceBrick.XmlValidationState state = new DeviceBrick.XmlValidationState();
                    // The handler is fetched once, just before validation, as XmlValidationState
                    // requires.
                    document.Validate(state.ValidationEventHandler);
                    valid = state.IsValid;
                }
                // Context validation
                if (valid)
                {
                    // Loading files names
                    XmlNode xmlContextNode;
                    XmlNodeList filesList;

                    // Creating lists of PM XML and DE XML File Fullname for culutral management
                    FoundPMandDeFiles(elementContext, _ContextXmlFileParametersManagerFilesNodeName);

                    // Loading extra data PM and DE file and help
                    FoundPMandDeFiles(elementContext, _ContextXmlFileExtraDataParametersManagerFilesNodeName);

                    // Creating lists of Help XML and Help Provider XMLFileFullname for culutral management
                    FoundPMandDeFiles(elementContext, _ContextXmlFileHelpParametersManagerFilesNodeName);

                    //Found  Help Provider XML
                    FoundHelpProviderFiles(elementContext, _ContextXmlFileHelpProviderFilesNodeName);

                    // Loading functions files
                    IDictionary<string, IList<string>> tempoDico;

                    // Loading services
                    xmlContextNode = elementContext.SelectSingleNode(_ContextXmlFileFunctionServicesListNodeName);
                    // The FunctionServices element must exist; each FunctionService child
                    // contributes its assemblyPath.
                    tempoDico = Utilities._GetXmlNodeAttributesValues(
                        xmlContextNode,
                        _ContextXmlFileFunctionServiceNodeName,
                        _ContextXmlFileFunctionServiceAssemblyPathAttributeName
                    );
                    functionServiceAssemblyPathes.AddRange(tempoDico[_ContextXmlFileFunctionServiceAssemblyPathAttributeName]);

                    // The Mappings element is required, since a missing one makes the cast yield
                    // null and SelectNodes throw; each child element, whatever its name, adds a
                    // functionModelId to serviceId pair.
                    foreach (XmlElement mappingElement in ((XmlElement)elementContext.SelectSingleNode("Mappings")).SelectNodes("*"))
                    {
                        string functionModel = mappingElement.GetAttribute("functionModelId");
                        string serviceId = mappingElement.GetAttribute("serviceId");
                        KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(functionModel, serviceId);
                        functionsToRegister.Add(kvp);
                    }

                    // Loading function PM and DE files
                    xmlContextNode = elementContext.SelectSingleNode(_ContextXmlFileFunctionFilesListNodeName);
                    // Each FunctionFile gives a model file, a model id and a dependencies file;
                    // LoadDataInLinkedBricks uses the three lists by the same index.
                    tempoDico = Utilities._GetXmlNodeAttributesValues(
                        xmlContextNode,
                        _ContextXmlFileFunctionFileNodeName,
                        _ContextXmlFileFunctionFileModelFileAttributeName,
                        _ContextXmlFileFunctionFileModelIdAttributeName,
                        _ContextXmlFileFunctionFileDependenciesFileAttributeName);

                    // The FunctionFile nodes are fetched again so model files can be resolved for
                    // the current culture.
                    filesList = xmlContextNode.SelectNodes(_ContextXmlFileFunctionFileNodeName);

                    // Creating lists of Functions XML Model and DependenciesEngine files

                    functionFileModelFiles = RetreiveListOfPMSortByCulture(filesList, _ContextXmlFileFunctionFileModelFileAttributeName);

                    // Model ids are stored in context order, parallel to the culture-resolved
                    // model files.
                    functionFileModelIds.AddRange(tempoDico[_ContextXmlFileFunctionFileModelIdAttributeName]);

                    foreach (string filePath in tempoDico[_ContextXmlFileFunctionFileDependenciesFileAttributeName])
                    {
                        // Dependency file paths are made absolute here without culture resolution.
                        string fullAbsoluteDataPath =
                            kernel.GetFullAbsoluteDataPath(this, filePath);
                        functionFileDependenciesFiles.Add(fullAbsoluteDataPath);
                    }

                    // Loading device services
                    xmlContextNode = elementContext.SelectSingleNode(_ContextXmlFileDeviceServicesListNodeName);
                    // Cloned so it can be used separately from the context document;
                    // LoadDataInLinkedBricks reads it.
                    deviceServicesXmlElement = (XmlElement)xmlContextNode.Clone();

                    #region GUIManager 

                    // Loading user interface files
                    xmlContextNode = elementContext.SelectSingleNode(_ContextXmlFileUserInterfacesFilesNodeName);
                    // The UserInterfacesFiles element must exist; with no children, no views or
                    // tab page files are recorded.
                    if (xmlContextNode.HasChildNodes)
                    {
                        #region GUI Module

                        // This is manage by culture.
                        XmlNode guiModuleFilesXmlNode = xmlContextNode.SelectSingleNode(_ContextXmlFileUserInterferfacesGUIModuleNode);
                        if (guiModuleFilesXmlNode != null)
                        {
                            // The views path resolved for the current culture is stored under the
                            // xmlOfViews key that LoadDataInLinkedBricks looks up.
                            string guiModuleFilesPath = RetrieveXmlViewsFileToLoadForCurrentCulture(guiModuleFilesXmlNode);

                            // Add informations in userInterfacesFiles
                            userInterfacesFiles.Add(_ContextXmlFileUserInterferfacesFileViewsAttributeName, guiModuleFilesPath);
                        }
                        #endregion
                        // GUI of the device
                        guiModuleFilesXmlNode = xmlContextNode.SelectSingleNode(_ContextXmlFileDeviceViewFilesNode);
                        if (guiModuleFilesXmlNode != null)
                        {
                            // Get filenames from context
                            tempoDico = Utilities._GetXmlNodeAttributesValues(
                                xmlContextNode,
                                _ContextXmlFileDeviceViewFilesNode +
                                "/" + _ContextXmlFileDeviceViewTabsPanelFilesNode,
                                _ContextXmlFileDeviceViewTabsPanelTabPageListFileAttributeName);

                            // Convert relative pathes to absolute, and add informations to the dictionary
                            foreach (KeyValuePair<string, IList<string>> kvp in tempoDico)
                            {
                                string absolutePath = kernel.GetFullAbsoluteDataPath(this, kvp.Value[0]);
                                DeviceViewTabsPanelFiles.Add(kvp.Key, absolutePath);
                            }
                        }
                    }
                    #endregion

                    //Loading PrintableData model files
                    xmlContextNode = elementContext.SelectSingleNode(_ContextXmlPrintableDataNodeName) as XmlElement;
                    // The PrintableData element must exist; each PrintableDataFile supplies a
                    // context key and a file path, and keys must be unique because Dictionary.Add
                    // throws on a duplicate.
                    if (xmlContextNode.HasChildNodes)
                    {
                        tempoDico = Utilities._GetXmlNodeAttributesValues(
                            xmlContextNode,
                            _ContextXmlPrintableDataFileNodeName,
                            _ContextXmlPrintableDataFileContextAttributeName,
                            _ContextXmlPrintableDataFilePathAttributeName);

                        int dataCount = tempoDico[_ContextXmlPrintableDataFilePathAttributeName].Count;
                        for (int i = 0; i < dataCount; i++)
                        {
                            printableDataFilePaths.Add(
                                tempoDico[_ContextXmlPrintableDataFileContextAttributeName][i],
                                kernel.GetFullAbsoluteDataPath(this, tempoDico[_ContextXmlPrintableDataFilePathAttributeName][i]));
                        }
                    }
                }
                else
                {
                    // An invalid context loads nothing and only reports an error prefixed with the
                    // brick's FullId.
                    kernel.ServicesManager.NotifyError(ErrorLevel.Error, base.FullId + String.Format(CultureInfo.InvariantCulture, _ErrorMsgBrickContextNotValid, new[] { base.GetType().FullName, _FunctionNameOnLoadContext }));
                }
            }
        }

        private List<string> RetreiveListOfPMSortByCulture(XmlNodeList xmlNodesList, string PMFileAttribute)
        {
            #region GUI Culture

            // The culture is compared as its LCID in decimal text, e.g. "1036"; with no UI culture
            // the text "unknown" is used.
            CultureInfo culture = kernel.ServicesManager.GetUICulture();
            string CultureInfo = "unknown";
            if (culture != null)
            {
                CultureInfo = culture.LCID.ToString();
            }

            #endregion

            List<string> listOfPM = new List<string>();
            int listLength = xmlNodesList.Count;
            string PMsCulturalFile;
            XmlAttribute attribute;
            for (int i = 0; i < listLength; i++)
            {
                #region Default Path

                string dePath = string.Empty;
                string currentCulturalFile = null;
                XmlNode item = xmlNodesList[i];
                attribute = item.Attributes[PMFileAttribute];
                // The node's own file attribute gives the default path.
                if (attribute != null) dePath = attribute.Value;

                #endregion

                #region Get file name for current culture

                // CulturePMFile children are all scanned without stopping, so when several match
                // the culture and exist, the last one wins.
                XmlNodeList deFiles = item.SelectNodes(_ContextXmlDefaultSettingsForCulturePMFile);

                int textsFilesListsLength = deFiles.Count;
                for (int j = 0; j < textsFilesListsLength; j++)
                {
                    XmlNode deFile = deFiles[j];
                    XmlAttributeCollection attributesCollection = deFile.Attributes;
                    string fileCulture = string.Empty;
                    attribute = attributesCollection[_ContextXmlFileParametersManagerModelCultureAttributeName];
                    if (attribute != null) fileCulture = attribute.Value;
                    if (fileCulture.Equals(CultureInfo))
                    {
                        attribute = attributesCollection["file"];
                        if (attribute != null)
                        {
                            PMsCulturalFile = attribute.Value;
                            string fullAbsoluteDataPath =
                                base.Kernel.GetFullAbsoluteDataPath(this, PMsCulturalFile);

                            // A culture-specific file is used only if it exists, checked in the
                            // zipped store or on disk.
                            bool fileExists = false;
                            if (base.Kernel.FilesManager.DataFolderZipped)
                            {
                                fileExists = kernel.FilesManager.IsFileExist(fullAbsoluteDataPath);
                            }
                            else
                            {
                                fileExists = File.Exists(fullAbsoluteDataPath);
                            }
                            if (fileExists)
                            {
                                currentCulturalFile = fullAbsoluteDataPath;
                            }
                        }
                    }
                }
                #endregion

                #region Adding File
                // Each input node yields exactly one path, so the result runs parallel to the node
                // list: for culture 1036 and a node with file pm.xml plus an existing
                // CulturePMFile with culture 1036 and file pm_fr.xml, the entry is the absolute
                // path of pm_fr.xml, otherwise that of pm.xml.
                if (currentCulturalFile == null)
                {
                    string fullAbsoluteDataPath = base.Kernel.GetFullAbsoluteDataPath(this, dePath);
                    listOfPM.Add(fullAbsoluteDataPath);
                }
                else
                {
                    listOfPM.Add(currentCulturalFile);
                }
                #endregion
            }
            return listOfPM;
        }

        /// <summary>
        /// Method allowing to retrieve the views file to load relatively to the culture set in IKernel.
        /// </summary>
        private string RetrieveXmlViewsFileToLoadForCurrentCulture(XmlNode guiModuleFilesXmlNode)
        {
            string guiModuleFilesPath = null;

            // Culture text is the LCID in decimal, or "unknown" when no UI culture is set.
            CultureInfo culture = kernel.ServicesManager.GetUICulture();
            string cultureInfo = "unknown";
            if (culture != null)
            {
                cultureInfo = culture.LCID.ToString();
            }
            // Any exception, such as a CultureViewsFile without a culture attribute or a missing
            // xmlOfViews attribute, is caught and the path found so far is returned, possibly
            // null.
            try
            {
                XmlAttribute currentFileAttr = null;
                // The first CultureViewsFile child whose culture attribute matches is taken, and
                // the search stops there.
                foreach (XmlNode childNode in guiModuleFilesXmlNode.ChildNodes)
                {
                    if (childNode.Name == "CultureViewsFile")
                    {
                        if (childNode.Attributes[_ContextXmlFileParametersManagerModelCultureAttributeName].Value == cultureInfo)
                        {
                            currentFileAttr = childNode.Attributes["file"];
                            break;
                        }
                    }
                }
                if (currentFileAttr != null)
                {
                    string fullAbsoluteDataPath =
                        base.Kernel.GetFullAbsoluteDataPath(this, currentFileAttr.Value);

                    bool fileExists = false;
                    if (base.Kernel != null && base.Kernel.FilesManager.DataFolderZipped)
                    {
                        fileExists = kernel.FilesManager.IsFileExist(fullAbsoluteDataPath);
                    }
                    else
                    {
                        fileExists = File.Exists(fullAbsoluteDataPath);
                    }

                    // The culture-specific file is used only if it exists, in the zipped store or
                    // on disk.
                    if (fileExists)
                    {
                        guiModuleFilesPath = fullAbsoluteDataPath;
                    }
                }
                // Falls back to the node's xmlOfViews attribute when no matching existing file was
                // found.
                if (guiModuleFilesPath == null)
                {
                    XmlAttribute attribute = guiModuleFilesXmlNode.Attributes[_ContextXmlFileUserInterferfacesFileViewsAttributeName];
                    guiModuleFilesPath = base.Kernel.GetFullAbsoluteDataPath(this, attribute.Value);
                }
            }
            catch (Exception)
            {
            }

            return guiModuleFilesPath;
        }
        /// <summary>
        /// Reads HelpFile children under the given node and resolves each for the current culture;
        /// paths are kept only when the node is the help provider node.
        /// </summary>
        private void FoundHelpProviderFiles(XmlNode elementContext, string currentNode)
        {
            XmlNodeList filesList = elementContext.SelectNodes(currentNode + "/HelpFile");
            List<string> FileNameList = RetreiveListOfPMSortByCulture(filesList, "file");
            foreach (String FileName in FileNameList)
            {
                if (currentNode == _ContextXmlFileHelpProviderFilesNodeName)
                {
                    helpProviderFiles.Add(FileName);
                }
            }
        }

        /// <summary>
        /// Sorts PM files into lists by which context node was queried: physical, help, or any
        /// other node treated as extra data.
        /// </summary>
        private void FoundPMandDeFiles(XmlNode elementContext, string currentNode)
        {
            XmlNodeList filesList = elementContext.SelectNodes(currentNode + "/PMFile");
            List<string> PMFileNameList = RetreiveListOfPMSortByCulture(filesList, "file");
            foreach (String PMFileName in PMFileNameList)
            {
                if (currentNode == _ContextXmlFileParametersManagerFilesNodeName)
                {
                    parametersManagerModelFiles.Add(PMFileName);
                }
                else if (currentNode == _ContextXmlFileHelpParametersManagerFilesNodeName)
                {
                    helpParametersManagerModelFiles.Add(PMFileName);
                }
                else
                {
                    extraDataParametersManagerModelFiles.Add(PMFileName);
                }
            }
            IDictionary<string, IList<string>> temporary;
            // DE files are not resolved by culture; each file attribute becomes an absolute path,
            // going to the main DE list for the physical node and to the extra data DE list for
            // any other node.
            temporary = Utilities._GetXmlNodeAttributesValues(
                 elementContext,
                 currentNode + "/DEFile",
                 "file"
             );
            foreach (string xmlName in temporary["file"])
            {
                string fullAbsoluteDataPath = kernel.GetFullAbsoluteDataPath(this, xmlName);
                if (currentNode == _ContextXmlFileParametersManagerFilesNodeName)
                {
                    dependenciesEngineFiles.Add(fullAbsoluteDataPath);
                }
                else // _ContextXmlFileExtraDataParametersManagerFilesNodeName
                {
                    extraDataDependenciesEngineFiles.Add(fullAbsoluteDataPath);
                }
            }
        }

        #endregion

        #region Macro Configurations

        /// <summary>
        /// Builder of a device group hierarchy.
        /// </summary>
        /// <param name="dataProvidersCollector">The hierarchy data providers collector.</param>
        /// <returns>The managed device group hierarchy.</returns>
        public virtual string GetMacroConfigurations(IHierarchyDataProvidersCollector dataProvidersCollector)
        {
            // Registers the device data provider that Start created under this FullId, so Start
            // must have run before this call.
            dataProvidersCollector.SetDeviceDataProvider(FullId, macroConfigurationsGroupHierarchyDataProvider);
            // The builder provider is shared across calls, so its roots and data are cleared
            // first.
            MyMacroConfigurationsGroupHierarchyBuilderDataProvider.RootGroups.Clear();
            MyMacroConfigurationsGroupHierarchyBuilderDataProvider.ClearData();
            if (parametersManager != null)
            {
                IModel model = parametersManager.GetModel(_MacroConfigurationsDeviceInformationsParametersManagerModel);
                if (model != null)
                {
                    // Only a root group named MacroConfigurations in the DeviceParameters model
                    // becomes a root; otherwise the provider is left with no roots.
                    IGroup group = model.GetGroup(_MacroConfigurationsGroupIdParametersManagerName);
                    if ((group != null) && group.IsRoot)
                    {
                        MyMacroConfigurationsGroupHierarchyBuilderDataProvider.RootGroups.Add(group);
                    }
                }
            }
            MyMacroConfigurationsGroupHierarchyBuilderDataProvider.HierarchyDataProvidersCollector = dataProvidersCollector;
            MyMacroConfigurationsGroupHierarchyBuilderDataProvider.SelectedGroups = SelectedMacroConfigurations;
            MyMacroConfigurationsGroupHierarchyBuilderDataProvider.SetData(
                GroupHierarchyBuilderTools.GroupHierarchyDeviceDataId.Label,
                MacroConfigurationsGroupHierarchyDeviceLabelId);
            bool selected = false;
            // The device-level selection state is "true" when at least one macro configuration id
            // is selected.
            if (SelectedMacroConfigurations.Count > 0)
            {
                selected = true;
            }
            MyMacroConfigurationsGroupHierarchyBuilderDataProvider.SetData(
                GroupHierarchyBuilderTools.GroupHierarchyDeviceDataId.SelectionState,
                selected.ToString().ToLower());

            // The builder reads the roots, labels and selection just set on the provider.
            string groupHierarchy = MyGroupHierarchyBuilderTools.BuildDeviceGroupHierarchy(MyMacroConfigurationsGroupHierarchyBuilderDataProvider);

            return groupHierarchy;
        }

        /// <summary>
        /// Apply the macro configurations, recursif.
        /// </summary>
        /// <param name="isOnline">The online state.</param>
        /// <param name="macroConfigurationsHierarchy">The XML macro configurations hierarchy.</param>
        public virtual void ApplyMacroConfigurations(bool isOnline, string macroConfigurationsHierarchy)
        {
            // Opens the XML string with the SGH schema path made absolute by the kernel.
            XmlReader macroConfigurationsHierarchyReader = Reading.CreateXmlReader(
                macroConfigurationsHierarchy,
                false,
                false,
                true,
                new string[] { kernel.GetFullAbsoluteDataPath(null, _MacroConfigurationsXsdPath) });
            // Moves to the first DeviceGroupHierarchy element, this device's own hierarchy; nested
            // ones belong to sub-devices.
            macroConfigurationsHierarchyReader.ReadToFollowing("DeviceGroupHierarchy");
            // A new context for each call carries the online flag to every Group and sub-device
            // reader.
            CustomNodeReader deviceMacroConfigurationsHierarchyReader = new MacroConfigurationsDeviceXmlLoader(
                new MacroConfigurationsXmlReaderContext(this, kernel, isOnline));
            deviceMacroConfigurationsHierarchyReader.Read(macroConfigurationsHierarchyReader);
        }

        #endregion

        #region Factory Settings

        /// <summary>
        /// Builder of a device group hierarchy.
        /// </summary>
        /// <param name="dataProvidersCollector">The hierarchy data providers collector.</param>
        /// <returns>The managed device group hierarchy.</returns>
        public virtual string GetFactorySettings(IHierarchyDataProvidersCollector dataProvidersCollector)
        {
            // Needs the provider Start created; the builder provider is then reset and filled for
            // this export.
            dataProvidersCollector.SetDeviceDataProvider(FullId, factorySettingsGroupHierarchyDataProvider);
            MyFactorySettingsGroupHierarchyBuilderDataProvider.RootGroups.Clear();
            MyFactorySettingsGroupHierarchyBuilderDataProvider.ClearData();
            if (parametersManager != null)
            {
                IModel model = parametersManager.GetModel(_FactorySettingsDeviceInformationsParametersManagerModel);
                if (model != null)
                {
                    // Only a root group named FactorySettings in the DeviceParameters model is
                    // exported as a root.
                    IGroup group = model.GetGroup(_FactorySettingsGroupIdParametersManagerName);
                    if ((group != null) && group.IsRoot)
                    {
                        MyFactorySettingsGroupHierarchyBuilderDataProvider.RootGroups.Add(group);
                    }
                }
            }
            MyFactorySettingsGroupHierarchyBuilderDataProvider.HierarchyDataProvidersCollector = dataProvidersCollector;
            MyFactorySettingsGroupHierarchyBuilderDataProvider.SelectedGroups = selectedFactorySettings;
            MyFactorySettingsGroupHierarchyBuilderDataProvider.SetData(
                GroupHierarchyBuilderTools.GroupHierarchyDeviceDataId.Label,
                FactorySettingsGroupHierarchyDeviceLabelId);
            bool selected = false;
            // The device is marked selected when any factory-settings group id is in the list.
            if (this.selectedFactorySettings.Count > 0)
            {
                selected = true;
            }
            MyFactorySettingsGroupHierarchyBuilderDataProvider.SetData(
                GroupHierarchyBuilderTools.GroupHierarchyDeviceDataId.SelectionState,
                selected.ToString().ToLower());

            string groupHierarchy = MyGroupHierarchyBuilderTools.BuildDeviceGroupHierarchy(MyFactorySettingsGroupHierarchyBuilderDataProvider);

            return groupHierarchy;
        }

        /// <summary>
        /// Apply the factory settings, recursif.
        /// </summary>
        /// <param name="isOnline">The online state.</param>
        /// <param name="factorySettingsHierarchy">The XML factory settings hierarchy.</param>
        public virtual void ApplyFactorySettings(bool isOnline, string factorySettingsHierarchy)
        {
            // Reads the hierarchy with the SGH schema path made absolute by the kernel.
            XmlReader factorySettingsHierarchyReader = Reading.CreateXmlReader(
                factorySettingsHierarchy,
                false,
                false,
                true,
                new string[] { kernel.GetFullAbsoluteDataPath(null, _FactorySettingsXsdPath) });
            // Skips to the first DeviceGroupHierarchy element, the one describing this device.
            factorySettingsHierarchyReader.ReadToFollowing("DeviceGroupHierarchy");
            // The top-level device loader applies this device's groups and forwards each selected
            // nested sub-device hierarchy.
            CustomNodeReader deviceFactorySettingsHierarchyReader = new FactorySettingsDeviceXmlLoader(
                new FactorySettingsXmlReaderContext(this, kernel, isOnline));
            deviceFactorySettingsHierarchyReader.Read(factorySettingsHierarchyReader);
        }
        #endregion

        #region Device services management.

        /// <summary>
        /// Initializes then executes a synchronous service
        /// </summary>
        /// <param name="serviceId">The service id for initialization and execution</param>
        /// <param name="arguments">The initialization arguments</param>
        /// <returns>The init service result</returns>
        public bool InitSynchronousDeviceService(string serviceId, params object[] arguments)
        {
            // These helpers pass this brick as the owner argument to the kernel services manager
            // together with the service id.
            return kernel.ServicesManager.InitInternalService(serviceId, this, arguments);
        }

        /// <summary>
        /// Executes a synchronous service
        /// </summary>
        /// <param name="serviceId">The service id for initialization and execution</param>
        /// <param name="arguments">The initialization arguments</param>
        /// <returns>The execute service results</returns>
        public object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments)
        {
            return kernel.ServicesManager.ExecuteInternalService(serviceId, this, arguments);
        }

        /// <summary>
        /// Ends a synchronous service
        /// </summary>
        /// <param name="serviceId">The service id for initialization and execution</param>
        /// <param name="arguments">The initialization arguments</param>
        public void EndSynchronousDeviceService(string serviceId, params object[] arguments)
        {
            kernel.ServicesManager.EndInternalService(serviceId, this, arguments);
        }

        /// <summary>
        /// Checks that the synchronous service with the given id exists for the device service owner
        /// </summary>
        /// <param name="serviceId">The service id</param>
        /// <returns>true if the device service owner has a service with the given id, false otherwise</returns>
        public bool SynchronousServiceExists(string serviceId)
        {
            // Registration is checked for the service id together with this brick.
            return kernel.ServicesManager.SynchronousServiceRegistered(serviceId, this);
        }

        /// <summary>
        /// Execute an asynchronous service.
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        /// <param name="callBack">The connection monitoring service.</param>
        /// <param name="parameters">The parameteres of the service.</param>
        public bool ExecuteAsynchronousDeviceService(string serviceId, IAsynchronousServiceLauncher callBack, params object[] parameters)
        {
            // The callback and parameters go to the kernel's Start unchanged.
            return kernel.ServicesManager.Start(serviceId, this, callBack, parameters);
        }

        /// <summary>
        /// Stop an asynchronous service.
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        public bool StopAsynchronousDeviceService(string serviceId)
        {
            return kernel.ServicesManager.Stop(serviceId, this);
        }

        /// <summary>
        /// Stop an asynchronous service and send the event evtStopped when the service is stopped.
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        /// <param name="evtStopped">The event raised when the service is stopped.</param>
        public bool StopAsynchronousDeviceService(string serviceId, ManualResetEvent evtStopped)
        {
            // The event is passed on, so the caller can wait for the stop to finish.
            return kernel.ServicesManager.Stop(serviceId, this, evtStopped);
        }

        /// <summary>
        /// Checks that the asynchronous service with the given id exists for the device service owner
        /// </summary>
        /// <param name="serviceId">The service id</param>
        /// <returns>true if the device service owner has a service with the given id, false otherwise</returns>
        public bool AsynchronousServiceExists(string serviceId)
        {
            return kernel.ServicesManager.AsynchronousServiceRegistered(serviceId, this);
        }

        /// <summary>
        /// Checks that the asynchronous service with the given id is running
        /// </summary>
        /// <param name="serviceId">The service id</param>
        /// <returns>true if the device service owner has a service with the given id, false otherwise</returns>
        public bool IsServiceRunning(string serviceId)
        {
            // Unlike the other helpers, IsRunning is asked by service id only, without this brick.
            return kernel.ServicesManager.IsRunning(serviceId);
        }

        #endregion

        #region Private constants

        /// <summary>
        /// Placeholder replaced by the device id in tab page XML.
        /// </summary>
        protected const string _ModuleIdDynamicTag = "{moduleId}";
        protected const string _DataToPrintTopologyXmlFileSystemDeviceValidationSchemaName = ".\\data\\Schemas\\DtmFmk\\DeviceDomain\\SystemDevice\\DD.SysDev.DataToPrint.TopologyTable.xsd";
        protected const string _DataToPrintParameterTableXmlFileDeviceValidationSchemaName = ".\\data\\Schemas\\DtmFmk\\DeviceDomain\\SystemDevice\\DD.Device.DataToPrint.ParameterTable.xsd";
        private const string _ContextXmlPrintableDataNodeName = "PrintableData";
        private const string _ContextXmlDefaultSettingsForCulturePMFile = "CulturePMFile";
        private const string _ContextXmlPrintableDataFileNodeName = "PrintableDataFile";
        private const string _ContextXmlPrintableDataFileContextAttributeName = "context";
        private const string _ContextXmlPrintableDataFilePathAttributeName = "file";
        /// <summary>
        /// Initial capacities: the provider's default buffer length and this class's shared print
        /// buffer.
        /// </summary>
        private const int _DataToPrintProviderBufferDefaultLength = 1024;
        private const int _DataToPrintBufferDefaultLength = 256;
        /// <summary>
        /// Id under which GetParametersListDataToPrint is registered with the print data provider.
        /// </summary>
        public const string _PrintableDataParametersListId = "ParametersList";
        #endregion

        #region Private fields

        /// <summary>
        /// Readonly builder and providers created in the constructor, while the device data
        /// providers are created later by Start.
        /// </summary>
        private readonly GroupHierarchyBuilderTools groupHierarchyBuilderTools = null;

        private readonly FactorySettingsGroupHierarchyBuilderDataProvider factorySettingsGroupHierarchyBuilderDataProvider = null;
        private GroupHierarchyDeviceDataProvidersDefault factorySettingsGroupHierarchyDataProvider = null;

        private const string _FactorySettingsModelIdParametersManagerModel = "DeviceParameters";
        private const string _FactorySettingsGroupIdParametersManagerName = "FactorySettings";
        private const string _FactorySettingsXsdPath = ".\\data\\Schemas\\DtmFmk\\DeviceDomain\\SystemDevice\\DD.SysDev.SGH.xsd";
        protected const string _FactorySettingsDeviceInformationsParametersManagerModel = "DeviceParameters";
        protected const string _FactorySettingsDeviceInformationsConfigurationsId = "DeviceIdentificationData";
        protected const string _FactorySettingsDeviceLabelAttributeId = "DeviceName";
        private const string _ApplyFactorySettingsServiceId = "ApplyFactorySettingsService";

        private readonly MacroConfigurationsGroupHierarchyBuilderDataProvider macroConfigurationsGroupHierarchyBuilderDataProvider = null;
        private GroupHierarchyDeviceDataProvidersDefault macroConfigurationsGroupHierarchyDataProvider = null;

        private const string _MacroConfigurationsModelIdParametersManagerName = "DeviceParameters";
        private const string _MacroConfigurationsGroupIdParametersManagerName = "MacroConfigurations";
        private const string _MacroConfigurationsXsdPath = ".\\data\\Schemas\\DtmFmk\\DeviceDomain\\SystemDevice\\DD.SysDev.SGH.xsd";
        protected const string _MacroConfigurationsDeviceInformationsParametersManagerModel = "DeviceParameters";
        protected const string _MacroConfigurationsDeviceInformationsConfigurationsId = "DeviceIdentificationData";
        protected const string _MacroConfigurationsDeviceLabelAttributeId = "DeviceName";
        private const string _ApplyMacroConfigurationsServiceId = "ApplyMacroConfigurationsService";

        /// <summary>
        /// Never reassigned, only their contents change; the hierarchy exports read them.
        /// </summary>
        private readonly IList<string> selectedFactorySettings = new List<string>();
        private readonly IList<string> selectedMacroConfigurations = new List<string>();

        /// <summary>
        /// Protected and false by default; it must be set before Loading and FreeDependenciesEngine
        /// read it.
        /// </summary>
        protected bool isSystemDevice = false;

        /// <summary>
        /// all Function services to register with their Function model to FunctionsManager.
        /// KeyValuePair.Key = FunctionModelId
        /// KeyValuePair.Value = ServiceId
        /// </summary>
        protected List<KeyValuePair<string, string>> functionsToRegister = new List<KeyValuePair<string, string>>();

        #region Synchronized attribute management

        /// <summary>
        /// Parameter ids that never trigger a synchronized write in OnEditingAttributeChanged.
        /// </summary>
        protected List<string> synchronizedParameterExclusionList = new List<string>();

        #endregion

        #region Data to print management

        /// <summary>
        /// Shared by both print providers, each of which clears it first, so one result is built at
        /// a time.
        /// </summary>
        private readonly StringBuilder datasToPrintBuffer = new StringBuilder(_DataToPrintBufferDefaultLength);

        private readonly DataToPrintProvider datasToPrintProvider = new DataToPrintProvider();

        /// <summary>
        /// Dictionary containing all path to datas which will be printed
        /// </summary>
        protected IDictionary<string, string> printableDataFilePaths = new Dictionary<string, string>();
        #endregion
        /// <summary>
        /// To each edited parameter is associated the original last remote value (set when the editing attribute is set to true).
        /// Used to know if there is a modification for the parameter (if the new value is the same as the initial one, then there is no modification on the parameter).
        /// </summary>
        protected IDictionary<IParameter, string> editedParametersOriginalValues = new Dictionary<IParameter, string>();
        
        /// <summary>
        /// Set by InitializeDevice; attribute change handlers and print providers read it.
        /// </summary>
        protected ISystemDevice systemDevice = null;
        #endregion
        /// <summary>
        /// Create an instance of this brick
        /// </summary>
        public DeviceBrick()
        {
            // The builder and both hierarchy providers are created here, so the readonly fields
            // are set before any export.
            groupHierarchyBuilderTools = new GroupHierarchyBuilderTools(this);
            factorySettingsGroupHierarchyBuilderDataProvider = new FactorySettingsGroupHierarchyBuilderDataProvider(this);
            macroConfigurationsGroupHierarchyBuilderDataProvider = new MacroConfigurationsGroupHierarchyBuilderDataProvider(this);
            MyDatasToPrintProvider.DatasToPrintBufferDefaultLength = _DataToPrintProviderBufferDefaultLength;
            // Registers the two print data sources by id; GetDataToPrint dispatches to them
            // through MyDatasToPrintProvider.
            MyDatasToPrintProvider.RegisterProvider(_PrintableDataParametersListId, new DataToPrintProvider.GetDataToPrintFunction(GetParametersListDataToPrint));
            MyDatasToPrintProvider.RegisterProvider("DTMCustomDataToPrint", new DataToPrintProvider.GetDataToPrintFunction(GetDTMCustomDataToPrint));
        }

        #region Data to print providing

        /// <summary>
        /// Builds the parameters table to print for the given representation.
        /// </summary>
        private string GetParametersListDataToPrint(string title, string dataSourceId, string representationId, Dictionary<string, string> filterSettings)
        {
            bool isConnected = false;
            // Hard cast: a connection status attribute of another type throws here, while
            // GetDTMCustomDataToPrint uses as and treats it as offline.
            UInt32EnumAttribute connexionStatus = (UInt32EnumAttribute)((IDeviceBrick)systemDevice).ExtraDataParametersManager.GetAttribute(_CONNEXION_STATUS_ATTRIBUTE_PATH);
            if (connexionStatus != null && connexionStatus.AsString() != OFFLINE_VALUE)
            {
                isConnected = true;
            }

            // Clears the shared buffer so an early exit returns an empty string.
            datasToPrintBuffer.Length = 0;
            IModel deviceModel = parametersManager.GetModel("DeviceParameters");
            IModel representationModel = null;

            // The representation model comes from the panel's configuration XML, namely the id and
            // markup of its first Model element.
            PanelData panelData = guiManager.GetPanelData(representationId);
            if (panelData != null)
            {
                string modelBuffer = string.Empty;
                string modelId = string.Empty;
                string panelConfiguration = panelData.Configuration;
                if (!string.IsNullOrEmpty(panelConfiguration))
                {
                    XmlDocument configurationDocument = new XmlDocument();
                    // With no resolver, no external resources are fetched while the panel
                    // configuration is parsed.
                    configurationDocument.XmlResolver = null;
                    configurationDocument.InnerXml = panelConfiguration;
                    XmlNodeList modelNodes = configurationDocument.GetElementsByTagName("Model");
                    if (modelNodes.Count > 0)
                    {
                        modelId = modelNodes[0].Attributes["id"].Value;
                        modelBuffer = modelNodes[0].OuterXml;
                    }
                }
                if (!string.IsNullOrEmpty(modelBuffer) && !string.IsNullOrEmpty(modelId))
                {
                    // The model is loaded into the extra data PM only once; later calls find it by
                    // id.
                    if (extraDataParametersManager.GetModel(modelId) == null)
                    {
                        extraDataParametersManager.LoadModelFromResource(modelBuffer, null);
                    }
                    representationModel = extraDataParametersManager.GetModel(modelId);
                }
            }

            // If any of PM, data source, representation model or device model is missing, the
            // method returns an empty string.
            if (parametersManager != null && dataSourceId != null && representationModel != null && deviceModel != null)
            {
                object[] serviceResults = ExecuteSynchronousDeviceService(
                    _GetParameterTableToPrintServiceId,
                    new object[] { deviceModel, isConnected, title, dataSourceId, representationModel, filterSettings });
                if (serviceResults != null && serviceResults.Length != 0)
                {
                    XmlDocument parameterTableDocument = new XmlDocument();
                    parameterTableDocument.XmlResolver = null;
                    parameterTableDocument.InnerXml = (string)serviceResults[0];
                    bool isValid = false;
                    // In a zipped data folder the returned table is accepted without validation.
                    if (kernel != null && kernel.FilesManager.DataFolderZipped)
                    {
                        isValid = true;
                    }
                    else
                    {
                        parameterTableDocument.Schemas.Add(null, base.Kernel.GetFullAbsoluteDataPath(null, _DataToPrintParameterTableXmlFileDeviceValidationSchemaName));
                        DeviceBrick.XmlValidationState state = new DeviceBrick.XmlValidationState();
                        parameterTableDocument.Validate(state.ValidationEventHandler);
                        isValid = state.IsValid;
                    }

                    if (isValid)
                    {
                        // Only a schema-valid table is printed; an invalid one is reported as a
                        // warning and an empty string is returned.
                        datasToPrintBuffer.Append(serviceResults[0]);
                    }
                    else
                    {
                        kernel.ServicesManager.NotifyError(
                            ErrorLevel.Warning,
                            "DeviceGetParameterTableToPrint service returned an invalid xml (schema: " + _DataToPrintParameterTableXmlFileDeviceValidationSchemaName + ")");
                    }
                }
            }

            return datasToPrintBuffer.ToString();
        }

        /// <summary>
        /// Builds the custom data to print provided by the device.
        /// </summary>
        private string GetDTMCustomDataToPrint(string title, string dataSourceId, string representationId, Dictionary<string, string> filterSettings)
        {
            bool isConnected = false;
            // Soft cast: a missing attribute or one of another type leaves the device treated as
            // offline.
            UInt32EnumAttribute connexionStatus = ((IDeviceBrick)systemDevice).ExtraDataParametersManager.GetAttribute(_CONNEXION_STATUS_ATTRIBUTE_PATH) as UInt32EnumAttribute;
            if (connexionStatus != null && connexionStatus.AsString() != OFFLINE_VALUE)
            {
                isConnected = true;
            }

            datasToPrintBuffer.Length = 0;
            // The text is whatever the CustomDataToPrint service returns first, appended without
            // validation.
            object[] serviceResults = ExecuteSynchronousDeviceService(
                "CustomDataToPrint",
                new object[] { isConnected, title, dataSourceId, representationId, filterSettings });
            if (serviceResults != null && serviceResults.Length != 0)
            {
                datasToPrintBuffer.Append(serviceResults[0]);
            }

            return datasToPrintBuffer.ToString();
        }

        /// <summary>
        /// This function return the data to print corresponding
        /// to all datas ids received by the PrintManager
        /// </summary>
        /// <param name="dataIds">Datas ids of the data to print</param>
        /// <returns>Datas correponding to dataId Received</returns>
        public virtual string GetDataToPrint(IDictionary<string, PrintableData> dataIds)
        {
            // Dispatches to the provider functions registered in the constructor.
            return MyDatasToPrintProvider.GetDataToPrint(dataIds);
        }

        /// <summary>
        /// This function return the print data title corresponding to the titleId received
        /// </summary>
        /// <param name="titleId">Title id of the print data</param>
        /// <returns>The print data title corresponding to titleId Received</returns>
        public string GetDataToPrintTitle(string titleId)
        {
            // Falls back to the id itself; e.g. titleId "Params" looks up
            // MDL#LocalizableDatas|CFG#DeviceView_SelectPrintableDataPanel|PRM#Params|ATB#DataToPrintTitle.
            string title = titleId;

            //Gets from attribute model
            string attributeId =
                "MDL#LocalizableDatas|CFG#DeviceView_SelectPrintableDataPanel|PRM#" + titleId + "|ATB#DataToPrintTitle";

            // Hard cast: a non-string attribute at that path throws.
            StringAttribute titleAttribute = (StringAttribute)ExtraDataParametersManager.GetAttribute(attributeId);

            if (titleAttribute != null)
            {
                title = titleAttribute.Value;
            }

            return title;
        }
        #endregion

        public bool ScopeSupported => scopeSupported;

        /// <summary>
        /// Initializes the device associated with the brick.
        /// </summary>
        /// <param name="systemDevice">The system device.</param>
        public void InitializeDevice(ISystemDevice systemDevice)
        {
            // ownerUI and systemDevice are set first because LoadDataInLinkedBricks uses both for
            // views, dialog boxes and attribute handlers.
            ownerUI = new OwnerUI(this, deviceId);
            this.systemDevice = systemDevice;
            LoadDataInLinkedBricks();
            // Passes the system device port's OwnerUI, not the ownerUI created above.
            InitializeDeviceView(consumedSystemDevicePort.OwnerUI);
            InitializeDevicePMTree();
            InitializeScope();
            // Set last, so value changes raised while loading send save requests with saveNow
            // false.
            isDeviceFullyInitialized = true;
        }

        protected OwnerUI ownerUI;

        protected DeviceServicesManager deviceServicesManager;

        protected bool isDeviceFullyInitialized = false;

        private string slotId;

        protected string deviceId = null;

        protected bool isLoading;

        protected bool scopeSupported = false;
        /// <summary>
        /// Initializes the scope if the device support the function.
        /// </summary>
        protected virtual void InitializeScope()
        {
            if (ParametersManager != null)
            {
                // ScopeSupported stays false when the attribute is missing or is not a
                // BooleanAttribute.
                BooleanAttribute scopeFunctionSupported = ParametersManager.GetElement(ATTR_PATH_SCOPE_FUNCTION_SUPORTED) as BooleanAttribute;
                if (scopeFunctionSupported != null)
                {
                    this.scopeSupported = scopeFunctionSupported.Value;
                }
            }
        }

        protected void NotifyToFDTSaveRequest(object saveNow)
        {
            // saveNow must be a boxed bool; the event body is e.g. <SaveRequest saveNow="True" />
            // because bool.ToString yields "True" or "False".
            bool acq = (bool)saveNow;
            XmlDocument xmldoc = new XmlDocument();
            XmlElement xmlEl = xmldoc.CreateElement("SaveRequest");
            xmlEl.SetAttribute("saveNow", acq.ToString());
            xmldoc.AppendChild(xmlEl);
            kernel.ServicesManager.NotifyEvent("SaveRequest", xmldoc.InnerXml);
        }

        /// <summary>
        /// The system device's IsEditing attribute, set by RegisterToAttributesChanges and updated
        /// on every editing flag change.
        /// </summary>
        ParametersManager.Valorizations.Attributes.IAttribute isEditing;
        /// <summary>
        /// Hook for derived classes; does nothing here.
        /// </summary>
        public virtual void ReadAndUpdateParameter(ParametersManager.Valorizations.Parameters.IParameter parameter)
        {

        }

        #region IDeviceBrick Membres

        ArchitectureLayer.Architecture.IKernel IDeviceBrick.Kernel => kernel;
        #endregion

        public ScopeInterfaceAttributes ScopeInterface { get; set; }

        public bool NotifyFDTEnabled
        {
            // Backs the m_notifyFDTEnabled switch that gates OnValueAttributeChanged.
            get { return m_notifyFDTEnabled; }
            set { m_notifyFDTEnabled = value; }
        }

        /// <summary>
        /// Access to the synchronized parameter exclusion list.
        /// </summary>
        public List<string> SynchronizedParameterExclusionList
        {
            // Returns the live list read by OnEditingAttributeChanged; adding a parameter id there
            // suppresses synchronized writes for that parameter.
            get { return synchronizedParameterExclusionList; }
        }
    }
}
