/*
 * Binds one scope trace, named by the identifier given to the constructor, to its attributes in
 * the parameters manager's ScopeTraces configuration. GetAttributes looks the trace up and stores
 * references to eleven attributes. They are the source parameter's device name and path, the trace
 * data as a circular queue of double pairs, its type, comment and configuration description, three
 * string lists of parameter settings, and the two axis unit labels. The read-only properties
 * expose these references only after GetAttributes has run. It returns true when the trace exists
 * and all eleven attributes are present with the expected types.
 */
namespace RENLAVO.SysDev.Scope.ScopeInterface
{
    using ParametersManager.Architecture;

    using ParametersManager.Valorizations.Attributes;
    using ParametersManager.Valorizations.Attributes.Enum;



    public class ScopeTraceAttributes : ScopeAttributes
    {
        /// <summary>
        /// Name of the parameter looked up in ScopeTraces; only the constructor sets it.
        /// </summary>
        private string scopeTraceIdentifier;

        private StringAttribute parameterDeviceNameAttr;
        public StringAttribute ParameterDeviceNameAttr { get { return parameterDeviceNameAttr; } }

        private StringAttribute parameterPathAttr;
        public StringAttribute ParameterPathAttr { get { return parameterPathAttr; } }

        private CircularQueueOfPairDoubleAttribute traceAttr;
        public CircularQueueOfPairDoubleAttribute TraceAttr { get { return traceAttr; } }

        private UInt32EnumAttribute traceTypeAttr;
        public UInt32EnumAttribute TraceTypeAttr { get { return traceTypeAttr; } }

        private StringAttribute commentAttr;
        public StringAttribute CommentAttr { get { return commentAttr; } }

        private StringAttribute configDescriptionAttr;
        public StringAttribute ConfigDescriptionAttr { get { return configDescriptionAttr; } }

        /// <summary>
        /// The device names, values and paths of the trace's parameter settings each come from
        /// their own list attribute.
        /// </summary>
        private ListOfStringsAttribute parametersSettingsDeviceNamesAttr;
        public ListOfStringsAttribute ParametersSettingsDeviceNamesAttr { get { return parametersSettingsDeviceNamesAttr; } }

        private ListOfStringsAttribute parametersSettingsValuesAttr;
        public ListOfStringsAttribute ParametersSettingsValuesAttr { get { return parametersSettingsValuesAttr; } }

        private ListOfStringsAttribute parametersSettingsPathsAttr;
        public ListOfStringsAttribute ParametersSettingsPathsAttr { get { return parametersSettingsPathsAttr; } }

        private StringAttribute unitXLabelAttr;
        public StringAttribute UnitXLabelAttr { get { return unitXLabelAttr; } }

        private StringAttribute unitYLabelAttr;
        public StringAttribute UnitYLabelAttr { get { return unitYLabelAttr; } }

        public ScopeTraceAttributes(IParametersManagerPort scopeIntPM, string scpTraceIdentifier)
            : base(scopeIntPM)
        {
            scopeTraceIdentifier = scpTraceIdentifier;
        }

        public override bool GetAttributes()
        {
            // Fields are assigned only when the trace parameter exists. When a lookup fails
            // earlier, they keep whatever a previous call stored, which is null on the first call.
            bool success = false;

            if (ScopeModel != null)
            {
                var config = ScopeModel.GetConfiguration("ScopeTraces");
                if (config != null)
                {
                    var trace = config.GetParameter(scopeTraceIdentifier);
                    if (trace != null)
                    {
                        // Each lookup uses an as cast, so an attribute that is absent and one of a
                        // different type both leave its field null.
                        parameterDeviceNameAttr = trace.GetAttribute("ParameterDeviceName") as StringAttribute;
                        parameterPathAttr = trace.GetAttribute("ParameterPath") as StringAttribute;
                        traceAttr = trace.GetAttribute("Trace") as CircularQueueOfPairDoubleAttribute;
                        traceTypeAttr = trace.GetAttribute("TraceType") as UInt32EnumAttribute;
                        commentAttr = trace.GetAttribute("Comment") as StringAttribute;
                        configDescriptionAttr = trace.GetAttribute("ConfigDescription") as StringAttribute;
                        parametersSettingsDeviceNamesAttr = trace.GetAttribute("ParametersSettingsDeviceNames") as ListOfStringsAttribute;
                        parametersSettingsValuesAttr = trace.GetAttribute("ParametersSettingsValues") as ListOfStringsAttribute;
                        // The paths list is read from the attribute named ParametersSettingsPath,
                        // without a trailing s.
                        parametersSettingsPathsAttr = trace.GetAttribute("ParametersSettingsPath") as ListOfStringsAttribute;
                        unitXLabelAttr = trace.GetAttribute("UnitXLabel") as StringAttribute;
                        unitYLabelAttr = trace.GetAttribute("UnitYLabel") as StringAttribute;

                        // Success requires all eleven references. A single null makes the method
                        // return false, although the fields that were found stay assigned.
                        if (parameterDeviceNameAttr != null &&
                            parameterPathAttr != null &&
                            traceAttr != null &&
                            traceTypeAttr != null &&
                            commentAttr != null &&
                            configDescriptionAttr != null &&
                            parametersSettingsDeviceNamesAttr != null &&
                            parametersSettingsValuesAttr != null &&
                            parametersSettingsPathsAttr != null &&
                            unitXLabelAttr != null &&
                            unitYLabelAttr != null)
                        {
                            success = true;
                        }
                    }
                }
            }
            return success;
        }
    }
}
