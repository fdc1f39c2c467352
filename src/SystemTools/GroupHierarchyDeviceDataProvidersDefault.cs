using RENLAVO.SysDev.SystemTools;
using GroupHierarchyTools.Tools;
using ParametersManager.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using System;
using System.Collections.Generic;

namespace RENLAVO.SysDev.SystemTools {

    // GroupHierarchyDeviceDataProvidersDefault
    public class GroupHierarchyDeviceDataProvidersDefault: IHierarchyDeviceDataProvider {
        #region Constants

        #region Function Names

        protected const string _FunctionNameSubscribeToLabelValueChanged = "SubscribeToLabelValueChanged";
        protected const string _FunctionNameUnSubscribeToLabelValueChanged = "UnSubscribeToLabelValueChanged";

        #endregion

        #region Parameter Names

        protected const string _ParameterNameLabelId = "labelId";
        protected const string _ParameterNameLabelValueChangedDelegate = "labelValueChangedDelegate";

        #endregion

        #region Messages
        protected const string _ErrorMsgParameterCanNotBeNull = "{0}-{1} : parameter \"{2}\" can not be null.";
        protected const string _ErrorMsgParameterCanNotBeNullOrEmpty
            = "{0}-{1} : parameter \"{2}\" can not be null or empty.";

        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Resolves label ids through named label providers and forwards value changes of the
        /// resolved attributes to hierarchy subscribers, one attribute hook per subscribed label.
        /// </summary>
        private readonly DeviceLabelValueChangedDelegatesManagerTools deviceLabelValueChangedDelegatesManagerTools; // The DeviceLabelValueChangedDelegatesManagerTools.
        private readonly DeviceLabelValueChangedDelegatesManager deviceLabelValueChangedDelegatesManager;        // The device label value changed delegates manager.
        private readonly string deviceId = string.Empty;                                                        // Device id.
        /// <summary>
        /// This is keyed by provider id, the first node of a label id.
        /// </summary>
        private readonly Dictionary<string, IParametersManagerPort> labelProviders                              // labelProviders
            = new Dictionary<string, IParametersManagerPort>();

        #endregion

        #region Construction and Initialization

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="myDeviceId">Device id</param>
        public GroupHierarchyDeviceDataProvidersDefault(string myDeviceId) {
            deviceId = myDeviceId;
            // The manager reaches labels only through the tools, which call back into this
            // provider, so overrides of GetLabelAttribute and DeviceId also govern subscriptions.
            deviceLabelValueChangedDelegatesManagerTools = new DeviceLabelValueChangedDelegatesManagerTools(this);
            deviceLabelValueChangedDelegatesManager = new DeviceLabelValueChangedDelegatesManager(deviceLabelValueChangedDelegatesManagerTools);
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets the device label value changed delegates manager tools.
        /// </summary>
        /// <value> The device label value changed delegates manager tools.</value>
        protected DeviceLabelValueChangedDelegatesManagerTools MyDeviceLabelValueChangedDelegatesManagerTools {
            get { return deviceLabelValueChangedDelegatesManagerTools; }
        }

        /// <summary>
        /// Gets the device label value changed delegates manager.
        /// </summary>
        /// <value> The device label value changed delegates manager. </value>
        protected DeviceLabelValueChangedDelegatesManager MyDeviceLabelValueChangedDelegatesManager {
            get { return deviceLabelValueChangedDelegatesManager; }
        }

        /// <summary>
        /// Get the label providers
        /// </summary>
        protected IDictionary<string, IParametersManagerPort> LabelProviders {
            get { return labelProviders; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Add a label provider to the device
        /// </summary>
        /// <param name="providerId">Provider Id</param>
        /// <param name="labelProvider">IParametersManagerPort</param>
        public void AddLabelProvider(string providerId, IParametersManagerPort labelProvider) {
            // A provider id added again replaces the earlier provider. Labels already subscribed
            // keep the attribute they resolved before, until their last subscriber leaves.
            if (labelProviders.ContainsKey(providerId)) {
                labelProviders[providerId] = labelProvider;
            }
            else {
                labelProviders.Add(providerId, labelProvider);
            }
        }

        /// <summary>
        /// GroupHierarchySelectionDeviceData.SubscribeToLabelValueChanged top level branch callback.
        /// </summary>
        /// <param name="labelId"> Label Id</param>
        /// <param name="labelValueChangedDelegate"> Label value changed delegate </param>
        public virtual void SubscribeToLabelValueChanged(string labelId,
                                                         HierarchyLabelValueChangedDelegate labelValueChangedDelegate) {
            // This is also false for an empty id. A null or empty label id or a null delegate is
            // ignored without error.
            bool parameterLabelIsNotNull = !string.IsNullOrEmpty(labelId);

            if ((labelValueChangedDelegate != null) && parameterLabelIsNotNull) {
                // A label that resolves to no attribute is ignored here, so the subscriber is
                // never called.
                deviceLabelValueChangedDelegatesManager.AddDelegate(labelId, labelValueChangedDelegate);
            }
        }

        /// <summary>
        /// GroupHierarchySelectionDeviceData.UnSubscribeToLabelValueChanged top level branch callback.
        /// </summary>
        /// <param name="labelId"> Label Id</param>
        /// <param name="labelValueChangedDelegate"> Label value changed delegate </param>
        public virtual void UnSubscribeToLabelValueChanged(string labelId,
                                                           HierarchyLabelValueChangedDelegate labelValueChangedDelegate) {
            bool parameterLabelIsNotNull = !string.IsNullOrEmpty(labelId);

            // If label value changed delegate not null
            if ((labelValueChangedDelegate != null) && parameterLabelIsNotNull) {
                // Unsubscribing from a label that has no subscriptions does nothing.
                deviceLabelValueChangedDelegatesManager.RemoveDelegate(labelId, labelValueChangedDelegate);
            }
        }

        /// <summary>
        /// Gets the device id associated with this selectable group hierarchy device data
        /// </summary>
        /// <value> The device id.</value>
        public virtual string DeviceId {
            get { return deviceId; }
        }

        /// <summary>
        /// Get the label
        /// </summary>
        /// <param name="labelId">Label Id</param>
        /// <returns>Return the label</returns>
        public virtual string GetLabel(string labelId) {
            // Stays null when no provider has the label id's first node or the provider finds no
            // attribute.
            string label = null;
            IAttribute labelAttribute = GetLabelAttribute(labelId);
            if (labelAttribute != null) {
                label = labelAttribute.AsString();
            }
            return label;
        }

        /// <summary>
        /// Get the label attribute
        /// </summary>
        /// <param name="labelId"> Label Id</param>
        /// <returns>Return the label attribute</returns>
        protected virtual IAttribute GetLabelAttribute(string labelId) {
            IAttribute labelAttribute = null;
            // The first node of the label id selects the provider, and the remaining path is
            // resolved by that provider. A label id whose first node is "Main" is looked up in the
            // provider added as "Main".
            string providerId = ElementPath._GetFirstNode(labelId);
            if (labelProviders.ContainsKey(providerId)) {
                IParametersManagerPort labelProvider = labelProviders[providerId];
                string providerLabelId = ElementPath._RemoveFirstNode(labelId);
                labelAttribute = labelProvider.GetAttribute(providerLabelId);
            }
            return labelAttribute;
        }

        /// <summary>
        /// Release the data provider
        /// </summary>
        public virtual void Release() {
            // All attribute hooks and subscriptions are dropped. The label providers stay
            // registered.
            deviceLabelValueChangedDelegatesManager.Release();
        }

        #endregion

        #region Protected Inner Classes

        /// <summary>
        /// The device label value changed delegates manager tools.
        /// </summary>
        protected class DeviceLabelValueChangedDelegatesManagerTools
            : DeviceLabelValueChangedDelegatesManager.ITools,
              LabelValueChangedDelegatesInterface.ITools {
            #region Fields

            /// <summary>
            /// Back reference used so label lookups and the device id always come from the owning
            /// provider.
            /// </summary>
            private readonly GroupHierarchyDeviceDataProvidersDefault deviceDataProvider; // The device data provider.

            #endregion

            #region Construction and Initialization

            /// <summary>
            /// DeviceLabelValueChangedDelegatesManagerTools .ctor.
            /// </summary>
            /// <param name="myDeviceDataProvider"> Device data provider</param>
            public DeviceLabelValueChangedDelegatesManagerTools(GroupHierarchyDeviceDataProvidersDefault myDeviceDataProvider) {
                deviceDataProvider = myDeviceDataProvider;
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// Gets the <see cref="IAttribute"/> from a <c>labelId</c>.
            /// </summary>
            public IAttribute GetLabelAttribute(string labelId) {
                return deviceDataProvider.GetLabelAttribute(labelId);
            }

            /// <summary>
            /// Gets the   DeviceId.
            /// </summary>
            public string DeviceId {
                get { return deviceDataProvider.DeviceId; }
            }

            #endregion
        }

        /// <summary>
        /// Device label value changed delegates manager, used by the device data provider to handle the
        /// hierarchy label value changed delegates mechanism.
        /// </summary>
        protected class DeviceLabelValueChangedDelegatesManager {
            #region Constants

            protected const string _FunctionNameDeviceLabelValueChangedDelegatesManager = "DeviceLabelValueChangedDelegatesManager";
            protected const string _FunctionNameAddDelegate = "AddDelegate";
            protected const string _FunctionNameRemoveDelegate = "RemoveDelegate";

            // Parameters
            protected const string _ParameterNameMyCommonData = "myCommonData";
            protected const string _ParameterNameLabelId = "labelId";
            protected const string _ParameterNameHierarchyLabelValueChangedDelegate = "hierarchyLabelValueChangedDelegate";

            #endregion

            #region Constants

            #region Error Messages

            private const string _ErrorMsgParameterCanNotBeNull = "{0}-{1} : parameter \"{2}\" can not be null.";
            private const string _ErrorMsgCanNotFindAttributeFromLabelId
                = "{0}-{1} : can not find the attribute from the label id \"{2}\" in the device of id \"{3}\".";
            private const string _ErrorMsgDelegateNotRegistered
                = "{0}-{1} : the delegate \"{2}\" for the label id \"{3}\" from the device of id \"{4}\" is not registered.";

            #endregion

            #endregion

            #region Fields

            /// <summary>
            /// There is one entry per label id, and it is kept only while the label has
            /// subscribers.
            /// </summary>
            private readonly ITools tools;                                              // Tools.

            /// <summary>
            /// Label value changed delegates managers.
            /// </summary>
            private readonly Dictionary<string, LabelValueChangedDelegatesInterface> labelDelegateInterfaces
                = new Dictionary<string, LabelValueChangedDelegatesInterface>();
            #endregion

            #region Construction and Initialization

            /// <summary>
            /// DeviceLabelValueChangedDelegatesManager .ctor.
            /// </summary>
            /// <param name="myTools">Tools.</param>
            public DeviceLabelValueChangedDelegatesManager(ITools myTools) {
                tools = myTools;
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// AddDelegate.
            /// </summary>
            /// <param name="labelId">Label id.</param>
            /// <param name="hierarchyLabelValueChangedDelegate">Hierarchy label value changed delegate.</param>
            public void AddDelegate(
                string labelId,
                HierarchyLabelValueChangedDelegate hierarchyLabelValueChangedDelegate) {

                // Get the attribute from the label id
                IAttribute labelAttribute = tools.GetLabelAttribute(labelId);

                // If successful.
                if (labelAttribute != null) {
                    // Get (or create) the label value changed delegates interface.
                    LabelValueChangedDelegatesInterface labelValueChangedDelegatesInterface = null;
                    // The attribute is resolved on every call, but only the one resolved for the
                    // first subscriber of a label is kept.
                    if (labelDelegateInterfaces.ContainsKey(labelId)) {
                        labelValueChangedDelegatesInterface = labelDelegateInterfaces[labelId];
                    }
                    else {
                        labelValueChangedDelegatesInterface =
                            new LabelValueChangedDelegatesInterface(tools, labelId, labelAttribute);
                        // Every later subscriber of this label shares this interface and its
                        // single attribute hook.
                        labelDelegateInterfaces.Add(labelId, labelValueChangedDelegatesInterface);
                    }

                    // Add the delegate.
                    labelValueChangedDelegatesInterface.AddDelegate(hierarchyLabelValueChangedDelegate);
                }
            }

            /// <summary>
            /// RemoveDelegate.
            /// </summary>
            /// <param name="hierarchyLabelValueChangedDelegate">Hierarchy label value changed delegate.</param>
            /// <param name="labelId">Label id.</param>
            public void RemoveDelegate(
                string labelId,
                HierarchyLabelValueChangedDelegate hierarchyLabelValueChangedDelegate) {

                // An unknown label id is ignored.
                if (labelDelegateInterfaces.ContainsKey(labelId)) {
                    LabelValueChangedDelegatesInterface labelValueChangedDelegatesInterface =
                        labelDelegateInterfaces[labelId];

                    // Remove the delegate.
                    labelValueChangedDelegatesInterface.RemoveDelegate(hierarchyLabelValueChangedDelegate);

                    // Has the label value changed delegates interface empty.
                    if (!labelValueChangedDelegatesInterface.HasDelegates) {
                        // The entry is dropped with its last subscriber, so the next subscription
                        // resolves the attribute again, through the current provider.
                        labelDelegateInterfaces.Remove(labelId);
                    }
                }
            }

            /// <summary>
            /// Release.
            /// </summary>
            public void Release() {
                // Each interface unhooks from its attribute before the map is cleared. The manager
                // can take new subscriptions afterwards.
                foreach (LabelValueChangedDelegatesInterface labelValueChangedDelegatesInterface
                    in labelDelegateInterfaces.Values) {
                    labelValueChangedDelegatesInterface.Release();
                }

                labelDelegateInterfaces.Clear();
            }

            #endregion

            #region Public Inner Interfaces

            /// <summary>
            /// Label value changed delegates interface tools, used by the device label value changed delegates manager,
            /// as tools, to retrieve other tools.
            /// </summary>
            public interface ITools : LabelValueChangedDelegatesInterface.ITools
            {
                #region Public Methods

                /// <summary>
                /// Gets the <see cref="IAttribute"/> from a <c>labelId</c>.
                /// </summary>
                ///
                /// <param name="labelId"> Label id.</param>
                ///
                /// <returns> The attribute; or <see langword="null"/> if an attribute could not be found for the
                /// specified <paramref name="labelId"/>.
                /// </returns>
                IAttribute GetLabelAttribute(string labelId);

                #endregion
            }

            #endregion
        }

        /// <summary>
        /// The label value changed delegats interface, used by the device label value changed delegates
        /// manager.
        /// </summary>
        protected class LabelValueChangedDelegatesInterface {
            #region Constants

            protected const string _FunctionNameLabelValueChangedDelegatesInterface = "LabelValueChangedDelegatesInterface";
            protected const string _FunctionNameDestructorLabelValueChangedDelegatesInterface = "~LabelValueChangedDelegatesInterface";
            protected const string _FunctionNameAddDelegate = "AddDelegate";
            protected const string _FunctionNameRemoveDelegate = "RemoveDelegate";

            // Parameters
            protected const string _ParameterNameMyCommonData = "myCommonData";
            protected const string _ParameterNameMyLabelAttribute = "myLabelAttribute";
            #endregion

            #region Error Messages

            private const string _ErrorMsgParameterCanNotBeNull = "{0}-{1} : parameter \"{2}\" can not be null.";
            private const string _ErrorMsgSomeDelegatesHaveNotBeenUnsubscribed
                = "{0}-{1} : some delegates for the label id \"{2}\" from the device of id \"{3}\" have not been unregistered.";
            private const string _ErrorMsgDelegateAlreadyRegistered
                = "{0}-{1} : the delegate \"{2}\" for the label id \"{3}\" from the device of id \"{4}\" is already registered.";
            private const string _ErrorMsgDelegateNotRegistered
                = "{0}-{1} : the delegate \"{2}\" for the label id \"{3}\" from the device of id \"{4}\" is not registered.";

            #endregion

            #region Fields

            private readonly ITools tools;                                              // Tools.
            private readonly string labelId;                                            // Label id.
            /// <summary>
            /// The handler stays hooked on this attribute exactly while the event below has
            /// subscribers.
            /// </summary>
            private readonly IAttribute labelAttribute;                                 // Label attribute associated with the label id.

            /// <summary>
            /// List of subscribers to the custom-event <see cref="hierarchyLabelValueChanged"/> .
            /// </summary>
            private event HierarchyLabelValueChangedDelegate hierarchyLabelValueChanged;

            private readonly List<HierarchyLabelValueChangedDelegate>           // List of hierarchy label value changed delegates.
                hierarchyLabelValueChangedDelegates
                    = new List<HierarchyLabelValueChangedDelegate>();

            #endregion

            #region Construction and Initialization

            /// <summary>
            /// LabelValueChangedDelegatesInterface .ctor.
            /// </summary>
            /// <param name="myTools">Tools.</param>
            /// <param name="myLabelId">Label id.</param>
            /// <param name="myLabelAttribute">Label attribute.</param>
            public LabelValueChangedDelegatesInterface(ITools myTools, string myLabelId, IAttribute myLabelAttribute) {
                tools = myTools;
                labelId = myLabelId;
                labelAttribute = myLabelAttribute;
            }

            /// <summary>
            /// Destructor of the LabelValueChangedDelegatesInterface class.
            /// </summary>
            ~LabelValueChangedDelegatesInterface() {
                // Release is called only while subscribers remain; otherwise the attribute hook is
                // already gone.
                if (hierarchyLabelValueChanged != null) {
                    Release();
                }
            }

            /// <summary>
            /// Release.
            /// </summary>
            public void Release() {
                // The guard makes repeated Release calls do nothing after the first.
                if (hierarchyLabelValueChanged != null) {
                    labelAttribute.ValueChanged -= AttributeValueChangedHandler;
                    // All subscribers are dropped at once, so HasDelegates is false afterwards.
                    hierarchyLabelValueChanged = null;
                }
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Gets a value indicating whether this LabelValueChangedDelegatesInterface has the delegates.
            /// </summary>
            /// <value>
            /// <see langword="true"/> if has delegates; otherwise, <see langword="false"/>.
            /// </value>
            public bool HasDelegates {
                get {
                    bool hasDelegates = false;
                    // A null event means no subscriber is left.
                    if (hierarchyLabelValueChanged != null) {
                        hasDelegates = true;
                    }

                    return hasDelegates;
                }
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// AddDelegate.
            /// </summary>
            /// <param name="labelValueChangeDelegate">Hierarchy label value changed delegate.</param>
            public void AddDelegate(HierarchyLabelValueChangedDelegate labelValueChangeDelegate) {
                // A null delegate is ignored and hooks nothing.
                if (labelValueChangeDelegate != null) {

                    // Is the list empty.
                    if (hierarchyLabelValueChanged == null) {
                        // Subscribe attribute value changed handler
                        labelAttribute.ValueChanged += AttributeValueChangedHandler;
                    }

                    // Add the delegate to the  EVENT .
                    hierarchyLabelValueChanged += labelValueChangeDelegate;
                }
            }

            /// <summary>
            /// RemoveDelegate.
            /// </summary>
            /// <param name="labelValueChangeDelegate">Hierarchy label value changed delegate.</param>
            public void RemoveDelegate(HierarchyLabelValueChangedDelegate labelValueChangeDelegate) {
                if (labelValueChangeDelegate != null) {
                    // Remove the delegate from the  EVENT .
                    hierarchyLabelValueChanged -= labelValueChangeDelegate;

                    // If list is empty.
                    if (hierarchyLabelValueChanged == null) {
                        // Unsubscribe handler.
                        labelAttribute.ValueChanged -= AttributeValueChangedHandler;
                    }
                }
            }

            #endregion

            #region Protected Methods

            /// <summary>
            /// Attribute value changed handler.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="attribute">Attribute.</param>
            protected void AttributeValueChangedHandler(object sender, IAttribute attribute) {
                // Subscribers receive the device id, the label id and the new value as a string,
                // read from the attribute passed with the change.
                if (hierarchyLabelValueChanged != null) {
                    // Informs all the subscribers.
                    hierarchyLabelValueChanged(tools.DeviceId, labelId, attribute.AsString());
                }
            }
            #endregion

            #region Public Inner Interfaces

            /// <summary>
            /// Label value changed delegates interface tools, used by the label value changed delegates
            /// interface, as tools, to retrieve other tools.
            /// </summary>
            public interface ITools {
                #region Public Qualities

                /// <summary>
                /// Gets the   DeviceId.
                /// </summary>
                string DeviceId { get; }

                #endregion
            }
            #endregion
        }

        #endregion
    }
}
