/*
 * Gathers the settings of one scope type, named by the string given at construction, from the
 * sub-configuration of ScopeConfig called that name plus "Scope". GetAttributes reads sampling,
 * parameters-setting and capture-data attributes from three parameters of that sub-configuration.
 * It then asks the channel and trigger attribute objects created in the constructor, which share
 * the same port and type name, to load theirs. The result is true only when all ten local
 * attributes were found and both child loads returned true.
 */
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using System.Windows.Forms;

namespace RENLAVO.SysDev.Scope.ScopeInterface
{
    public class ScopeSubConfigAttributes : ScopeAttributes
    {
        /// <summary>
        /// Fixed at construction and passed to both child objects; a null name makes GetAttributes
        /// return false without loading anything, children included.
        /// </summary>
        private readonly string scopeTypeName;

        /// <summary>
        /// Each of these is replaced only when its parent parameter exists, so a parameter missing
        /// on a later call leaves the reference stored by an earlier call.
        /// </summary>
        private DoubleAttribute selectedDurationAttr;
        private DoubleAttribute selectedRateAttr;
        private StringAttribute selectedPresetRateAttr;
        private ListOfStringsAttribute parametersSettingsDeviceNamesAttr;
        private ListOfStringsAttribute parametersSettingsPathsAttr;
        private ListOfStringsAttribute parametersSettingsValuesAttr;
        private BooleanAttribute captureDataEnabledAttr;
        private ListOfStringsAttribute captureDataDeviceNamesAttr;
        private ListOfStringsAttribute captureDataPathsAttr;
        private ListOfStringsAttribute captureDataValuesAttr;

        /// <summary>
        /// Created once per instance; their GetAttributes runs as part of this class's
        /// GetAttributes.
        /// </summary>
        private readonly ScopeChannelsConfigAttributes channelsConfig;
        private readonly ScopeTriggersConfigAttributes triggersConfig;

        #region Properties

        /// <summary>
        /// ChannelsConfig attribute
        /// </summary>
        public ScopeChannelsConfigAttributes ChannelsConfig
        {
            get { return channelsConfig; }
        }

        /// <summary>
        /// TriggersConfig attribute
        /// </summary>
        public ScopeTriggersConfigAttributes TriggersConfig
        {
            get { return triggersConfig; }
        }

        /// <summary>
        /// SelectedDuration attribute
        /// </summary>
        public DoubleAttribute SelectedDurationAttr
        {
            get { return this.selectedDurationAttr; }
        }

        /// <summary>
        /// SelectedRateAttr attribute
        /// </summary>
        public DoubleAttribute SelectedRateAttr
        {
            get { return selectedRateAttr; }
        }

        /// <summary>
        /// SelectedPresetRateAttr attribute
        /// </summary>
        public StringAttribute SelectedPresetRateAttr
        {
            get { return selectedPresetRateAttr; }
        }

        /// <summary>
        /// ParametersSettingsDeviceNamesAttr attribute
        /// </summary>
        public ListOfStringsAttribute ParametersSettingsDeviceNamesAttr
        {
            get { return parametersSettingsDeviceNamesAttr; }
        }

        /// <summary>
        /// ParametersSettingsPathsAttr attribute
        /// </summary>
        public ListOfStringsAttribute ParametersSettingsPathsAttr
        {
            get { return parametersSettingsPathsAttr; }
        }

        /// <summary>
        /// ParametersSettingsValuesAttr attribute
        /// </summary>
        public ListOfStringsAttribute ParametersSettingsValuesAttr
        {
            get { return parametersSettingsValuesAttr; }
        }

        /// <summary>
        /// CaptureDataEnabledAttr attribute
        /// </summary>
        public BooleanAttribute CaptureDataEnabledAttr
        {
            get { return captureDataEnabledAttr; }
        }

        /// <summary>
        /// CaptureDataDeviceNamesAttr attribute
        /// </summary>
        public ListOfStringsAttribute CaptureDataDeviceNamesAttr
        {
            get { return captureDataDeviceNamesAttr; }
        }

        /// <summary>
        /// CaptureDataPathsAttr attribute
        /// </summary>
        public ListOfStringsAttribute CaptureDataPathsAttr
        {
            get { return captureDataPathsAttr; }
        }

        /// <summary>
        /// CaptureDataValuesAttr attribute
        /// </summary>
        public ListOfStringsAttribute CaptureDataValuesAttr
        {
            get { return captureDataValuesAttr; }
        }

        #endregion Properties

        /// <summary>
        /// Constructor of ScopeSubConfigAttributes
        /// allocates memory for attributes managers
        /// for channels config and triggers config
        /// </summary>
        /// <param name="scTypeName">the scope type name</param>
        public ScopeSubConfigAttributes(ParametersManager.Architecture.IParametersManagerPort scopeIntPM, string scTypeName) : base(scopeIntPM)
        {
            scopeTypeName = scTypeName;

            // Built from this.ScopeInterfacePM, which the base constructor has already set, so the
            // children share the same port and the same type name.
            channelsConfig = new ScopeChannelsConfigAttributes(this.ScopeInterfacePM, scopeTypeName);
            triggersConfig = new ScopeTriggersConfigAttributes(this.ScopeInterfacePM, scopeTypeName);
        }

        /// <summary>
        /// Retrieves all attributes using the attributesGetter
        /// </summary>
        /// <returns>True if found, false if not nor the scope model is null</returns>
        public override bool GetAttributes()
        {
            bool result = false;
            if (base.ScopeModel != null)
            {
                // Looks up through ScopeModel rather than through RootConfig.
                IConfiguration scopeConfig = base.ScopeModel.GetConfiguration("ScopeConfig");

                if (scopeConfig != null && this.scopeTypeName != null)
                {
                    //sets the typeName root config object
                    IConfiguration scopeSettingSubConfig = scopeConfig.GetSubConfiguration(this.scopeTypeName + "Scope");

                    // With a type name of "Slow" the sub-configuration looked up is "SlowScope";
                    // if it is missing, the children are not asked to load and the result is
                    // false.
                    if (scopeSettingSubConfig != null)
                    {
                        // Get sampling parameters
                        IParameter samplingParam = scopeSettingSubConfig.GetParameter("Sampling");
                        // Sampling, ParametersSetting and CaptureData are read independently; a
                        // missing parameter skips only its own block, and the null check below
                        // catches it.
                        if (samplingParam != null)
                        {
                            this.selectedDurationAttr = samplingParam.GetAttribute("SelectedDuration") as DoubleAttribute;
                            this.selectedRateAttr = samplingParam.GetAttribute("SelectedRate") as DoubleAttribute;
                            this.selectedPresetRateAttr = samplingParam.GetAttribute("SelectedPresetRate") as StringAttribute;
                        }

                        // Get parameters settings values
                        IParameter parametersSettingParam = scopeSettingSubConfig.GetParameter("ParametersSetting");
                        if (parametersSettingParam != null)
                        {
                            // ParametersSetting and CaptureData use the same three attribute
                            // names, so each list lands in a different field depending on which
                            // parameter it came from.
                            this.parametersSettingsDeviceNamesAttr = parametersSettingParam.GetAttribute("ParameterDeviceNamesList") as ListOfStringsAttribute;
                            this.parametersSettingsPathsAttr = parametersSettingParam.GetAttribute("ParametersList") as ListOfStringsAttribute;
                            this.parametersSettingsValuesAttr = parametersSettingParam.GetAttribute("ParametersValues") as ListOfStringsAttribute;
                        }

                        // Get capture data values
                        IParameter captureDataParam = scopeSettingSubConfig.GetParameter("CaptureData");
                        if (captureDataParam != null)
                        {
                            this.captureDataEnabledAttr = captureDataParam.GetAttribute("CaptureDataEnable") as BooleanAttribute;
                            this.captureDataDeviceNamesAttr = captureDataParam.GetAttribute("ParameterDeviceNamesList") as ListOfStringsAttribute;
                            this.captureDataPathsAttr = captureDataParam.GetAttribute("ParametersList") as ListOfStringsAttribute;
                            this.captureDataValuesAttr = captureDataParam.GetAttribute("ParametersValues") as ListOfStringsAttribute;
                        }

                        // Checks through the properties, which return the fields just assigned; a
                        // field kept from an earlier call also counts as found.
                        if (this.SelectedDurationAttr != null &&
                            this.SelectedRateAttr != null &&
                            this.SelectedPresetRateAttr != null &&
                            this.ParametersSettingsDeviceNamesAttr != null &&
                            this.ParametersSettingsPathsAttr != null &&
                            this.ParametersSettingsValuesAttr != null &&
                            this.CaptureDataEnabledAttr != null &&
                            this.CaptureDataDeviceNamesAttr != null &&
                            this.CaptureDataPathsAttr != null &&
                            this.CaptureDataValuesAttr != null)
                        {
                            result = true;
                        }

                        // The non-short-circuit & makes both child loads run even when result is
                        // already false, so their attributes are refreshed regardless; the result
                        // stays true only if all three parts succeed.
                        result = result & this.ChannelsConfig.GetAttributes();
                        result = result & this.TriggersConfig.GetAttributes();
                    }
                }
            }

            // False when the model, ScopeConfig, the type name or the type sub-configuration is
            // missing, or when any of the three parts fails.
            return result;
        }
    }
}
