// Stand-in for the host framework's functions manager (DD.FM): a brick providing IFunctionsProvider. It reads function
// models, maps functions to services, runs them through the kernel's services manager, keeps their states and stands in
// for the dialog boxes (no user here: what a box shows goes to the kernel output, the answers are queued by the host).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.SecureCommunication;
using ArchitectureLayer.Services;
using DD.FM.Architecture;
using GUILibraryInterfaces.DialogBox;
using GUIManager.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace DD.FM
{
    /// <summary>
    /// Functions manager brick. Provided port: "FunctionsManager". Optional consumed port "FunctionsParametersManager" (the
    /// host links it to the FunctionModule's parameters manager): when linked, each function of a provider is mirrored there
    /// as the Boolean attributes <c>MDL#&lt;provider&gt;|CFG#&lt;function&gt;|PRM#Status|ATB#&lt;enabled|hidden|checked&gt;</c>
    /// (created when missing) and every state change is written to them.
    /// Output lines: <c>FUNCTION &lt;provider&gt; &lt;function&gt; &lt;state&gt; &lt;value&gt;</c>, <c>FUNCTIONS &lt;suspended|restored|prohibited&gt;</c>,
    /// <c>FUNCTION &lt;provider&gt; &lt;function&gt; finished &lt;result&gt;</c> and <c>DIALOG &lt;id&gt; &lt;text&gt;</c>.
    /// </summary>
    public class FunctionsManagerBrick : Brick, IFunctionsProvider
    {
        /// <summary>The provided port (this brick).</summary>
        [ProvidedPort("FunctionsManager")]
        public IFunctionsProvider port;

        /// <summary>Parameters manager mirroring the function states (optional).</summary>
        [ConsumedPort("FunctionsParametersManager", InitializationRequired.False)]
        public IParametersManagerPort functionsParametersManager;

        private readonly object syncRoot = new object();
        private readonly List<FunctionEntry> functions = new List<FunctionEntry>();
        private readonly Dictionary<string, OwnerUI> dialogOwners = new Dictionary<string, OwnerUI>(StringComparer.Ordinal);
        private readonly Dictionary<string, Queue<KeyValuePair<DialogBoxResult, string[]>>> dialogAnswers = new Dictionary<string, Queue<KeyValuePair<DialogBoxResult, string[]>>>(StringComparer.Ordinal);
        private readonly List<string> heldKeys = new List<string>();
        private readonly Dictionary<string, bool> heldValues = new Dictionary<string, bool>(StringComparer.Ordinal);
        private readonly Dictionary<string, bool> heldOriginals = new Dictionary<string, bool>(StringComparer.Ordinal);
        private bool notificationsEnabled = true;
        private bool suspended;
        private bool prohibited;

        /// <summary>The dialog boxes where the user types the credentials of "CALLoginCredentials".</summary>
        private static readonly string[] credentialsDialogs = { "CALLoginDialog", "CALModifyPasswordDialog" };

        /// <summary>
        /// Queues the answer of the next dialog box with that id and, for a credentials dialog, what the user types in it
        /// (login, password, new password). A credentials dialog with nothing queued is cancelled; another answers OK.
        /// </summary>
        public void QueueDialogAnswer(string dialogId, DialogBoxResult answer, params string[] typed)
        {
            lock (syncRoot)
            {
                Queue<KeyValuePair<DialogBoxResult, string[]>> queue;
                if (!dialogAnswers.TryGetValue(dialogId, out queue))
                {
                    dialogAnswers[dialogId] = queue = new Queue<KeyValuePair<DialogBoxResult, string[]>>();
                }
                queue.Enqueue(new KeyValuePair<DialogBoxResult, string[]>(answer, typed));
            }
        }

        /// <summary>Sets the provided port.</summary>
        protected override void Loading(XmlDocument architectureElementConfiguration)
        {
            port = this;
        }

        /// <summary>Mirrors every function once the functions parameters manager is linked.</summary>
        protected override void PortInitialized(string consumedPortId, IFunctionalPort initializedFunctionalPort)
        {
            if (initializedFunctionalPort == null || !ReferenceEquals(initializedFunctionalPort, functionsParametersManager))
            {
                return;
            }
            lock (syncRoot)
            {
                foreach (FunctionEntry entry in functions)
                {
                    EnsureMirrored(entry);
                }
            }
        }

        #region Models and registrations

        /// <inheritdoc/>
        public void LoadFunctionsModelBuffer(string modelId, string deviceId, string modelFilePath, string dependenciesFilePath)
        {
            string providerId = string.IsNullOrEmpty(deviceId) ? modelId : deviceId + "Functions";
            List<FunctionEntry> read;
            try
            {
                read = FunctionEntry.ReadModel(ReadFile(modelFilePath), modelId, providerId);
            }
            catch (Exception e)
            {
                NotifyError("functions model " + modelId + " (" + modelFilePath + ") not loaded: " + e.Message);
                return;
            }
            lock (syncRoot)
            {
                foreach (FunctionEntry entry in read)
                {
                    FunctionEntry existing = Find(providerId, entry.Name) ?? FindUnassigned(entry.Name);
                    if (existing == null)
                    {
                        functions.Add(entry);
                        EnsureMirrored(entry);
                        continue;
                    }
                    existing.ProviderId = providerId;
                    existing.ModelId = modelId;
                    existing.NumericId = entry.NumericId;
                    existing.Phases.Clear();
                    existing.Phases.AddRange(entry.Phases);
                    EnsureMirrored(existing);
                }
            }
        }

        /// <inheritdoc/>
        public void UnloadFunctionsModel(string modelId)
        {
            lock (syncRoot)
            {
                functions.RemoveAll(f => f.ModelId == modelId || f.ProviderId == modelId);
            }
        }

        /// <inheritdoc/>
        public void RegisterFunctionService(string providerId, string functionId, string serviceId)
        {
            lock (syncRoot)
            {
                Obtain(providerId, functionId).ServiceId = serviceId;
            }
        }

        /// <inheritdoc/>
        public void UnregisterFunctionService(string providerId, string functionId)
        {
            lock (syncRoot)
            {
                FunctionEntry entry = Find(providerId, functionId);
                if (entry == null)
                {
                    return;
                }
                entry.ServiceId = null;
                if (entry.ModelId == null)
                {
                    functions.Remove(entry);
                }
            }
        }

        /// <inheritdoc/>
        public void RegisterDialogBoxFunctions(string providerId, OwnerUI ownerUI)
        {
            lock (syncRoot)
            {
                dialogOwners[providerId] = ownerUI;
            }
        }

        /// <inheritdoc/>
        public void UnregisterDialogBoxFunctions(string providerId, OwnerUI ownerUI)
        {
            lock (syncRoot)
            {
                OwnerUI registered;
                if (dialogOwners.TryGetValue(providerId, out registered) && ReferenceEquals(registered, ownerUI))
                {
                    dialogOwners.Remove(providerId);
                }
            }
        }

        #endregion

        #region States

        /// <inheritdoc/>
        public void EnableFunctions(string[] functionIds)
        {
            SetStateByName(functionIds, FunctionEntry.Enabled, true);
        }

        /// <inheritdoc/>
        public void DisableFunctions(string[] functionIds)
        {
            SetStateByName(functionIds, FunctionEntry.Enabled, false);
        }

        /// <inheritdoc/>
        public void ShowFunctions(string[] functionIds)
        {
            SetStateByName(functionIds, FunctionEntry.Hidden, false);
        }

        /// <inheritdoc/>
        public void HideFunctions(string[] functionIds)
        {
            SetStateByName(functionIds, FunctionEntry.Hidden, true);
        }

        /// <inheritdoc/>
        public void DisableAllFunctions()
        {
            lock (syncRoot)
            {
                foreach (FunctionEntry entry in functions)
                {
                    SetState(entry, FunctionEntry.Enabled, false);
                }
            }
        }

        /// <inheritdoc/>
        public void SuspendAllFunctions()
        {
            lock (syncRoot)
            {
                if (!suspended)
                {
                    suspended = true;
                    Write("FUNCTIONS suspended");
                }
            }
        }

        /// <inheritdoc/>
        public void RestoreAllFunctions()
        {
            lock (syncRoot)
            {
                if (suspended)
                {
                    suspended = false;
                    Write("FUNCTIONS restored");
                }
            }
        }

        /// <inheritdoc/>
        public void ProhibitAllFunctions()
        {
            lock (syncRoot)
            {
                if (!prohibited)
                {
                    prohibited = true;
                    Write("FUNCTIONS prohibited");
                }
            }
        }

        /// <inheritdoc/>
        public void EnableNotifications(bool enable)
        {
            lock (syncRoot)
            {
                notificationsEnabled = enable;
                if (!enable)
                {
                    return;
                }
                foreach (string key in heldKeys)
                {
                    if (heldValues[key] != heldOriginals[key])
                    {
                        Write("FUNCTION " + key + " " + FormatBool(heldValues[key]));
                    }
                }
                heldKeys.Clear();
                heldValues.Clear();
                heldOriginals.Clear();
            }
        }

        /// <inheritdoc/>
        public void ChangeFunctionState(string providerId, string functionId, string stateId, string value)
        {
            bool parsed;
            if (string.IsNullOrEmpty(stateId) || !bool.TryParse((value ?? string.Empty).Trim(), out parsed))
            {
                NotifyError("ChangeFunctionState " + providerId + "/" + functionId + ": '" + value + "' is not a boolean state for '" + stateId + "'");
                return;
            }
            lock (syncRoot)
            {
                SetState(Obtain(providerId, functionId), stateId, parsed);
            }
        }

        /// <inheritdoc/>
        public object GetFunctionState(string providerId, string functionId, string stateId)
        {
            lock (syncRoot)
            {
                FunctionEntry entry = Find(providerId, functionId) ?? FindFirstByName(functionId);
                return entry != null ? entry.GetState(stateId) : FunctionEntry.DefaultState(stateId);
            }
        }

        #endregion

        #region Queries and execution

        /// <inheritdoc/>
        public string GetFunctionsList(string operationPhase)
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("GetFunctionsRet");
            document.AppendChild(root);
            lock (syncRoot)
            {
                root.SetAttribute("operationPhase", operationPhase ?? string.Empty);
                root.SetAttribute("suspended", FormatBool(suspended));
                root.SetAttribute("prohibited", FormatBool(prohibited));
                List<FunctionEntry> listed = functions.FindAll(f => f.NumericId.HasValue && f.InPhase(operationPhase));
                listed.Sort((a, b) => a.NumericId.Value.CompareTo(b.NumericId.Value));
                foreach (FunctionEntry entry in listed)
                {
                    XmlElement function = document.CreateElement("Function");
                    function.SetAttribute("id", entry.NumericId.Value.ToString(CultureInfo.InvariantCulture));
                    function.SetAttribute("name", entry.Name);
                    function.SetAttribute("provider", entry.ProviderId);
                    if (entry.ServiceId != null)
                    {
                        function.SetAttribute("serviceId", entry.ServiceId);
                    }
                    function.SetAttribute("enabled", FormatBool(entry.GetState(FunctionEntry.Enabled)));
                    function.SetAttribute("hidden", FormatBool(entry.GetState(FunctionEntry.Hidden)));
                    function.SetAttribute("checked", FormatBool(entry.GetState(FunctionEntry.Checked)));
                    root.AppendChild(function);
                }
            }
            return document.OuterXml;
        }

        /// <inheritdoc/>
        public string GetFunctionService(int functionId)
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("GetServiceIdRet");
            document.AppendChild(root);
            root.SetAttribute("functionId", functionId.ToString(CultureInfo.InvariantCulture));
            lock (syncRoot)
            {
                FunctionEntry entry = FindByNumericId(functionId);
                root.SetAttribute("found", FormatBool(entry != null));
                if (entry != null)
                {
                    root.SetAttribute("name", entry.Name);
                    if (entry.ServiceId != null)
                    {
                        root.SetAttribute("serviceId", entry.ServiceId);
                    }
                }
            }
            return document.OuterXml;
        }

        /// <inheritdoc/>
        public string RequestFunctionExecution(int functionId, string operationPhase)
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("InvokeFunctionRet");
            document.AppendChild(root);
            root.SetAttribute("functionId", functionId.ToString(CultureInfo.InvariantCulture));
            string refusal = null;
            string providerId = null;
            string name = null;
            string serviceId = null;
            lock (syncRoot)
            {
                FunctionEntry entry = FindByNumericId(functionId);
                if (entry == null)
                {
                    refusal = "unknownFunction";
                }
                else
                {
                    providerId = entry.ProviderId;
                    name = entry.Name;
                    serviceId = entry.ServiceId;
                    root.SetAttribute("name", name);
                    refusal = prohibited ? "prohibited"
                        : suspended ? "suspended"
                        : !entry.InPhase(operationPhase) ? "operationPhase"
                        : !entry.GetState(FunctionEntry.Enabled) ? "disabled"
                        : entry.GetState(FunctionEntry.Hidden) ? "hidden"
                        : serviceId == null ? "noService"
                        : null;
                }
            }
            if (refusal != null)
            {
                root.SetAttribute("started", FormatBool(false));
                root.SetAttribute("reason", refusal);
                return document.OuterXml;
            }
            root.SetAttribute("serviceId", serviceId);
            ServiceResult result = RunService(serviceId, new RequestLauncher(this, providerId, name));
            root.SetAttribute("started", FormatBool(result != ServiceResult.NOT_STARTED));
            root.SetAttribute("result", result.ToString());
            return document.OuterXml;
        }

        /// <inheritdoc/>
        public void ExecuteFunctionId(string functionId, IAsynchronousServiceLauncher launcher)
        {
            ServiceResult ignored;
            ExecuteFunctionId(functionId, launcher, out ignored);
        }

        /// <inheritdoc/>
        public void ExecuteFunctionId(string functionId, IAsynchronousServiceLauncher launcher, out ServiceResult result)
        {
            string serviceId = null;
            bool allowed;
            lock (syncRoot)
            {
                FunctionEntry entry = functions.Find(f => f.Name == functionId && f.ServiceId != null);
                if (entry != null)
                {
                    serviceId = entry.ServiceId;
                }
                allowed = !prohibited;
            }
            if (serviceId == null || !allowed)
            {
                NotifyError("function " + functionId + " not executed: " + (allowed ? "no service registered" : "functions are prohibited"));
                result = ServiceResult.NOT_STARTED;
                CallBack(launcher, serviceId ?? functionId, new object[] { false });
                return;
            }
            result = RunService(serviceId, launcher);
        }

        /// <summary>
        /// Runs a service once the frame's authorization check accepts it: an asynchronous one is started (the services
        /// manager calls the launcher back), a synchronous one is executed and the launcher called back with its result; an
        /// id no service is registered under is a screen of the user interface: it is "shown" on the output and counts as a success.
        /// </summary>
        private ServiceResult RunService(string serviceId, IAsynchronousServiceLauncher launcher)
        {
            ServicesManager servicesManager = kernel != null ? kernel.ServicesManager as ServicesManager : null;
            if (servicesManager == null || !servicesManager.IsAuthorized(serviceId, new object[0]))
            {
                CallBack(launcher, serviceId, new object[] { false });
                return ServiceResult.NOT_STARTED;
            }
            if (servicesManager.AsynchronousServiceRegistered(serviceId))
            {
                if (servicesManager.Start(serviceId, null, launcher, null))
                {
                    return ServiceResult.PENDING;
                }
                CallBack(launcher, serviceId, new object[] { false });
                return ServiceResult.NOT_STARTED;
            }
            if (servicesManager.SynchronousServiceRegistered(serviceId))
            {
                object[] executionResult = servicesManager.ExecuteInternalService(serviceId);
                bool success = Succeeded(executionResult);
                CallBack(launcher, serviceId, executionResult ?? new object[] { false });
                return success ? ServiceResult.SYNCHRONOUS_SUCCESS : ServiceResult.SYNCHRONOUS_FAILURE;
            }
            Write("DIALOG " + serviceId);
            CallBack(launcher, serviceId, new object[] { true });
            return ServiceResult.SYNCHRONOUS_SUCCESS;
        }

        private static bool Succeeded(object[] executionResult)
        {
            if (executionResult == null)
            {
                return false;
            }
            if (executionResult.Length == 0)
            {
                return true;
            }
            object first = executionResult[0];
            if (first is bool)
            {
                return (bool)first;
            }
            string text = first as string;
            return text == null || !string.Equals(text.Trim(), bool.FalseString, StringComparison.OrdinalIgnoreCase);
        }

        private static void CallBack(IAsynchronousServiceLauncher launcher, string serviceId, object[] result)
        {
            if (launcher != null)
            {
                launcher.NotifyAsynchronousServiceExecutionFinished(serviceId, null, result);
            }
        }

        /// <summary>Launcher of the functions run on request: writes their end on the output.</summary>
        private sealed class RequestLauncher : IAsynchronousServiceLauncher
        {
            private readonly FunctionsManagerBrick manager;
            private readonly string providerId;
            private readonly string name;

            public RequestLauncher(FunctionsManagerBrick manager, string providerId, string name)
            {
                this.manager = manager;
                this.providerId = providerId;
                this.name = name;
            }

            public void NotifyAsynchronousServiceExecutionFinished(string serviceId, IServiceOwner owner, object[] result)
            {
                manager.Write("FUNCTION " + KeyOf(providerId, name) + " finished " + FormatValues(result));
            }
        }

        #endregion

        #region Dialog boxes

        /// <inheritdoc/>
        public void DisplayMessageDialogBox(MsgConf configuration, List<string> messages)
        {
            MsgConf shown = configuration ?? new MsgConf();
            Write("DIALOG MessageBox " + shown.iconType + " " + shown.buttonsList + " " + OneLine(shown.title) + ": "
                + OneLine(messages == null ? string.Empty : string.Join(" | ", messages.ToArray())));
        }

        /// <inheritdoc/>
        public void DisplayComplexDialogBox(string dialogId)
        {
            Write("DIALOG " + dialogId + OwnerSuffix(dialogId));
        }

        /// <inheritdoc/>
        public object[] DisplayComplexDialogBoxNoBorder(string dialogId, params object[] arguments)
        {
            bool credentialsDialog = Array.IndexOf(credentialsDialogs, dialogId) >= 0;
            KeyValuePair<DialogBoxResult, string[]> answer = new KeyValuePair<DialogBoxResult, string[]>(credentialsDialog ? DialogBoxResult.Cancel : DialogBoxResult.Ok, null);
            lock (syncRoot)
            {
                Queue<KeyValuePair<DialogBoxResult, string[]>> queue;
                if (dialogId != null && dialogAnswers.TryGetValue(dialogId, out queue) && queue.Count > 0)
                {
                    answer = queue.Dequeue();
                }
            }
            LoginCredentialInfoCollection credentials = credentialsDialog && kernel != null
                ? kernel.ElementsProvider.GetElement<LoginCredentialInfoCollection>("CALLoginCredentials") : null;
            LoginCredentialInfo typed = credentials != null ? credentials.GetLoginCredentialInfo(SlotId.Service) : null;
            Write("DIALOG " + dialogId + OwnerSuffix(dialogId) + (arguments != null && arguments.Length > 0 ? " " + FormatValues(arguments) : string.Empty)
                + (typed != null && typed.ErrorDescription.Length > 0 ? " " + typed.ErrorDescription : string.Empty) + " -> " + answer.Key);
            if (typed != null && answer.Value != null)
            {
                string[] values = answer.Value;
                typed.LoginId = values.Length > 0 ? values[0] : typed.LoginId;
                typed.Password = values.Length > 1 ? Secure(values[1]) : typed.Password;
                typed.NewPassword = values.Length > 2 ? Secure(values[2]) : typed.NewPassword;
            }
            return new object[] { answer.Key };
        }

        private static System.Security.SecureString Secure(string text)
        {
            System.Security.SecureString secure = new System.Security.SecureString();
            Array.ForEach(text.ToCharArray(), secure.AppendChar);
            return secure;
        }

        /// <summary>" (owner X)" when the dialog is a function of a provider whose dialog boxes are attached to a user-interface owner.</summary>
        private string OwnerSuffix(string dialogId)
        {
            lock (syncRoot)
            {
                FunctionEntry entry = FindFirstByName(dialogId);
                OwnerUI owner;
                if (entry != null && entry.ProviderId != null && dialogOwners.TryGetValue(entry.ProviderId, out owner) && owner != null)
                {
                    return " (owner " + owner.UIOwnerId + ")";
                }
            }
            return string.Empty;
        }

        #endregion

        #region Helpers

        private void SetStateByName(string[] functionIds, string stateId, bool value)
        {
            if (functionIds == null)
            {
                return;
            }
            lock (syncRoot)
            {
                foreach (string name in functionIds)
                {
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }
                    List<FunctionEntry> named = functions.FindAll(f => f.Name == name);
                    if (named.Count == 0)
                    {
                        FunctionEntry unassigned = new FunctionEntry(string.Empty, name);
                        functions.Add(unassigned);
                        named.Add(unassigned);
                    }
                    foreach (FunctionEntry entry in named)
                    {
                        SetState(entry, stateId, value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets a state and notifies the change. While notifications are disabled the changes are held back, one per state,
        /// and a state back at its value of before is not notified. Called under the lock.
        /// </summary>
        private void SetState(FunctionEntry entry, string stateId, bool value)
        {
            if (!entry.SetState(stateId, value))
            {
                return;
            }
            MirrorState(entry, stateId, value);
            string key = KeyOf(entry.ProviderId, entry.Name) + " " + stateId;
            if (notificationsEnabled)
            {
                Write("FUNCTION " + key + " " + FormatBool(value));
                return;
            }
            if (!heldValues.ContainsKey(key))
            {
                heldKeys.Add(key);
                heldOriginals[key] = !value;
            }
            heldValues[key] = value;
        }

        private void MirrorState(FunctionEntry entry, string stateId, bool value)
        {
            IParametersManagerPort mirror = functionsParametersManager;
            if (mirror == null || string.IsNullOrEmpty(entry.ProviderId) || !stateId.StartsWith("Status.", StringComparison.Ordinal))
            {
                return;
            }
            IAttribute attribute = mirror.GetAttribute(MirrorPath(entry, stateId.Substring("Status.".Length)));
            if (attribute == null)
            {
                EnsureMirrored(entry);
                return;
            }
            attribute.ChangeFrom(this, value);
        }

        /// <summary>Creates the mirror attributes of a function of a provider when they are missing. Called under the lock.</summary>
        private void EnsureMirrored(FunctionEntry entry)
        {
            IParametersManagerPort mirror = functionsParametersManager;
            if (mirror == null || string.IsNullOrEmpty(entry.ProviderId))
            {
                return;
            }
            XmlDocument document = new XmlDocument();
            XmlElement model = document.CreateElement("Model");
            model.SetAttribute("id", entry.ProviderId);
            document.AppendChild(model);
            XmlElement configuration = document.CreateElement("Configuration");
            configuration.SetAttribute("id", entry.Name);
            model.AppendChild(configuration);
            XmlElement status = document.CreateElement("Parameter");
            status.SetAttribute("id", "Status");
            configuration.AppendChild(status);
            foreach (KeyValuePair<string, bool> state in entry.States)
            {
                string attributeId = state.Key.StartsWith("Status.", StringComparison.Ordinal) ? state.Key.Substring("Status.".Length) : null;
                if (attributeId == null || mirror.GetAttribute(MirrorPath(entry, attributeId)) != null)
                {
                    continue;
                }
                XmlElement attribute = document.CreateElement("Attribute");
                attribute.SetAttribute("id", attributeId);
                attribute.SetAttribute("type", "Boolean");
                attribute.SetAttribute("value", FormatBool(state.Value));
                status.AppendChild(attribute);
            }
            if (status.HasChildNodes)
            {
                mirror.LoadModelFromResource(entry.ProviderId, document.OuterXml, null);
            }
        }

        private static string MirrorPath(FunctionEntry entry, string attributeId)
        {
            return "MDL#" + entry.ProviderId + "|CFG#" + entry.Name + "|PRM#Status|ATB#" + attributeId;
        }

        /// <summary>The function of that provider (matching the provider id or the model id). Called under the lock.</summary>
        private FunctionEntry Find(string providerId, string name)
        {
            return functions.Find(f => f.Name == name && (f.ProviderId == providerId || (f.ModelId != null && f.ModelId == providerId)));
        }

        private FunctionEntry FindUnassigned(string name)
        {
            return functions.Find(f => f.Name == name && string.IsNullOrEmpty(f.ProviderId));
        }

        private FunctionEntry FindFirstByName(string name)
        {
            return functions.Find(f => f.Name == name);
        }

        private FunctionEntry FindByNumericId(int numericId)
        {
            return functions.Find(f => f.NumericId.HasValue && f.NumericId.Value == numericId);
        }

        /// <summary>The function of that provider; a function so far known only by name is given to the provider; else a new one. Called under the lock.</summary>
        private FunctionEntry Obtain(string providerId, string name)
        {
            string provider = providerId ?? string.Empty;
            FunctionEntry entry = Find(provider, name);
            if (entry != null)
            {
                return entry;
            }
            entry = FindUnassigned(name);
            if (entry == null)
            {
                entry = new FunctionEntry(provider, name);
                functions.Add(entry);
            }
            entry.ProviderId = provider;
            EnsureMirrored(entry);
            return entry;
        }

        private string ReadFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new FileNotFoundException("no file given");
            }
            string localPath = File.Exists(path) ? path : path.Replace('\\', Path.DirectorySeparatorChar);
            var filesManager = kernel != null ? kernel.FilesManager : null;
            return filesManager != null ? filesManager.BuildStringReader(localPath) : File.ReadAllText(localPath);
        }

        private void NotifyError(string message)
        {
            if (kernel != null && kernel.ServicesManager != null)
            {
                kernel.ServicesManager.NotifyError(ErrorLevel.Warning, message);
            }
        }

        private void Write(string line)
        {
            Kernel owner = kernel as Kernel;
            if (owner != null)
            {
                owner.WriteOutput(line);
            }
        }

        private static string KeyOf(string providerId, string name)
        {
            return (string.IsNullOrEmpty(providerId) ? "-" : providerId) + " " + name;
        }

        private static string FormatBool(bool value)
        {
            return value ? "true" : "false";
        }

        private static string FormatValues(object[] values)
        {
            if (values == null)
            {
                return "null";
            }
            StringBuilder text = new StringBuilder();
            foreach (object value in values)
            {
                if (text.Length > 0)
                {
                    text.Append(' ');
                }
                text.Append(value == null ? "null" : OneLine(Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
            return text.ToString();
        }

        private static string OneLine(string text)
        {
            return (text ?? string.Empty).Replace("\r", " ").Replace("\n", " ");
        }

        #endregion
    }
}
