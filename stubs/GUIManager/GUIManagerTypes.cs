// Stand-in for the host framework's GUI manager types (GUIManager.Architecture, GUIManager.Common): the owner of a set
// of views, the GUI manager port, the data of a panel and the business-to-UI messenger.
using System;
using System.Collections.Generic;
using ArchitectureLayer.Architecture;
using CommonDomain.HelpManager.Architecture;
using ParametersManager.Architecture;

namespace GUIManager.Architecture
{
    /// <summary>
    /// Owner of a set of views: the architecture element that loaded them and an id (the device id).
    /// </summary>
    public class OwnerUI
    {
        /// <summary>Creates the owner for an element and an id.</summary>
        public OwnerUI(IArchitectureElement owner, string id)
        {
            Owner = owner;
            UIOwnerId = id ?? string.Empty;
        }

        /// <summary>The element that owns the views.</summary>
        public IArchitectureElement Owner { get; private set; }

        /// <summary>Id of the owner in the GUI manager.</summary>
        public string UIOwnerId { get; private set; }
    }

    /// <summary>
    /// Port of the GUI manager.
    /// </summary>
    public interface IGUIManagerPort : IFunctionalPort
    {
        /// <summary>Gives the help manager to the views.</summary>
        void SetHelpManagerPort(IHelpManagerPort helpManagerPort);

        /// <summary>Gives the extra-data (environment) parameters manager to the views.</summary>
        void SetExtraDataParametersManager(IParametersManagerPort parametersManager);

        /// <summary>Sets a functional property of a view of an owner.</summary>
        void SetFunctionalProperty(OwnerUI ownerUI, string guiId, string propertyId, object value);

        /// <summary>Sets a functional property of a view.</summary>
        void SetFunctionalProperty(string guiId, string propertyId, object value);

        /// <summary>Sets a functional property of the GUI manager itself (e.g. REGISTER_CLIENT#id, EDITING_MODE).</summary>
        void SetFunctionalProperty(string propertyId, object value);

        /// <summary>Enables or disables a panel.</summary>
        void ChangePanelEnableState(string panelId, bool enabled);

        /// <summary>Loads the views file of a device for an owner.</summary>
        void LoadGraphicalViews(string deviceId, OwnerUI ownerUI, string viewsFilePath);

        /// <summary>Unloads the views of an owner.</summary>
        void UnLoadGraphicalViews(OwnerUI ownerUI);

        /// <summary>Data of a loaded panel; null when no loaded view has that panel.</summary>
        GUIManager.Common.PanelData GetPanelData(string panelId);

        /// <summary>The messenger the business side uses to post messages to the user interface.</summary>
        object GetBusinessUiMessaging();

        /// <summary>Stops loading panels from views files.</summary>
        void DisablePanelsLoading();
    }
}

namespace GUIManager.Common
{
    /// <summary>
    /// Data of a panel of a views file: its id and its configuration (the XML inside its Panel element).
    /// </summary>
    public class PanelData
    {
        /// <summary>Creates the data of a panel.</summary>
        public PanelData(string panelId, string configuration)
        {
            PanelId = panelId;
            Configuration = configuration ?? string.Empty;
        }

        /// <summary>Id of the panel.</summary>
        public string PanelId { get; private set; }

        /// <summary>Configuration of the panel (XML text).</summary>
        public string Configuration { get; private set; }
    }

    /// <summary>
    /// Messenger from the business side to the user interface, as the GUI manager gives it (GetBusinessUiMessaging).
    /// </summary>
    public class BusinessUiMessenger
    {
        private readonly Action<string> write;

        internal BusinessUiMessenger(Action<string> write)
        {
            this.write = write;
        }
    }
}
