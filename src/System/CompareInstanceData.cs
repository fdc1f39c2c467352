/*
 * Input service that compares the local instance data by delegating to the internal
 * CompareCurrentInstanceData service, passing it the compare mode and project name read from the
 * owner's extra-data parameters. DecodeParameters resets the shared result flag, ExecuteService
 * fills it from the sub-service, and EncodeResult returns it as text. In project-compare mode,
 * unless the returned comparison code is 2, the RemoveProjectCompare system function is enabled
 * and made visible.
 */
using System;
using ArchitectureLayer.Architecture;
using RENLAVO.SysDev.Architecture;
using ArchitectureLayer.Services;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager;

namespace RENLAVO.SysDev.System
{
    /// <summary>
    /// Compare the local and the distant dtm.
    /// </summary>
    internal class CompareInstanceData : InputService
    {
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CompareInstanceData(DeviceBrick serviceOwner) :
            base("CompareInstanceData", serviceOwner)
        {
            // ExecuteService reads the extra-data attributes and the function manager through this
            // field.
            systemDevice = serviceOwner as SystemDeviceBrick;
        }

        #endregion
        
        protected override object[] DecodeParameters(object[] parameters)
        {
            // Resets the flag before each run, so a run where the sub-service is missing or
            // replies in an unexpected shape reports false.
            result = false;
            return parameters;
        }

        /// <summary>
        /// Implements the service
        /// </summary>
        /// <param name="parameters">The service parameters</param>
        /// <returns>parameters of service</returns>
        protected override object[] ExecuteService(object[] parameters)
        {
			#region Algorithm
            try
            {
                // Both values stay empty when their attributes are absent and are passed on empty.
                string compareMode = string.Empty;
                string projectCompareName = string.Empty;
                IAttribute modeAttribute = systemDevice.extraDataParametersManager.GetAttribute(COMPARE_MODE);
                if(modeAttribute != null)
                {
                    compareMode = modeAttribute.AsString();
                }
                IAttribute compareProjectNameAttribute = systemDevice.extraDataParametersManager.GetAttribute(COMPARE_PROJECT_NAME);
                if(compareProjectNameAttribute != null)
                {
                    projectCompareName = compareProjectNameAttribute.AsString();
                }

                IServicesManager servicesManager = kernel.ServicesManager;
                // Without a registered sub-service nothing is compared and the result stays false.
                if (servicesManager.SynchronousServiceRegistered(COMPARE_INSTANCE_SUB_SERVICE))
                {
                    int compareResult = 0;
                    // The first incoming parameter is forwarded unchanged; the last slot starts at
                    // 0 and is read back after the call as the comparison code.
                    object[] serviceParameters = new object[] { parameters[0], compareMode, projectCompareName, compareResult };
                    object[] serviceResult = servicesManager.ExecuteInternalService(COMPARE_INSTANCE_SUB_SERVICE, serviceParameters);
                    if (serviceResult != null && serviceResult.Length == 1)
                    {
                        // Only a single-element reply is taken as the boolean result.
                        result = (bool)serviceResult[0];
                    }
                    if (serviceParameters.Length >= 3)
                    {
                        compareResult = (int)serviceParameters[3];
                    }
                    // For example, mode PROJECT_COMPARE with code 0 enables and shows the
                    // function; code 2, or any other mode, leaves it untouched.
                    if(compareResult != 2 && compareMode == "PROJECT_COMPARE")
                    {
                        systemDevice.functionManager.ChangeFunctionState("SystemFunctions", "RemoveProjectCompare", "Status.enabled", "true");
                        systemDevice.functionManager.ChangeFunctionState("SystemFunctions", "RemoveProjectCompare", "Status.hidden", "false");
                    }
                }
            }
            catch(Exception exception)
            {
                systemDevice.Kernel.ServicesManager.NotifyError(ErrorLevel.Warning, "Error occured while comparing dtm." + "\r\n" + "Message:" + exception.Message);
            }
            // The same flag is later turned into text by EncodeResult, for example "True" or
            // "False".
            return new object[] {result};
            
            #endregion
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            return new object[] { result.ToString() };
        }

        private const string COMPARE_INSTANCE_SUB_SERVICE = "CompareCurrentInstanceData";
        private readonly SystemDeviceBrick systemDevice;
        private const string COMPARE_MODE = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CompareMode";
        private const string COMPARE_PROJECT_NAME = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#ProjectCompareName";
        private bool result;
    }
}
