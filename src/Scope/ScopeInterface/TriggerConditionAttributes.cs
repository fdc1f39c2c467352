using ParametersManager.Valorizations.Attributes;
using System;

namespace RENLAVO.SysDev.Scope.ScopeInterface
{
    /// <summary>
    /// Class containing the attributes of one TriggerCondition
    /// </summary>
    public class TriggerConditionAttributes
    {
        /// <summary>
        /// ParameterDeviceName attribute
        /// </summary>
        public StringAttribute ParameterDeviceName
        { get; set; }

        /// <summary>
        /// ParameterPath attribute
        /// </summary>
        public StringAttribute ParameterPath
        { get; set; }

        /// <summary>
        /// SelectedFilter attribute
        /// </summary>
        [Obsolete("Filter is now global, please use ScopeTriggerAttributes.SelectedFilterAttr", true)]
        public DoubleAttribute SelectedFilterAttr
        { get; set; }

        /// <summary>
        /// Selected attribute
        /// </summary>
        public BooleanAttribute SelectedAttr
        { get; set; }

        /// <summary>
        /// Type attribute
        /// </summary>
        public StringAttribute TypeAttr
        { get; set; }

        /// <summary>
        /// LinkWithNextCondition attribute
        /// </summary>
        public StringAttribute LinkWithNextConditionAttr
        { get; set; }
        
        /// <summary>
        /// Value1 attribute
        /// </summary>
        public StringAttribute Value1Attr
        { get; set; }

        /// <summary>
        /// Value2 attribute
        /// </summary>
        public StringAttribute Value2Attr
        { get; set; }

        /// <summary>
        /// Value3 attribute
        /// </summary>
        public StringAttribute Value3Attr
        { get; set; }

        /// <summary>
        /// Value4 attribute
        /// </summary>
        public StringAttribute Value4Attr
        { get; set; }

        /// <summary>
        /// Value5 attribute
        /// </summary>
        public StringAttribute Value5Attr
        { get; set; }

        /// <summary>
        /// Trigged attribute
        /// </summary>
        public BooleanAttribute TriggeredAttr
        { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public TriggerConditionAttributes()
        {

        }
    }
}
