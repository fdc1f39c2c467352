/*
 * Decides whether a kernel service may run in the current device situation and answers the kernel
 * with a pair of true and a ServiceResult. DoExecute loads and caches the environment and
 * device-state attributes through BeforeExecute, then reads the service id from the first
 * argument. Only for ids registered with the kernel does it use a per-id delegate added through
 * AddCustomizedServiceAutorization, or else the virtual IsAuthorizedService. The default check
 * blocks Disconnect while a command or control panel is active or a scope acquisition is pending,
 * and gates Connect, Upload and Download behind a danger dialog whose acceptance is remembered in
 * isFirstWarning. A refused Upload or Download also raises a finished event with an XML payload
 * through NotifyUploadOrDownloadCancelled.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Properties;
using Tools.Xml;

using DD.FM;

using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Attributes.Staging;

namespace RENLAVO.SysDev.System
{
    [DefaultService(true)]
    /// <summary>
    /// Indicates if the executed service is authorized regarding the current device situation
    /// </summary>
    public class CheckIsServiceAuthorized : SynchronousService
    {
        private const string _ServiceID = "CheckIsServiceAuthorized";

        /// <summary>
        /// Full parameter-manager paths to the applicative and panel state attributes, resolved
        /// once in BeforeExecute through the device's extraDataParametersManager.
        /// </summary>
        protected const string CURRENT_UC = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CurrentUC";
        protected const string COMPARE_MODE = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CompareMode";
        protected const string COMMAN_ACTIVE_STATE = "MDL#Environment|CFG#CommandStates|PRM#Command.Connect|ATB#command.state";
        protected const string CONTROL_ACTIVE_STATE = "MDL#Environment|CFG#ATVCommandState|PRM#State_IsConnected|ATB#command.state";
        protected const string SCOPE_STATE = "MDL#ExtraDataPM|CFG#ScopeAcquisition|ATB#ScopeStateCurrent";

        protected const string CONNEXION_STATUS_PATH = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#ConnexionStatus|ATB#value";

        /// <summary>
        /// Device-state paths are built at compile time as DRIVE_STATES_PATH + parameter name +
        /// ATB_VALUE, so MOTOR_RUNNING becomes
        /// "MDL#Environment|CFG#States|CFG#DeviceStates|PRM#MotorRunning|ATB#value"; a new state
        /// only needs its parameter name between the two parts.
        /// </summary>
        protected const string DRIVE_STATES_PATH = "MDL#Environment|CFG#States|CFG#DeviceStates|PRM#";
        protected const string ATB_VALUE = "|ATB#value";
        protected const string MEMO_IN_PROGRESS = DRIVE_STATES_PATH + "MemoInProgress" + ATB_VALUE;
        protected const string HIGH_POWER_SUPPLY = DRIVE_STATES_PATH + "HighPowerSupply" + ATB_VALUE;
        protected const string MOTOR_RUNNING = DRIVE_STATES_PATH + "MotorRunning" + ATB_VALUE;
        protected const string CURRENT_INJECTION = DRIVE_STATES_PATH + "CurrentInjection" + ATB_VALUE;
        protected const string RUNNING_FORWARD = DRIVE_STATES_PATH + "RunningForward" + ATB_VALUE;
        protected const string IN_FAULT = DRIVE_STATES_PATH + "InFault" + ATB_VALUE;
        protected const string FAULT_DETAILS = DRIVE_STATES_PATH + "FaultDetails" + ATB_VALUE;
        protected const string FAULT_RESET_ALLOWED = DRIVE_STATES_PATH + "FaultResetAllowed" + ATB_VALUE;
        protected const string DEVICE_CONTROLED_BY_ANOTHER_PS3 = DRIVE_STATES_PATH + "DeviceControledByAnotherPS3" + ATB_VALUE;
        protected const string DEVICE_CONTROLED_BY_PS3 = DRIVE_STATES_PATH + "DeviceControledByPS3" + ATB_VALUE;
        protected const string LOCAL_MODE_FORCED = DRIVE_STATES_PATH + "LocalModeForced" + ATB_VALUE;
        protected const string READY_FOR_GATING_REQUEST = DRIVE_STATES_PATH + "ReadyForGatingRequest" + ATB_VALUE;
        protected const string DISABLE_VOLTA = DRIVE_STATES_PATH + "NotReadyForGatingRequest_DisableVolta" + ATB_VALUE;
        protected const string DC_STOP = DRIVE_STATES_PATH + "NotReadyForGatingRequest_DCStop" + ATB_VALUE;
        protected const string FAST_STOP = DRIVE_STATES_PATH + "NotReadyForGatingRequest_FastStop" + ATB_VALUE;
        protected const string POWER_REMOVAL = DRIVE_STATES_PATH + "NotReadyForGatingRequest_PowerRemoval" + ATB_VALUE;
        protected const string VELOCITY = DRIVE_STATES_PATH + "Velocity" + ATB_VALUE;
        protected const string LOCAL_STOP = DRIVE_STATES_PATH + "LocalStop" + ATB_VALUE;
        protected const string FORCED_LOCAL = DRIVE_STATES_PATH + "ForcedLocal" + ATB_VALUE;
        protected const string FORCE_RUN = DRIVE_STATES_PATH + "ForceRun" + ATB_VALUE;
        protected const string NO_POWER = DRIVE_STATES_PATH + "NoPower" + ATB_VALUE;

        protected const string AUTOTUNE_RUNNING = "MDL#Environment|CFG#States|CFG#ApplicativeStates|CFG#AdditionnalStates|CFG#AutotuneStates|PRM#Running|ATB#value";

        /// <summary>
        /// Starts true and is cleared only when the user accepts the danger dialog in
        /// DisplayFirstActivationDangerScreen. After that, Connect, Upload and Download pass
        /// without a dialog for the lifetime of this service instance.
        /// </summary>
        protected bool isFirstWarning = true;
        private IAttribute connectedAtt;
        protected IAttribute isCommandPanelActive;
        /// <summary>
        /// Typed as Int32EnumAttribute because BeforeExecute casts the looked-up attribute
        /// directly: a null lookup stays null, but an attribute of another type throws
        /// InvalidCastException. The same holds for faultDetails and velocity.
        /// </summary>
        protected Int32EnumAttribute scopeState;
        protected IAttribute isControlPanelActive;
        private IAttribute compareModeAtt;

        //Parameters
        protected IAttribute memoInProgress;
        protected IAttribute highPowerSupply;
        protected IAttribute motorRunning;
        protected IAttribute currentInjection;
        protected IAttribute runningForward;
        protected IAttribute inFault;
        protected UInt16Attribute faultDetails;
        protected IAttribute faultResetAllowed;
        protected IAttribute deviceControledByAnotherPS3;
        protected IAttribute deviceControledByPS3;
        protected IAttribute localModeForced;
        protected IAttribute readyForGatingRequest;
        protected IAttribute notReadyForGatingRequest_DisableVolta;
        protected IAttribute notReadyForGatingRequest_DCStop;
        protected IAttribute notReadyForGatingRequest_FastStop;
        protected IAttribute notReadyForGatingRequest_PowerRemoval;
        protected Int16Attribute velocity;
        protected IAttribute localStop;
        protected IAttribute forcedLocal;
        protected IAttribute forceRun;
        protected IAttribute autotuneRunning;

        protected IAttribute currentUC;

        protected readonly SystemDeviceBrick systemDevice;

        /// <summary>
        /// Per-service-id overrides of the default rules. When an id is present here, DoExecute
        /// calls the stored delegate instead of IsAuthorizedService, passing the same id and
        /// service arguments.
        /// </summary>
        private Dictionary<string, AddCustomizedServiceAutorization> authorizationsServicesTable = new Dictionary<string, AddCustomizedServiceAutorization>();

        public CheckIsServiceAuthorized(IArchitectureElement serviceOwner)
            : base(_ServiceID, serviceOwner as IServiceOwner)
        {
            // The as-cast leaves systemDevice null when the owner is not a SystemDeviceBrick, and
            // BeforeExecute reads every attribute through it, so the owner must be of that type.
            systemDevice = serviceOwner as SystemDeviceBrick;
        }

        public override bool BeforeExecute()
        {
            // currentUC serves as the marker for the whole cache: once its lookup succeeds, later
            // calls skip every lookup. If it comes back null, all attributes are looked up again
            // on the next call.
            if (currentUC == null)
            {
                currentUC = systemDevice.extraDataParametersManager.GetAttribute(CURRENT_UC);
                connectedAtt = systemDevice.extraDataParametersManager.GetAttribute(CONNEXION_STATUS_PATH);
                compareModeAtt = systemDevice.extraDataParametersManager.GetAttribute(COMPARE_MODE);
                isCommandPanelActive = systemDevice.extraDataParametersManager.GetAttribute(COMMAN_ACTIVE_STATE);
                isControlPanelActive = systemDevice.extraDataParametersManager.GetAttribute(CONTROL_ACTIVE_STATE);
                scopeState = (Int32EnumAttribute)systemDevice.extraDataParametersManager.GetAttribute(SCOPE_STATE);

                memoInProgress = systemDevice.extraDataParametersManager.GetAttribute(MEMO_IN_PROGRESS);
                highPowerSupply = systemDevice.extraDataParametersManager.GetAttribute(HIGH_POWER_SUPPLY);
                motorRunning = systemDevice.extraDataParametersManager.GetAttribute(MOTOR_RUNNING);
                currentInjection = systemDevice.extraDataParametersManager.GetAttribute(CURRENT_INJECTION);
                runningForward = systemDevice.extraDataParametersManager.GetAttribute(RUNNING_FORWARD);
                inFault = systemDevice.extraDataParametersManager.GetAttribute(IN_FAULT);
                faultDetails = (UInt16Attribute)systemDevice.extraDataParametersManager.GetAttribute(FAULT_DETAILS);
                faultResetAllowed = systemDevice.extraDataParametersManager.GetAttribute(FAULT_RESET_ALLOWED);
                deviceControledByAnotherPS3 = systemDevice.extraDataParametersManager.GetAttribute(DEVICE_CONTROLED_BY_ANOTHER_PS3);
                deviceControledByPS3 = systemDevice.extraDataParametersManager.GetAttribute(DEVICE_CONTROLED_BY_PS3);
                localModeForced = systemDevice.extraDataParametersManager.GetAttribute(LOCAL_MODE_FORCED);
                readyForGatingRequest = systemDevice.extraDataParametersManager.GetAttribute(READY_FOR_GATING_REQUEST);
                notReadyForGatingRequest_DisableVolta = systemDevice.extraDataParametersManager.GetAttribute(DISABLE_VOLTA);
                notReadyForGatingRequest_DCStop = systemDevice.extraDataParametersManager.GetAttribute(DC_STOP);
                notReadyForGatingRequest_FastStop = systemDevice.extraDataParametersManager.GetAttribute(FAST_STOP);
                notReadyForGatingRequest_PowerRemoval = systemDevice.extraDataParametersManager.GetAttribute(POWER_REMOVAL);
                velocity = (Int16Attribute)systemDevice.extraDataParametersManager.GetAttribute(VELOCITY);
                localStop = systemDevice.extraDataParametersManager.GetAttribute(LOCAL_STOP);
                forcedLocal = systemDevice.extraDataParametersManager.GetAttribute(FORCED_LOCAL);
                forceRun = systemDevice.extraDataParametersManager.GetAttribute(FORCE_RUN);
                autotuneRunning = systemDevice.extraDataParametersManager.GetAttribute(AUTOTUNE_RUNNING);
            }

            return base.BeforeExecute();
        }

        /// <summary>
        /// Expected arguments: [0] is the id of the service asking to run, and [1] is an optional
        /// object[] of that service's own arguments, handed on to the check. The answer starts as
        /// ServiceAccepted, so a missing, non-string or empty id, or an unregistered id, is
        /// accepted without any check.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            ServiceResult answerServiceResult = ServiceResult.ServiceAccepted;
            // Runs the lazy attribute loading so the fields read by IsAuthorizedService and the
            // custom delegates are set. Because of the currentUC marker, only the first successful
            // call pays for the lookups.
            BeforeExecute();

            // First parameter
            if (arguments != null && arguments.Length >= 1 && arguments[0] is string)
            {
                // Get the service id for pass the authorization test
                string serviceId = (string)arguments[0];

                object[] serviceArgs = null;
                if (arguments.Length >= 2)
                {
                    // Direct cast: the second argument must be an object[] or null, or
                    // InvalidCastException is thrown before any check runs.
                    serviceArgs = (object[])arguments[1];
                }

                // Treatment authorization
                if (!string.IsNullOrEmpty(serviceId))
                {
                    // The id is looked up in three places: synchronous services in general,
                    // synchronous services scoped to this device, and asynchronous services. An id
                    // found in none of them keeps ServiceAccepted.
                    if (kernel.ServicesManager.SynchronousServiceRegistered(serviceId) ||
                        kernel.ServicesManager.SynchronousServiceRegistered(serviceId, systemDevice) ||
                        kernel.ServicesManager.AsynchronousServiceRegistered(serviceId))
                    {
                        if (authorizationsServicesTable.ContainsKey(serviceId))
                            answerServiceResult = authorizationsServicesTable[serviceId](serviceId, serviceArgs);
                        else
                            answerServiceResult = IsAuthorizedService(serviceId, serviceArgs);
                    }
                }
            }

            // Returns results to kernel
            return new object[] { true, answerServiceResult };
        }
        /// <summary>
        /// Add in the dictionary the specific authorization methode to treat one service
        /// </summary>
        /// <param name="serviceId">Id of the kernel service to treat</param>
        /// <param name="addCustomizedServiceAuthorization">Methode to treat the authorization</param>
        protected void AddCustomizedServiceAutorization(string serviceId, AddCustomizedServiceAutorization addCustomizedServiceAuthorization)
        {
            // Only the first delegate registered for an id is kept. Later calls with the same id
            // are ignored, not replaced, and no exception is raised as Dictionary.Add would raise
            // for a duplicate.
            if (!authorizationsServicesTable.ContainsKey(serviceId))
            {
                authorizationsServicesTable.Add(serviceId, addCustomizedServiceAuthorization);
            }
        }
        /// <summary>
        /// Indicates if the given service is authorized regarding the current device situation
        /// </summary>
        /// <returns></returns>
        protected virtual ServiceResult IsAuthorizedService(string serviceId, object[] serviceArgs)
        {
            // Ids other than Disconnect, Connect, Upload and Download are accepted with no dialog.
            // Derived classes can override this to add cases.
            ServiceResult answerServiceResult = ServiceResult.ServiceAccepted;

            switch (serviceId)
            {
                // Disconnect is checked in two stages: the panel check when ONLINE, then the scope
                // check only if the first stage accepted. For example, ONLINE with both panels
                // inactive and the scope READY passes the first stage, then shows the scope
                // warning and is rejected.
                case "Disconnect":
                    //If Deconnexion, check if the command is active
                    if (connectedAtt != null && connectedAtt.AsString() == "ONLINE")
                    {
                        // Either active panel rejects the disconnect after the safety dialog is
                        // shown. The dialog's result is not read, so it only informs the user.
                        if (isCommandPanelActive.AsBoolean() || isControlPanelActive.AsBoolean())
                        {
                            systemDevice.functionManager.DisplayComplexDialogBoxNoBorder("SafetyPopup.SafetyCommandActiveDanger");
                            answerServiceResult = ServiceResult.ServiceRejected;
                        }
                        else
                        {
                            answerServiceResult = ServiceResult.ServiceAccepted;
                        }
                    }
                    else
                    {
                        answerServiceResult = ServiceResult.ServiceAccepted;
                    }

                    //If the scope state is  waiting for a triggering or acquisition, we can't disconnect
                    //If status is null, the disconnection is automatic => don't block it
                    if (answerServiceResult == ServiceResult.ServiceAccepted && connectedAtt != null && connectedAtt.AsString() == "ONLINE" && scopeState != null && (scopeState.AsString() == "TRIGGERING" || scopeState.AsString() == "READY"))
                    {
                        // Only the TRIGGERING and READY scope states block the disconnect. Any
                        // other state, a missing scope attribute, or a status other than ONLINE
                        // lets it proceed.
                        systemDevice.functionManager.DisplayMessageDialogBox(new MsgConf(MsgIco.Warning, MsgStyle.OkOnly, MsgBt.Ok, Resources.DISCONNECT_REFUSED_DURING_SCOPE_ACQUISITION_TITLE),
                            new List<string>() { Resources.DISCONNECT_REFUSED_DURING_SCOPE_ACQUISITION_MESSAGE });
                        answerServiceResult = ServiceResult.ServiceRejected;
                    }

                    break;

                // Connect is accepted when the danger screen has already been acknowledged, when
                // compare mode is DOWNLOAD_COMPARE, or when the user presses Ok on the dialog.
                // Otherwise it is rejected.
                case "Connect":
                    //If Connexion, display the first activation danger screen
                    answerServiceResult = DisplayFirstActivationDangerScreen(serviceId) ? ServiceResult.ServiceAccepted : ServiceResult.ServiceRejected;
                    break;

                case "Upload":
                case "Download":
                    //If Upload or Download, display the first activation danger screen (3.9.3.3- 3.9.3.7)
                    if (DisplayFirstActivationDangerScreen(serviceId))
                    {
                        answerServiceResult = ServiceResult.ServiceAccepted;
                    }
                    else
                    {
                        // On refusal, listeners receive the finished event before the answer goes
                        // back. In FDT mode the answer is ServiceCancelled instead of
                        // ServiceRejected, matching the success=False written into that event.
                        NotifyUploadOrDownloadCancelled(serviceId, serviceArgs);
                        answerServiceResult = systemDevice.IsPS3FDT() ? ServiceResult.ServiceCancelled : ServiceResult.ServiceRejected;
                    }
                    break;

                default:
                    answerServiceResult = ServiceResult.ServiceAccepted;
                    break;
            }

            return answerServiceResult;
        }

        /// <summary>
        /// Returns true at once when isFirstWarning is cleared. While it is set, only Upload,
        /// Download and Connect can pass: silently in DOWNLOAD_COMPARE mode, which keeps the flag
        /// set so a later non-compare call still shows the dialog, or through the dialog otherwise.
        /// Any other id returns false.
        /// </summary>
        protected bool DisplayFirstActivationDangerScreen(string serviceId)
        {
            bool answerDisplayFirst = false;
            if (isFirstWarning)
            {
                if (serviceId == "Upload" || serviceId == "Download" || serviceId == "Connect")
                {
                    if ((compareModeAtt != null && "DOWNLOAD_COMPARE".Equals(compareModeAtt.AsString())))
                    {
                        answerDisplayFirst = true;
                    }
                    else
                    {
                        object[] result = systemDevice.functionManager.DisplayComplexDialogBoxNoBorder("SafetyPopup.FirstActivationDangerScreen");

                        // The first element of the dialog result is compared as an int with
                        // DialogResult.Ok. A null result or any other button leaves the answer
                        // false and the flag set, so the dialog shows again on the next call.
                        if (result != null && (int)result[0] == (int)DD.FM.DialogResult.Ok)
                        {
                            answerDisplayFirst = true;
                            this.isFirstWarning = false;
                        }
                    }
                }
            }
            else
            {
                answerDisplayFirst = true;

            }
            return answerDisplayFirst;
        }
        /// <summary>
        /// Notification TCD for inform synoptique that the device connection is cancelled or closed
        /// </summary>
        /// <param name="serviced">upload or download connection</param>
        /// <param name="serviceArgs">the serviceArg to inform the transaction Status</param>
        protected void NotifyUploadOrDownloadCancelled(string serviced, object[] serviceArgs)
        {
            // The first service argument must be the invoke id string of the pending transaction.
            // It is echoed as invokeId so listeners can match the event to their request.
            string taskId = (string)serviceArgs[0];

            string mainNode;
            string eventContext;
            // Only Upload and Download map to an event name. Any other id throws, and
            // IsAuthorizedService calls this only from the Upload/Download case.
            if (serviced == "Upload")
            {
                mainNode = "UploadFinished";
                eventContext = "OnUploadFinished";
            }
            else if (serviced == "Download")
            {
                mainNode = "DownloadFinished";
                eventContext = "OnDownloadFinished";
            }
            else
                throw new Exception("CheckIsServiceAuthorized notification unknown");

            // Writes a single element into strBuilder. For an Upload refused in FDT mode with
            // invoke id T1, that is UploadFinished with invokeId="T1" and success="False", since
            // bool.ToString yields "True"/"False".
            StringBuilder strBuilder = new StringBuilder();
            XmlWriter xmlW = Tools.Xml.Writing.CreateXmlWriter(true, true, strBuilder);
            Tools.Xml.Writing.StartBuffer(xmlW, mainNode);
            xmlW.WriteAttributeString("invokeId", taskId);
            // When connection cancelled by SR, connection is successful, but authorisation and
            //communication must be prevented
            if (systemDevice.IsPS3FDT())
            {
                xmlW.WriteAttributeString("success", false.ToString());
            }
            else
            {
                xmlW.WriteAttributeString("success", true.ToString());

            }
            Tools.Xml.Writing.CloseBuffer(xmlW);
            // After CloseBuffer, the builder's text becomes the payload of OnUploadFinished or
            // OnDownloadFinished, raised through the kernel's services manager.
            systemDevice.Kernel.ServicesManager.NotifyEvent(eventContext, strBuilder.ToString());

        }
    }
}
