/*
 * Collects the attributes of the ScopeAcquisition configuration from the model held by the base
 * class and exposes them through read-only properties. GetAttributes reads all fourteen by name in
 * one pass, each overwriting its field, and returns true only when every one was found with the
 * expected attribute type. The properties hold nothing until GetAttributes has run.
 */
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Configurations;

namespace RENLAVO.SysDev.Scope.ScopeInterface
{
    public class ScopeAcquisitionAttributes : ScopeAttributes
    {
        /// <summary>
        /// Each field is null until GetAttributes runs and is replaced on every call that finds the
        /// ScopeAcquisition configuration.
        /// </summary>
        private BooleanAttribute runAttr;
        private DoubleAttribute remainingRecordingTimeAttr;
        private DoubleAttribute startRecordingTimeAttr;
        private BooleanAttribute startEnableAttr;
        private BooleanAttribute stopEnableAttr;
        private BooleanAttribute keepTraceActivatedAttr;
        private StringAttribute statusAttr;
        private StringAttribute lastErrorServiceAttr;
        private StringAttribute lastErrorMessageAttr;
        /// <summary>
        /// Three enum-valued state attributes read separately; this class does not relate them to
        /// one another.
        /// </summary>
        private Int32EnumAttribute scopeStateNewAttr;
        private Int32EnumAttribute scopeStateCurrentAttr;
        private Int32EnumAttribute scopeStateLastAttr;
        private BooleanAttribute scopeConfigChangedAttr;
        private Int32Attribute nextActiveTraceAttr;

        /// <summary>
        /// Run attribute
        /// </summary>
        public BooleanAttribute RunAttr
        {
            get { return runAttr; }
        }

        /// <summary>
        /// RemainingRecordingTime attribute
        /// </summary>
        public DoubleAttribute RemainingRecordingTimeAttr
        {
            get { return remainingRecordingTimeAttr; }
        }

        /// <summary>
        /// StartRecordingTime attribute
        /// </summary>
        public DoubleAttribute StartRecordingTimeAttr
        {
            get { return startRecordingTimeAttr; }
        }

        /// <summary>
        /// StartEnable attribute
        /// </summary>
        public BooleanAttribute StartEnableAttr
        {
            get { return startEnableAttr; }
        }

        /// <summary>
        /// StopEnable attribute
        /// </summary>
        public BooleanAttribute StopEnableAttr
        {
            get { return stopEnableAttr; }
        }

        /// <summary>
        /// KeepTraceActivated attribute
        /// </summary>
        public BooleanAttribute KeepTraceActivatedAttr
        {
            get { return keepTraceActivatedAttr; }
        }

        /// <summary>
        /// NextActiveTrace attribute
        /// </summary>
        public Int32Attribute NextActiveTraceAttr
        {
            get { return nextActiveTraceAttr; }
        }
        /// <summary>
        /// Status attribute
        /// </summary>
        public StringAttribute StatusAttr
        {
            get { return statusAttr; }
        }

        /// <summary>
        /// LastErrorService attribute
        /// </summary>
        public StringAttribute LastErrorServiceAttr
        {
            get { return lastErrorServiceAttr; }
        }

        /// <summary>
        /// LastMessageService attribute
        /// </summary>
        public StringAttribute LastErrorMessageAttr
        {
            get { return lastErrorMessageAttr; }
        }

        /// <summary>
        /// ScopeStateNew attribute
        /// </summary>
        public Int32EnumAttribute ScopeStateNewAttr
        {
            get { return scopeStateNewAttr; }
        }

        /// <summary>
        /// ScopeStateCurrent attribute
        /// </summary>
        public Int32EnumAttribute ScopeStateCurrentAttr
        {
            get { return scopeStateCurrentAttr; }
        }

        /// <summary>
        /// ScopeStateLast attribute
        /// </summary>
        public Int32EnumAttribute ScopeStateLastAttr
        {
            get { return scopeStateLastAttr; }
        }

        /// <summary>
        /// ScopeConfigChanged attribute
        /// </summary>
        public BooleanAttribute ScopeConfigChangedAttr
        {
            get { return scopeConfigChangedAttr; }
        }

        /// <summary>
        /// ScopeModel is resolved in the base constructor; a null port leaves it null, and
        /// GetAttributes then returns false and sets nothing.
        /// </summary>
        public ScopeAcquisitionAttributes(ParametersManager.Architecture.IParametersManagerPort scopeIntPM) : base(scopeIntPM) { }

        /// <summary>
        /// Overriden from base class
        /// </summary>
        /// <returns>True if all attributes found</returns>
        public override bool GetAttributes()
        {
            // Stays false if the model or the configuration is missing; in that case no field is
            // touched, so references from an earlier call remain.
            bool result = false;
            if (base.ScopeModel != null)
            {
                // Only the model's ScopeAcquisition configuration is consulted; the RootConfig set
                // through GetAttributes(IConfiguration) is not used here.
                IConfiguration scopeAcq = base.ScopeModel.GetConfiguration("ScopeAcquisition");
                if(scopeAcq!=null)
                {
                    // The as casts turn an attribute of an unexpected type into null, so a type
                    // mismatch counts as not found.
                    this.runAttr = scopeAcq.GetAttribute("Run") as BooleanAttribute;
                    this.remainingRecordingTimeAttr = scopeAcq.GetAttribute("RemainingRecordingTime") as DoubleAttribute;
                    this.startRecordingTimeAttr = scopeAcq.GetAttribute("StartRecordingTime") as DoubleAttribute;
                    this.startEnableAttr = scopeAcq.GetAttribute("StartEnable") as BooleanAttribute;
                    this.stopEnableAttr = scopeAcq.GetAttribute("StopEnable") as BooleanAttribute;
                    this.keepTraceActivatedAttr = scopeAcq.GetAttribute("KeepTraceActivated") as BooleanAttribute;
                    this.nextActiveTraceAttr = scopeAcq.GetAttribute("NextActiveTrace") as Int32Attribute;
                    this.statusAttr = scopeAcq.GetAttribute("Status") as StringAttribute;
                    this.lastErrorServiceAttr = scopeAcq.GetAttribute("LastErrorService") as StringAttribute;
                    this.lastErrorMessageAttr = scopeAcq.GetAttribute("LastErrorMessage") as StringAttribute;
                    this.scopeStateNewAttr = scopeAcq.GetAttribute("ScopeStateNew") as Int32EnumAttribute;
                    this.scopeStateCurrentAttr = scopeAcq.GetAttribute("ScopeStateCurrent") as Int32EnumAttribute;
                    this.scopeStateLastAttr = scopeAcq.GetAttribute("ScopeStateLast") as Int32EnumAttribute;
                    this.scopeConfigChangedAttr = scopeAcq.GetAttribute("ScopeConfigChanged") as BooleanAttribute;

                    // All fourteen must be non-null; a single missing one gives false, while the
                    // other fields still keep the references just read.
                    if (this.runAttr != null && this.remainingRecordingTimeAttr != null && this.startRecordingTimeAttr != null &&
                        this.startEnableAttr != null && this.stopEnableAttr != null && this.keepTraceActivatedAttr != null && this.nextActiveTraceAttr != null &&
                        this.statusAttr != null && this.lastErrorServiceAttr != null && this.lastErrorMessageAttr != null &&
                        this.scopeStateNewAttr != null && this.scopeStateCurrentAttr != null && this.scopeStateLastAttr != null &&
                        this.scopeConfigChangedAttr != null)
                    {
                        result = true;
                    }
                }
            }
            return result;
        }
    }
}
