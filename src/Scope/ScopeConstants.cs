/*
 * Holds the string keys and fixed counts that the scope code shares to name its model,
 * configuration blocks, attributes, services, states, trigger settings and trigger types. Every
 * member is a public const, so its value is copied into any assembly that references it when that
 * assembly is built. Changing a value here therefore needs those assemblies rebuilt. Several
 * constants in different groups hold the same text, such as ParameterDeviceName, ParameterPath and
 * Trace, so a value alone does not show which group it came from.
 */
using System;


namespace RENLAVO.SysDev.Scope
{
    /// <summary>
    /// The class is static and holds only constants, so it is never instantiated and carries no
    /// state.
    /// </summary>
    public static class ScopeConstants
    {
        /// <summary>
        /// The model key ExtraDataPM shares no text with SCOPE_NAME, so the two are separate
        /// identifiers and not aliases.
        /// </summary>
        public const string SCOPE_MODEL_NAME = "ExtraDataPM";
        public const string SCOPE_NAME = "Scope";

        public const string TRIGGERS_NAME = "Triggers";
        public const string TRIGGER_NAME = "Trigger";
        /// <summary>
        /// Slow and Fast are the two scope type values. The configuration blocks
        /// CONFIG_NAME_SLOW_CONFIGURATION and CONFIG_NAME_FAST_CONFIGURATION use different text
        /// (SlowScope, FastScope), so a type value cannot stand in for a block name.
        /// </summary>
        public const string SCOPE_TYPE_SLOW = "Slow";
        public const string SCOPE_TYPE_FAST = "Fast";
        public const string SCOPE_CHANNELS_NAME = "Channels";
        /// <summary>
        /// There are 10 channels and 40 traces, and 40 equals 10 channels times
        /// TRACE_CHANNEL_LINKS_MAX_TRACE_NUMBER (4).
        /// </summary>
        public const int SCOPE_CHANNELS_NUMBER = 10;
        public const int SCOPE_TRACES_NUMBER = 40;
        public const string SCOPE_TRACE_NAME = "TraceDatas";

        /// <summary>
        /// The counts give 2 triggers and 10 trigger conditions, so a full set of conditions across
        /// both triggers is 2 × 10 = 20.
        /// </summary>
        public const int TRIGGER_NUMBER = 2;
        public const int TRIGGER_CONDITION_NUMBER = 10;

        /// <summary>
        /// These are mixed-case words, unlike the upper-case STATE_ values further down, so the two
        /// sets of text are not interchangeable.
        /// </summary>
        public const string TRIGGER_CONDITION_AND = "And";
        public const string TRIGGER_CONDITION_OR = "Or";

        /// <summary>
        /// Trigger ids start at 1: start is 1 and stop is 2. Indexing a zero-based array of
        /// TRIGGER_NUMBER (2) entries with them needs one subtracted, so id 2 maps to index 1.
        /// </summary>
        public const int TRIGGER_START_ID = 1;
        public const int TRIGGER_STOP_ID = 2;

        /// <summary>
        /// StartStop is written as one word with no separator.
        /// </summary>
        public const string TRIGGER_MODE_AUTO = "Auto";
        public const string TRIGGER_MODE_SINGLE = "Single";
        public const string TRIGGER_MODE_START_STOP = "StartStop";

        #region Configurations
        /// <summary>
        /// These are the names of configuration blocks, as distinct from the attribute names inside
        /// them in the regions below.
        /// </summary>
        public const string CONFIG_NAME_ACQUISITION = "ScopeAcquisition";
        public const string CONFIG_NAME_CONFIGURATION = "ScopeConfig";
        public const string CONFIG_NAME_SLOW_CONFIGURATION = "SlowScope";
        public const string CONFIG_NAME_FAST_CONFIGURATION = "FastScope";
        public const string CONFIG_NAME_SCOPE_SERVICES = "ScopeServices";
        public const string CONFIG_NAME_SCOPE_TRACES = "ScopeTraces";
        public const string CONFIG_NAME_SCOPE_TRACE_CHANNEL_LINKS = "ScopeTraceChannelLinks";
        public const string CONFIG_NAME_DEVICE_SCOPE_ATTRIBUTE_MAPPING = "DeviceScopeAttributeMapping";
        #endregion Configurations

        #region Attributes
        #region Acquisition
        /// <summary>
        /// Run, StartEnable and StopEnable are short, generic names that keep their meaning only
        /// inside the ScopeAcquisition block.
        /// </summary>
        public const string ATTR_NAME_ACQUISITION_RUN = "Run";
        public const string ATTR_NAME_ACQUISITION_REMAINING_TIME = "RemainingRecordingTime";
        public const string ATTR_NAME_ACQUISITION_START_TIME = "StartRecordingTime";
        public const string ATTR_NAME_ACQUISITION_START_ENABLE = "StartEnable";
        public const string ATTR_NAME_ACQUISITION_STOP_ENABLE = "StopEnable";
        public const string ATTR_NAME_ACQUISITION_KEEP_TRACE_ACTIVATED = "KeepTraceActivated";
        public const string ATTR_NAME_ACQUISITION_STATUS = "Status";
        public const string ATTR_NAME_ACQUISITION_LAST_ERROR_SERVICE = "LastErrorService";
        public const string ATTR_NAME_ACQUISITION_LAST_ERROR_MESSAGE = "LastErrorMessage";
        /// <summary>
        /// New, current and last scope states are kept under three separate attribute names.
        /// </summary>
        public const string ATTR_NAME_ACQUISITION_SCOPE_STATE_NEW = "ScopeStateNew";
        public const string ATTR_NAME_ACQUISITION_SCOPE_STATE_CURRENT = "ScopeStateCurrent";
        public const string ATTR_NAME_ACQUISITION_SCOPE_STATE_LAST = "ScopeStateLast";
        public const string ATTR_NAME_ACQUISITION_SCOPE_CONFIG_CHANGED = "ScopeConfigChanged";
        #endregion Acquisition

        #region Device attribute mapping
        /// <summary>
        /// The displayed minimum and maximum have their own names apart from the plain
        /// MappedMinimumValue and MappedMaximumValue, so the two pairs are separate fields.
        /// </summary>
        public const string ATTR_NAME_MAPPED_UNIT_LABEL = "MappedUnitLabel";
        public const string ATTR_NAME_MAPPED_LONG_LABEL = "MappedLongLabel";
        public const string ATTR_NAME_MAPPED_MIN_VALUE = "MappedMinimumValue";
        public const string ATTR_NAME_MAPPED_DISP_VALUE = "MappedDisplayedValue";
        public const string ATTR_NAME_MAPPED_EDIT_VALUE = "MappedEditValue";
        public const string ATTR_NAME_MAPPED_SHORT_LABEL = "MappedShortLabel";
        public const string ATTR_NAME_MAPPED_DISPLAYED_MAX_VALUE = "MappedDisplayedMaxValue";
        public const string ATTR_NAME_MAPPED_MAX_VALUE = "MappedMaximumValue";
        public const string ATTR_NAME_MAPPED_DISPLAYED_MIN_VALUE = "MappedDisplayedMinValue";
        #endregion Device attribute mapping

        #region Configuration
        /// <summary>
        /// These three names sit directly in the configuration, outside the PRM_ groups that
        /// follow.
        /// </summary>
        public const string ATTR_NAME_CONFIG_DTM_ID = "DtmId";
        public const string ATTR_NAME_CONFIG_USED_DEVICES = "UsedDevices";
        public const string ATTR_NAME_CONFIG_SELECTED_SCOPE = "SelectedScopeType";

        #region Channels
        /// <summary>
        /// Each sub-region opens with a PRM_ group name, followed by the ATTR_ names kept with it
        /// in that region.
        /// </summary>
        public const string PRM_NAME_CONFIG_CHANNELS_CHANNEL = "Channel";
        public const string ATTR_NAME_CONFIG_CHANNELS_CHANNEL_PARAMETER_DEVICE_NAME = "ParameterDeviceName";
        public const string ATTR_NAME_CONFIG_CHANNELS_CHANNEL_PARAMETER_PATH = "ParameterPath";
        #endregion Channels

        #region Sampling
        /// <summary>
        /// Duration, rate and preset rate are three distinct selections under Sampling.
        /// </summary>
        public const string PRM_NAME_CONFIG_SAMPLING = "Sampling";
        public const string ATTR_NAME_CONFIG_SAMPLING_SELECTED_DURATION = "SelectedDuration";
        public const string ATTR_NAME_CONFIG_SAMPLING_SELECTED_RATE = "SelectedRate";
        public const string ATTR_NAME_CONFIG_SAMPLING_SELECTED_PRESET_RATE = "SelectedPresetRate";
        #endregion Sampling

        #region Parameters settings
        /// <summary>
        /// The device-name, path and value lists are three parallel names.
        /// </summary>
        public const string PRM_NAME_CONFIG_PARAMETERS_SETTINGS = "ParametersSetting";
        public const string ATTR_NAME_CONFIG_PARAM_SETTINGS_DEVICE_NAMES = "ParameterDeviceNamesList";
        public const string ATTR_NAME_CONFIG_PARAM_SETTINGS_PATHS = "ParametersList";
        public const string ATTR_NAME_CONFIG_PARAM_SETTINGS_VALUES = "ParametersValues";
        #endregion Parameters settings

        #region Capture settings
        public const string PRM_NAME_CONFIG_CAPTURE_DATA = "CaptureData";
        public const string ATTR_NAME_CONFIG_CAPTURE_DATA_ENABLED = "CaptureDataEnable";
        /// <summary>
        /// Capture data reuses exactly the text of the parameter settings names
        /// (ParameterDeviceNamesList, ParametersList, ParametersValues). The two groups therefore
        /// differ only by their PRM_ names, ParametersSetting and CaptureData.
        /// </summary>
        public const string ATTR_NAME_CONFIG_CAPTURE_DATA_DEVICE_NAMES = "ParameterDeviceNamesList";
        public const string ATTR_NAME_CONFIG_CAPTURE_DATA_PATHS = "ParametersList";
        public const string ATTR_NAME_CONFIG_CAPTURE_DATA_VALUES = "ParametersValues";
        #endregion Capture settings
        #endregion Configuration

        #region Export
        /// <summary>
        /// This is the only constant under Export and uses the PRT_ prefix; its value is Enable.
        /// </summary>
        public const string PRT_NAME_SERVICE_ENABLE = "Enable";
        #endregion Export
        #endregion Attributes

        #region Triggers
        /// <summary>
        /// These hold the same text as the channel keys ParameterDeviceName and ParameterPath.
        /// </summary>
        public const string ATTR_NAME_TRIGGERS_CONDITION_PARAMETER_DEVICE_NAME = "ParameterDeviceName";
        public const string ATTR_NAME_TRIGGERS_CONDITION_PARAMETER_PATH = "ParameterPath";
        public const string ATTR_NAME_TRIGGERS_SELECTED_DISPLAY = "SelectedDisplay";
        public const string ATTR_NAME_TRIGGERS_SELECTED_MODE = "SelectedMode";
        public const string ATTR_NAME_TRIGGERS_SELECTED_DELAY = "SelectedDelay";
        public const string ATTR_NAME_TRIGGERS_SELECTED_FILTER = "SelectedFilter";
        /// <summary>
        /// Obsolete with error set to true, so any reference to it fails to build. Its value equals
        /// ATTR_NAME_TRIGGERS_SELECTED_FILTER, so switching to that constant keeps the same text.
        /// </summary>
        [Obsolete("Please use global filter : ATTR_NAME_TRIGGERS_SELECTED_FILTER" , true )]
        public const string ATTR_NAME_TRIGGERS_CONDITION_SELECTED_FILTER = "SelectedFilter";
        public const string ATTR_NAME_TRIGGERS_CONDITION_SELECTED = "Selected";
        public const string ATTR_NAME_TRIGGERS_CONDITION_TYPE = "Type";
        public const string ATTR_NAME_TRIGGERS_CONDITION_LINK_WITH_NEXT_COND = "LinkWithNextCondition";
        /// <summary>
        /// Five numbered value slots, Value1 to Value5, sit beside each condition's Type.
        /// </summary>
        public const string ATTR_NAME_TRIGGERS_CONDITION_VALUE1 = "Value1";
        public const string ATTR_NAME_TRIGGERS_CONDITION_VALUE2 = "Value2";
        public const string ATTR_NAME_TRIGGERS_CONDITION_VALUE3 = "Value3";
        public const string ATTR_NAME_TRIGGERS_CONDITION_VALUE4 = "Value4";
        public const string ATTR_NAME_TRIGGERS_CONDITION_VALUE5 = "Value5";
        public const string ATTR_NAME_TRIGGERS_CONDITION_TRIGGERED = "Triggered";
        /// <summary>
        /// Condition is the group name whose fields are the ATTR_NAME_TRIGGERS_CONDITION_ names
        /// above.
        /// </summary>
        public const string PRM_NAME_TRIGGERS_CONDITION = "Condition";

        /// <summary>
        /// The two display modes, Expert and Standard, are mixed-case words.
        /// </summary>
        public const string DISPLAY_MODE_EXPERT = "Expert";
        public const string DISPLAY_MODE_STANDARD = "Standard";
        #endregion Triggers

        #region Services
        public const string SERVICE_ID_SCOPE_SYNCHRONIZATION = "ScopeSynchroService";

        /// <summary>
        /// The System and Device sets each hold six ids with the same six suffixes (Configure,
        /// GetScopeData, StartAcquisition, ForceTriggerStart, StopAcquisition, ForceTriggerStop),
        /// differing only by prefix.
        /// </summary>
        public const string SERVICE_ID_SYSTEM_CONFIGURE = "SystemConfigureScope";
        public const string SERVICE_ID_SYSTEM_GET_SCOPE_DATA = "SystemGetScopeData";
        public const string SERVICE_ID_SYSTEM_START_ACQUISITION = "SystemStartAcquisition";
        public const string SERVICE_ID_SYSTEM_FORCE_TRIGGER_START = "SystemForceTriggerStart";
        public const string SERVICE_ID_SYSTEM_STOP_ACQUISITION = "SystemStopAcquisition";
        public const string SERVICE_ID_SYSTEM_FORCE_TRIGGER_STOP = "SystemForceTriggerStop";

        public const string SERVICE_ID_DEVICE_CONFIGURE = "DeviceConfigureScope";
        public const string SERVICE_ID_DEVICE_GET_SCOPE_DATA = "DeviceGetScopeData";
        public const string SERVICE_ID_DEVICE_START_ACQUISITION = "DeviceStartAcquisition";
        public const string SERVICE_ID_DEVICE_FORCE_TRIGGER_START = "DeviceForceTriggerStart";
        public const string SERVICE_ID_DEVICE_STOP_ACQUISITION = "DeviceStopAcquisition";
        public const string SERVICE_ID_DEVICE_FORCE_TRIGGER_STOP = "DeviceForceTriggerStop";
        #endregion Services

        #region Model
        /// <summary>
        /// State values are upper case, so NONE here differs in text from HMI_SERVICE_STATE_NONE,
        /// which is None.
        /// </summary>
        public const string STATE_NONE = "NONE";
        public const string STATE_STOPPED = "STOPPED";
        public const string STATE_WAITING = "WAITING";
        public const string STATE_TRIGGERING = "TRIGGERING";
        public const string STATE_READY = "READY";
        #endregion Model

        #region HMI
        /// <summary>
        /// The constant names do not always match their text: EXECUTION_HAS_SUCCEEDED holds
        /// ExecutionSucceeded, and EXECUTION_HAS_FAILED holds ExecutionFailed.
        /// </summary>
        public const string HMI_SERVICE_STATE_NONE = "None";
        public const string HMI_SERVICE_STATE_EXECUTE_SERVICE_ASKED = "ExecuteServiceAsked";
        public const string HMI_SERVICE_STATE_EXECUTION_HAS_SUCCEEDED = "ExecutionSucceeded";
        public const string HMI_SERVICE_STATE_EXECUTION_HAS_FAILED = "ExecutionFailed";
        public const string HMI_SERVICE_STATE_PREPARE_TO_EXECUTE_SERVICE = "PrepareToExecuteService";
        #endregion HMI


        #region Service Engineering StarterKit

        /// <summary>
        /// ParameterDeviceName and ParameterPath here hold the same text as the channel and trigger
        /// condition keys.
        /// </summary>
        public const string ATTR_NAME_TRACES_CONFIG_PARAMETER_DEVICE_NAME = "ParameterDeviceName";
        public const string ATTR_NAME_TRACES_CONFIG_PARAMETER_PATH        = "ParameterPath";
        public const string ATTR_NAME_TRACES_CONFIG_TRACE                 = "Trace";
        public const string ATTR_NAME_TRACES_CONFIG_TRACE_TYPE            = "TraceType";
        public const string ATTR_NAME_TRACES_CONFIG_COMMENT               = "Comment";
        public const string ATTR_NAME_TRACES_CONFIG_CONFIG_DESCRIPTION    = "ConfigDescription";
        /// <summary>
        /// The trace settings names use their own text (ParametersSettingsDeviceNames,
        /// ParametersSettingsValues, ParametersSettingsPath), unlike the ParametersSetting group,
        /// which uses ParameterDeviceNamesList, ParametersValues and ParametersList.
        /// </summary>
        public const string ATTR_NAME_TRACES_CONFIG_PARAMETERS_SETTINGS_DEVICE_NAMES = "ParametersSettingsDeviceNames";
        public const string ATTR_NAME_TRACES_CONFIG_PARAMETERS_SETTINGS_VALUES = "ParametersSettingsValues";
        public const string ATTR_NAME_TRACES_CONFIG_PARAMETERS_SETTINGS_PATHS = "ParametersSettingsPath";
        public const string ATTR_NAME_TRACES_CONFIG_UNIT_X_LABEL          = "UnitXLabel";
        public const string ATTR_NAME_TRACES_CONFIG_UNIT_Y_LABEL          = "UnitYLabel";
        
        /// <summary>
        /// ChannelLink is the group name for the link attributes that follow.
        /// </summary>
        public const string PRM_NAME_TRACE_CHANNEL_LINKS_CHANNEL_LINK                  = "ChannelLink";
        public const string ATTR_NAME_TRACE_CHANNEL_LINKS_ACTIVE_TRACE                 = "ActiveTrace";
        public const string ATTR_NAME_TRACE_CHANNEL_LINKS_NEXT_ACTIVE_TRACE            = "NextActiveTrace";
        /// <summary>
        /// This holds Trace, the same text as ATTR_NAME_TRACES_CONFIG_TRACE.
        /// </summary>
        public const string ATTR_NAME_TRACE_CHANNEL_LINKS_TRACE                        = "Trace";
        /// <summary>
        /// 4 traces per channel link; times SCOPE_CHANNELS_NUMBER (10) this gives
        /// SCOPE_TRACES_NUMBER (40).
        /// </summary>
        public const int    TRACE_CHANNEL_LINKS_MAX_TRACE_NUMBER                       = 4;

        #endregion  Service Engineering StarterKit

        #region Triggers
        /// <summary>
        /// There are seven trigger type values, kept in a second Triggers region apart from the
        /// condition attribute names.
        /// </summary>
        public const string TRIGGERS_TYPE_GROWING_EDGE           = "GrowingEdge";
        public const string TRIGGERS_TYPE_FALLING_EDGE           = "FallingEdge";
        public const string TRIGGERS_TYPE_FALLING_GROWING_EDGE   = "FallingGrowingEdge";
        public const string TRIGGERS_TYPE_WINDOWS_OUT            = "WindowsOut";
        public const string TRIGGERS_TYPE_WINDOWS_IN             = "WindowsIn";
        public const string TRIGGERS_TYPE_BINART_AND             = "BinaryAnd";
        public const string TRIGGERS_TYPE_BINART_OR              = "BinaryOr";
        #endregion  Triggers
    }
}
