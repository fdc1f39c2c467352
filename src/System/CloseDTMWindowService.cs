/*
 * Holds two services. CloseDTMWindowService answers whether the window may close. It resolves the
 * Environment and ExtraDataPM models and the ApplicativeStates configuration, and only when these
 * and an IsEditing attribute exist does it check the drive's control state, refusing with a
 * warning dialog while that state is active. CommandPanelDisplayService, each time it runs, flips
 * the checked state of the command panel function in the functions manager, but only while that
 * function is not hidden. Initialize must supply that functions manager first.
 */
using System;
using System.Collections.Generic;

using RENLAVO.SysDev.Architecture;

using ArchitectureLayer.Services;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Architecture;

using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Configurations;

namespace RENLAVO.SysDev.System
{
    [DefaultService(true)]
    public class CloseDTMWindowService : SynchronousService
    {
        protected const string CONTROL_ACTIVE_STATE = "MDL#Environment|CFG#ATVCommandState|PRM#State_IsConnected|ATB#command.state";
        protected const string motorRunningAttPath = "MDL#Environment|CFG#States|CFG#DeviceStates|PRM#MotorRunning|ATB#value";
        private const string STATE_RUNNING = "MDL#Environment|CFG#ATVCommandState|PRM#State_Running|ATB#command.state";
        /// <summary>
        /// Null when the owner is not a SystemDeviceBrick; DoExecute then skips all checks and
        /// answers "False".
        /// </summary>
        private SystemDeviceBrick systemDevice;
        private const string DIRECT_MODE = "DIRECT_MODE";
        private IAttribute dtmMode = null;

        private const string SERVICE_ID = "CloseDTMWindowService";

        public CloseDTMWindowService(IServiceOwner serviceOwner) : base(SERVICE_ID, serviceOwner)
        {
            this.systemDevice = serviceOwner as SystemDeviceBrick;
        }

        #region Override method

        /// <summary>
        /// Returns { answer as "True"/"False", message }. Any missing piece (device, managers,
        /// either model, the configuration or the IsEditing attribute) leaves the answer "False",
        /// so closing is refused by default. The message is never assigned in either method, so it
        /// is returned empty.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            bool answerValid = false;
            string message = string.Empty;
            if (systemDevice != null && systemDevice.extraDataParametersManager != null && systemDevice.functionManager != null)
            {
                IModel extraDataPM = systemDevice.extraDataParametersManager.GetModel("ExtraDataPM");
                IModel environment = systemDevice.extraDataParametersManager.GetModel("Environment");
                if (extraDataPM != null && environment != null)
                {
                    IConfiguration cfgApplication = environment.GetConfiguration("ApplicativeStates");
                    if (cfgApplication != null)
                    {
                        IExtendedAttribute isEditingStatusAttribute = cfgApplication.GetAttribute("IsEditing");
                        dtmMode = cfgApplication.GetAttribute("DtmMode");
                        if (isEditingStatusAttribute != null)
                        {
                            // closeUI defaults to true and becomes false only when the IsPS3Fdt
                            // attribute exists and reads true.
                            IAttribute closeUIAttribute = systemDevice.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#IsPS3Fdt");
                            //By default we displayed the UI
                            bool closeUI = true;
                            if (closeUIAttribute != null)
                            {
                                closeUI = !closeUIAttribute.AsBoolean();
                            }
                            answerValid = ManageCloseAction(arguments, isEditingStatusAttribute, ref message, closeUI);
                        }
                    }
                }
            }

            return new object[] { answerValid.ToString(), message };
        }

        #endregion

        #region Private method

        /// <summary>
        /// Refuses only when the control state attribute exists and reads true, and the
        /// motor-running flag then selects the warning text. A missing attribute counts as false,
        /// so with no control state attribute the close is allowed.
        /// </summary>
        private bool ManageCloseAction(object[] arguments, IAttribute isEditingStatus, ref string message, bool closeUI)
        {
            IAttribute controlActiveState = systemDevice.extraDataParametersManager.GetAttribute(CONTROL_ACTIVE_STATE);
            IAttribute motorRunningAtt = systemDevice.extraDataParametersManager.GetAttribute(motorRunningAttPath);
            bool ismotorRunning = motorRunningAtt != null && motorRunningAtt.AsBoolean();
            bool isActiveState = controlActiveState != null && controlActiveState.AsBoolean();

            if (isActiveState)
            {
                // One OkOnly warning configuration with the close-window title serves both
                // messages; only the body text differs between motor running and command active.
                DD.FM.MsgConf mConf = new DD.FM.MsgConf();
                mConf.buttonsList = DD.FM.MsgStyle.OkOnly;
                mConf.iconType = DD.FM.MsgIco.Warning;
                mConf.title = Properties.Resources.Close_Window_Title;


                if (ismotorRunning)
                {
                    systemDevice.functionManager.DisplayMessageDialogBox(mConf, new List<string>() { Properties.Resources.Message_MotorRunning });
                }
                else
                {
                    systemDevice.functionManager.DisplayMessageDialogBox(mConf, new List<string>() { Properties.Resources.Message_CommandActive });
                }
                return false;
            }

            return true;
        }
        #endregion

    }

    [DefaultService(true)]
    /// <summary>
    /// CommandPanelService
    /// </summary>
    class CommandPanelDisplayService : AsynchronousService
    {
        #region constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="myServiceOwner">IServiceOwner</param>
        public CommandPanelDisplayService(IServiceOwner myServiceOwner)
            : base(_ServiceId, myServiceOwner)
        {
        }

        public const string _ServiceId = "CommandPanelDisplay";
        #endregion

        #region BeforeRun - AfterRun

        /// <summary>
        /// This method is called by the Service Library just before an asynchronous service execution.
        /// </summary>
        /// <param name="arguments">An object list.</param>
        public override bool BeforeRun(params object[] arguments)
        {
            // Nothing is checked before running. Initialize must already have set functionManager,
            // because OnRun goes straight to UpdateCommandPanelState, which dereferences it.
            return true;
        }

        /// <summary>
        /// This method is called by the Service Library just after an asynchronous service execution.
        /// </summary>
        /// <param name="arguments">An object list.</param>
        /// <param name="interupted">Indicate if the thread was interupted</param>
        public override object[] AfterRun(bool interupted, params object[] arguments)
        {
            return new object[] { };
        }

        #endregion

        #region DoRun

        /// <summary>
        /// Run service.
        /// </summary>
        protected override void OnRun(params object[] arguments)
        {
            UpdateCommandPanelState();
        }

        #endregion

        #region Service

        /// <summary>
        /// Initialize works of this service
        /// </summary>
        /// <param name="theCommandPanel">Command panel</param>
        /// <param name="theFunctionsManager">Functions manager</param>
        public void Initialize(GUILibraryInterfaces.BaseClassContainer.IPanelContainer theCommandPanel, DD.FM.Architecture.IFunctionsProvider theFunctionsManager)
        {
            // Stores the panel and functions manager for later runs. Call this before the service
            // is started.
            commandPanel = theCommandPanel;
            functionManager = theFunctionsManager;

            //Show or Hide the Function commandPanel depends on device status
            var model = kernel.ElementsProvider.GetElement<ParametersManager.Architecture.ParametersManagerBrick>(kernel.DomainId + functionsDataProvider);
            // The parameter model is found under the kernel domain id followed by
            // functionsDataProvider, and a change handler is attached to the function's hidden
            // flag.
            IAttribute hidden = model.parameterManagerPort.GetAttribute("MDL#SystemFunctions|CFG#CommandPanelDisplay|PRM#Status|ATB#hidden");
            hidden.ValueChanged += new ParametersManager.Valorizations.Attributes.IAttributeValueChangedHandler(functionHiddenAttribute_ValueChanged);
        }
        private void functionHiddenAttribute_ValueChanged(object sender, ParametersManager.Valorizations.Attributes.IAttribute attribute)
        {
        }

        /// <summary>
        /// Reads Status.hidden and Status.checked as boxed bools (the casts throw if either state
        /// is another type) and writes back the negated checked value as a string. For example,
        /// checked True is written as "False". When hidden is true, nothing changes.
        /// </summary>
        public void UpdateCommandPanelState()
        {
            //Toggle the Function commandPanel only when it is not hidden
            object hiddenState = functionManager.GetFunctionState(_ProviderId, _ServiceId, "Status.hidden");
            if (!((bool)hiddenState))
            {
                object state = functionManager.GetFunctionState(_ProviderId, _ServiceId, _ID);
                functionManager.ChangeFunctionState(_ProviderId, _ServiceId, _ID, (!((bool)state)).ToString());
            }

        }

        #endregion

        #region Members

        //the view of the commandPanel to display
        GUILibraryInterfaces.BaseClassContainer.IPanelContainer commandPanel;

        //the functions manager
        DD.FM.Architecture.IFunctionsProvider functionManager;

        #region fonction id

        const string _ID = "Status.checked";
        const string _ProviderId = "SystemFunctions";

        /// <summary>
        /// Suffix appended to kernel.DomainId to form the element id of the functions parameter
        /// model looked up in Initialize.
        /// </summary>
        const string functionsDataProvider = "#FunctionModule#FunctionModule.CD.ParameterModel";
        #endregion

        #endregion
    }
}
