using System;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Configurations;

namespace RENLAVO.SysDev.Scope.ScopeInterface
{
    /// <summary> 
    /// Provide access to attributes of the Generic Interface
    /// </summary> 
    public class ScopeServicesAttributes : ScopeAttributes
    {
        #region Attributes

        private UInt32EnumAttribute systemStartAcquisitionAttr;
        /// <summary>
        /// Getter property on the System Start Acquisition Triggers Attribute
        /// </summary>
        public UInt32EnumAttribute SystemStartAcquisitionAttr
        {
            get
            {
                return systemStartAcquisitionAttr;
            }
        }

        private UInt32EnumAttribute systemStopAcquisitionAttr;
        /// <summary>
        /// Getter property on the System Stop Acquisition Triggers Attribute
        /// </summary>
        public UInt32EnumAttribute SystemStopAcquisitionAttr
        {
            get
            {
                return systemStopAcquisitionAttr;
            }
        }

        private UInt32EnumAttribute systemConfigureScopeAttr;
        /// <summary>
        /// Getter property on the System Configure Scope Triggers Attribute
        /// </summary>
        public UInt32EnumAttribute SystemConfigureScopeAttr
        {
            get
            {
                return systemConfigureScopeAttr;
            }
        }

        private UInt32EnumAttribute systemForceTriggerStartAttr;
        /// <summary>
        /// Getter property on the System Force Trigger Start Attribute
        /// </summary>
        public UInt32EnumAttribute SystemForceTriggerStartAttr
        {
            get
            {
                return systemForceTriggerStartAttr;
            }
        }

        private UInt32EnumAttribute systemForceTriggerStopAttr;
        /// <summary>
        /// Getter property on the System Force Trigger Stop Attribute
        /// </summary>
        public UInt32EnumAttribute SystemForceTriggerStopAttr
        {
            get
            {
                return systemForceTriggerStopAttr;
            }
        }

        private BooleanAttribute systemStartAcquisitionEnablePrt;
        /// <summary>
        /// Getter property on the System Start Acquisition Enable Attribute
        /// </summary>
        public BooleanAttribute SystemStartAcquisitionEnablePrt
        {
            get
            {
                return systemStartAcquisitionEnablePrt;
            }
        }

        private BooleanAttribute systemStopAcquisitionEnablePrt;
        /// <summary>
        /// Getter property on the System Stop Acquisition Enable Attribute
        /// </summary>
        public BooleanAttribute SystemStopAcquisitionEnablePrt
        {
            get
            {
                return systemStopAcquisitionEnablePrt;
            }
        }

        private BooleanAttribute systemConfigureScopeEnablePrt;
        /// <summary>
        /// Getter property on the System Configure Scope Enable Attribute
        /// </summary>
        public BooleanAttribute SystemConfigureScopeEnablePrt
        {
            get
            {
                return systemConfigureScopeEnablePrt;
            }
        }

        private BooleanAttribute systemForceTriggerStartEnablePrt;
        /// <summary>
        /// Getter property on the System Force Trigger Start Enable Attribute
        /// </summary>
        public BooleanAttribute SystemForceTriggerStartEnablePrt
        {
            get
            {
                return systemForceTriggerStartEnablePrt;
            }
        }

        private BooleanAttribute systemForceTriggerStopEnablePrt;
        /// <summary>
        /// Getter property on the System Force Trigger Stop Enable Attribute
        /// </summary>
        public BooleanAttribute SystemForceTriggerStopEnablePrt
        {
            get
            {
                return systemForceTriggerStopEnablePrt;
            }
        }

        private BooleanAttribute systemStartAcquisitionProcessKeepTracePrt;
        /// <summary>
        /// Getter property on the System Start Acquisition Process Keep Trace Enable Attribute
        /// </summary>
        public BooleanAttribute SystemStartAcquisitionProcessKeepTracePrt
        {
            get
            {
                return systemStartAcquisitionProcessKeepTracePrt;
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Constructor of link between Attributes' and IParametersManagerPort
        /// </summary>
        /// <param name="scopeIntPM">IParametersManagerPort to map with Generic ScopeAttributes </param>
        public ScopeServicesAttributes(IParametersManagerPort scopeIntPM)
            : base(scopeIntPM)
        {

        }

        #endregion

        #region public method

        /// <summary>
        /// Recuperation method to link Generic Attributes and IParametersManagerPort
        /// </summary>
        /// <returns> True if all is connected </returns>
        public override bool GetAttributes()
        {
            // Starts false and only becomes true when every configuration, attribute and Enable
            // property below resolves. Any missing piece makes the method return false.
            bool found = false;

            // With no model, nothing is looked up and every field keeps its previous value: null
            // on a first call, or whatever an earlier call assigned.
            if (ScopeModel != null)
            {
                IConfiguration ScopeServicesConfig =
                        ScopeModel.GetConfiguration("ScopeServices");

                if (ScopeServicesConfig != null)
                {
                    // Each lookup uses "as", so an attribute that is absent or of another type
                    // leaves its field null instead of throwing. Fields assigned here stay
                    // assigned even if a later check fails and the method returns false.
                    this.systemStartAcquisitionAttr =
                        ScopeServicesConfig.GetAttribute("SystemStartAcquisition") as
                        UInt32EnumAttribute;

                    this.systemStopAcquisitionAttr =
                        ScopeServicesConfig.GetAttribute("SystemStopAcquisition") as
                        UInt32EnumAttribute;

                    this.systemConfigureScopeAttr =
                        ScopeServicesConfig.GetAttribute("SystemConfigureScope") as
                        UInt32EnumAttribute;

                    this.systemForceTriggerStartAttr =
                        ScopeServicesConfig.GetAttribute("SystemForceTriggerStart") as
                        UInt32EnumAttribute;

                    this.systemForceTriggerStopAttr =
                        ScopeServicesConfig.GetAttribute("SystemForceTriggerStop") as
                        UInt32EnumAttribute;

                    // Properties are read only once all five trigger attributes exist, because
                    // GetProperty is called on each of them. If any is null, the Enable and
                    // ProcessKeepTrace fields are not touched in this call.
                    if ((SystemStartAcquisitionAttr != null) && (SystemStopAcquisitionAttr != null) &&
                        (SystemConfigureScopeAttr != null) && (SystemForceTriggerStartAttr != null) &&
                        (SystemForceTriggerStopAttr != null))
                        {
                            this.systemStartAcquisitionEnablePrt =
                        this.SystemStartAcquisitionAttr.GetProperty("Enable") as BooleanAttribute;

                            // ProcessKeepTrace is fetched here but is not part of the final null
                            // check. SystemStartAcquisitionProcessKeepTracePrt can therefore be
                            // null even when the method returns true.
                            this.systemStartAcquisitionProcessKeepTracePrt =
                                this.SystemStartAcquisitionAttr.GetProperty("ProcessKeepTrace") as BooleanAttribute;

                            this.systemStopAcquisitionEnablePrt =
                                this.SystemStopAcquisitionAttr.GetProperty("Enable") as BooleanAttribute;

                            this.systemConfigureScopeEnablePrt =
                                this.SystemConfigureScopeAttr.GetProperty("Enable") as BooleanAttribute;

                            this.systemForceTriggerStartEnablePrt =
                                this.SystemForceTriggerStartAttr.GetProperty("Enable") as BooleanAttribute;

                            this.systemForceTriggerStopEnablePrt =
                                this.SystemForceTriggerStopAttr.GetProperty("Enable") as BooleanAttribute;

                            // True requires all five Enable properties to be BooleanAttribute
                            // instances. ProcessKeepTrace does not affect the result.
                            if ((SystemStartAcquisitionEnablePrt != null) && (SystemStopAcquisitionEnablePrt != null) &&
                                (SystemConfigureScopeEnablePrt != null) && (SystemForceTriggerStartEnablePrt != null) &&
                                (SystemForceTriggerStopEnablePrt != null))
                            {
                                found = true;
                            }
                        }
                }
            }

            return found;
        }

        #endregion

    }
}
