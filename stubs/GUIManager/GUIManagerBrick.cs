// Stand-in for the host framework's GUI manager (GUIManager.Architecture): a brick providing IGUIManagerPort that records
// what the bricks set on the views (functional properties, panel states, loaded views, clients) and writes each to the
// kernel output; no window is shown.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using CommonDomain.HelpManager.Architecture;
using GUIManager.Common;
using ParametersManager.Architecture;

namespace GUIManager.Architecture
{
    /// <summary>
    /// GUI manager brick. Provided port: "GUIManagerPort". Output lines: <c>GUI &lt;guiId&gt; &lt;propId&gt; &lt;value&gt;</c>
    /// (guiId "*" for the properties of the manager itself), <c>GUI &lt;panelId&gt; ENABLED &lt;bool&gt;</c>,
    /// <c>GUI VIEWS …</c>.
    /// Views file: <c>&lt;Views&gt;&lt;Panel id="…"&gt;configuration XML&lt;/Panel&gt;…&lt;/Views&gt;</c>.
    /// </summary>
    public class GUIManagerBrick : Brick, IGUIManagerPort
    {
        private const string RegisterClientPrefix = "REGISTER_CLIENT#";
        private const string UnregisterClientPrefix = "UNREGISTER_CLIENT#";
        private const string ManagerGuiId = "*";

        /// <summary>The provided port (this brick).</summary>
        [ProvidedPort("GUIManagerPort")]
        public IGUIManagerPort port;

        private readonly object syncRoot = new object();
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.Ordinal);
        private readonly Dictionary<string, bool> panelStates = new Dictionary<string, bool>(StringComparer.Ordinal);
        private readonly Dictionary<string, object[]> clients = new Dictionary<string, object[]>(StringComparer.Ordinal);
        private readonly List<LoadedViews> views = new List<LoadedViews>();
        private BusinessUiMessenger messenger;
        private bool panelsLoadingDisabled;

        /// <summary>Sets the provided port and creates the messenger.</summary>
        protected override void Loading(XmlDocument architectureElementConfiguration)
        {
            port = this;
            messenger = new BusinessUiMessenger(Write);
        }

        /// <inheritdoc/>
        public void SetHelpManagerPort(IHelpManagerPort helpManagerPort)
        {
            Record(ManagerGuiId, "HELP_MANAGER", helpManagerPort);
        }

        /// <inheritdoc/>
        public void SetExtraDataParametersManager(IParametersManagerPort parametersManager)
        {
            Record(ManagerGuiId, "EXTRADATA_PM", parametersManager);
        }

        /// <inheritdoc/>
        public void SetFunctionalProperty(OwnerUI ownerUI, string guiId, string propertyId, object value)
        {
            Record(guiId, propertyId, value);
        }

        /// <inheritdoc/>
        public void SetFunctionalProperty(string guiId, string propertyId, object value)
        {
            Record(guiId, propertyId, value);
        }

        /// <inheritdoc/>
        public void SetFunctionalProperty(string propertyId, object value)
        {
            if (propertyId != null)
            {
                lock (syncRoot)
                {
                    if (propertyId.StartsWith(RegisterClientPrefix, StringComparison.Ordinal))
                    {
                        clients[propertyId.Substring(RegisterClientPrefix.Length)] = value as object[];
                    }
                    else if (propertyId.StartsWith(UnregisterClientPrefix, StringComparison.Ordinal))
                    {
                        clients.Remove(propertyId.Substring(UnregisterClientPrefix.Length));
                    }
                }
            }
            Record(ManagerGuiId, propertyId, value);
        }

        /// <inheritdoc/>
        public void ChangePanelEnableState(string panelId, bool enabled)
        {
            lock (syncRoot)
            {
                panelStates[panelId ?? string.Empty] = enabled;
            }
            Write("GUI " + panelId + " ENABLED " + enabled);
        }

        /// <inheritdoc/>
        public void LoadGraphicalViews(string deviceId, OwnerUI ownerUI, string viewsFilePath)
        {
            string ownerId = ownerUI != null ? ownerUI.UIOwnerId : string.Empty;
            lock (syncRoot)
            {
                if (panelsLoadingDisabled)
                {
                    Write("GUI VIEWS " + ownerId + " " + deviceId + " " + viewsFilePath + " not loaded (panels loading disabled)");
                    return;
                }
            }
            LoadedViews loaded = new LoadedViews(ownerUI, deviceId);
            string text = ReadViewsFile(viewsFilePath);
            if (text != null)
            {
                try
                {
                    XmlDocument document = new XmlDocument();
                    document.XmlResolver = null;
                    document.LoadXml(text);
                    foreach (XmlNode node in document.GetElementsByTagName("Panel"))
                    {
                        XmlElement panel = (XmlElement)node;
                        if (panel.HasAttribute("id"))
                        {
                            loaded.Panels[panel.GetAttribute("id")] = new PanelData(panel.GetAttribute("id"), panel.InnerXml);
                        }
                    }
                }
                catch (XmlException e)
                {
                    Write("GUI VIEWS " + ownerId + " " + deviceId + " " + viewsFilePath + " unreadable: " + e.Message);
                }
            }
            lock (syncRoot)
            {
                views.Add(loaded);
            }
            Write("GUI VIEWS " + ownerId + " " + deviceId + " " + viewsFilePath + " "
                + (text == null ? "missing" : loaded.Panels.Count.ToString(CultureInfo.InvariantCulture) + " panels"));
        }

        /// <inheritdoc/>
        public void UnLoadGraphicalViews(OwnerUI ownerUI)
        {
            int removed;
            lock (syncRoot)
            {
                removed = views.RemoveAll(v => ReferenceEquals(v.Owner, ownerUI));
            }
            Write("GUI VIEWS " + (ownerUI != null ? ownerUI.UIOwnerId : string.Empty) + " unloaded " + removed.ToString(CultureInfo.InvariantCulture));
        }

        /// <inheritdoc/>
        public PanelData GetPanelData(string panelId)
        {
            lock (syncRoot)
            {
                for (int i = views.Count - 1; i >= 0; i--)
                {
                    PanelData data;
                    if (panelId != null && views[i].Panels.TryGetValue(panelId, out data))
                    {
                        return data;
                    }
                }
            }
            return null;
        }

        /// <inheritdoc/>
        public object GetBusinessUiMessaging()
        {
            return messenger;
        }

        /// <inheritdoc/>
        public void DisablePanelsLoading()
        {
            lock (syncRoot)
            {
                panelsLoadingDisabled = true;
            }
            Write("GUI " + ManagerGuiId + " PANELS_LOADING False");
        }

        private void Record(string guiId, string propertyId, object value)
        {
            lock (syncRoot)
            {
                properties[Key(guiId, propertyId)] = value;
            }
            Write("GUI " + guiId + " " + propertyId + " " + Format(value));
        }

        private string ReadViewsFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string localPath = File.Exists(path) ? path : path.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(localPath))
            {
                return null;
            }
            var filesManager = kernel != null ? kernel.FilesManager : null;
            return filesManager != null ? filesManager.BuildStringReader(localPath) : File.ReadAllText(localPath);
        }

        private void Write(string line)
        {
            Kernel owner = kernel as Kernel;
            if (owner != null)
            {
                owner.WriteOutput(line);
            }
        }

        private static string Key(string guiId, string propertyId)
        {
            return (guiId ?? string.Empty) + "\n" + (propertyId ?? string.Empty);
        }

        /// <summary>One-line text of a property value: strings and numbers as they are, elements by full id, ports by id, arrays in brackets.</summary>
        private static string Format(object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is string || value is bool || value.GetType().IsPrimitive || value is Enum)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture).Replace("\r", " ").Replace("\n", " ");
            }
            IArchitectureElement element = value as IArchitectureElement;
            if (element != null)
            {
                return element.FullId;
            }
            IParametersManagerPort parametersManager = value as IParametersManagerPort;
            if (parametersManager != null)
            {
                return "PM:" + parametersManager.PMId;
            }
            object[] values = value as object[];
            if (values != null)
            {
                StringBuilder text = new StringBuilder("[");
                for (int i = 0; i < values.Length; i++)
                {
                    text.Append(i == 0 ? string.Empty : ", ").Append(Format(values[i]));
                }
                return text.Append(']').ToString();
            }
            return value.GetType().Name;
        }

        /// <summary>The views a device loaded for an owner, by panel id.</summary>
        private sealed class LoadedViews
        {
            public LoadedViews(OwnerUI owner, string deviceId)
            {
                Owner = owner;
                DeviceId = deviceId;
                Panels = new Dictionary<string, PanelData>(StringComparer.Ordinal);
            }

            public OwnerUI Owner { get; private set; }

            public string DeviceId { get; private set; }

            public Dictionary<string, PanelData> Panels { get; private set; }
        }
    }
}
