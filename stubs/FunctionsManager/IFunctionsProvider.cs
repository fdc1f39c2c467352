// Stand-in for the host framework's functions manager port (DD.FM.Architecture): the functions of the devices
// (models, services, states), their execution and the dialog boxes.
using System.Collections.Generic;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using GUIManager.Architecture;

namespace DD.FM.Architecture
{
    /// <summary>
    /// How the execution of a function started (out-result of <see cref="IFunctionsProvider.ExecuteFunctionId(string, IAsynchronousServiceLauncher, out ServiceResult)"/>).
    /// Code inside <c>RENLAVO.SysDev.System</c> must write it in full (that namespace has its own ServiceResult).
    /// </summary>
    public enum ServiceResult
    {
        /// <summary>An asynchronous service was started; the launcher is called back when it ends.</summary>
        PENDING,
        /// <summary>A synchronous service (or a screen) ran and succeeded; the launcher was called back.</summary>
        SYNCHRONOUS_SUCCESS,
        /// <summary>A synchronous service ran and failed; the launcher was called back.</summary>
        SYNCHRONOUS_FAILURE,
        /// <summary>Nothing was run (unknown function, functions prohibited, service already running or refused).</summary>
        NOT_STARTED
    }

    /// <summary>
    /// Port of the functions manager.
    /// </summary>
    public interface IFunctionsProvider : IFunctionalPort
    {
        /// <summary>Loads a function model file (a path) for a device; its functions belong to the provider deviceId+"Functions".</summary>
        void LoadFunctionsModelBuffer(string modelId, string deviceId, string modelFilePath, string dependenciesFilePath);

        /// <summary>Unloads the functions of a model (by model id or provider id).</summary>
        void UnloadFunctionsModel(string modelId);

        /// <summary>Maps a function of a provider to the service that runs it.</summary>
        void RegisterFunctionService(string providerId, string functionId, string serviceId);

        /// <summary>Removes the service mapped to a function of a provider.</summary>
        void UnregisterFunctionService(string providerId, string functionId);

        /// <summary>Attaches the dialog boxes of a provider to a user-interface owner.</summary>
        void RegisterDialogBoxFunctions(string providerId, OwnerUI ownerUI);

        /// <summary>Detaches the dialog boxes of a provider from a user-interface owner.</summary>
        void UnregisterDialogBoxFunctions(string providerId, OwnerUI ownerUI);

        /// <summary>Enables the functions with these ids.</summary>
        void EnableFunctions(string[] functionIds);

        /// <summary>Disables the functions with these ids.</summary>
        void DisableFunctions(string[] functionIds);

        /// <summary>Shows the functions with these ids.</summary>
        void ShowFunctions(string[] functionIds);

        /// <summary>Hides the functions with these ids.</summary>
        void HideFunctions(string[] functionIds);

        /// <summary>Disables every known function.</summary>
        void DisableAllFunctions();

        /// <summary>Suspends the execution of functions on request (the states are kept).</summary>
        void SuspendAllFunctions();

        /// <summary>Ends a suspension.</summary>
        void RestoreAllFunctions();

        /// <summary>Forbids any function execution from now on.</summary>
        void ProhibitAllFunctions();

        /// <summary>False holds the state-change notifications back; true sends the held ones.</summary>
        void EnableNotifications(bool enable);

        /// <summary>Sets a state ("Status.enabled", "Status.hidden", "Status.checked") of a function of a provider to "true" or "false".</summary>
        void ChangeFunctionState(string providerId, string functionId, string stateId, string value);

        /// <summary>A state of a function of a provider, as a boxed bool.</summary>
        object GetFunctionState(string providerId, string functionId, string stateId);

        /// <summary>Runs the function with that numeric id on request, if allowed in the operation phase; returns an XML report.</summary>
        string RequestFunctionExecution(int functionId, string operationPhase);

        /// <summary>XML list of the functions available in the operation phase (all when empty).</summary>
        string GetFunctionsList(string operationPhase);

        /// <summary>XML giving the service mapped to the function with that numeric id.</summary>
        string GetFunctionService(int functionId);

        /// <summary>Runs the service of a function; the launcher is called back when it ends.</summary>
        void ExecuteFunctionId(string functionId, IAsynchronousServiceLauncher launcher);

        /// <summary>Runs the service of a function; the launcher is called back when it ends; tells how it started.</summary>
        void ExecuteFunctionId(string functionId, IAsynchronousServiceLauncher launcher, out ServiceResult result);

        /// <summary>Shows a message box.</summary>
        void DisplayMessageDialogBox(MsgConf configuration, List<string> messages);

        /// <summary>Shows a dialog box.</summary>
        void DisplayComplexDialogBox(string dialogId);

        /// <summary>Shows a borderless dialog box and returns its answer as the first element.</summary>
        object[] DisplayComplexDialogBoxNoBorder(string dialogId, params object[] arguments);
    }
}
