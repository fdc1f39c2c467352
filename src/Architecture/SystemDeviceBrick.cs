using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Exceptions;
using ArchitectureLayer.Indexers;
using ArchitectureLayer.Informations;
using ArchitectureLayer.Languages;
using ArchitectureLayer.Services;
using CD.PrintManager.Tools;
using CommonDomain.WizardManager.Architecture;
using CommonDomain.WizardManager.Services;
using CommonTools.IO;
using CommonTools.Logs;
using Consistency;
using RENLAVO.SysDev.Informations;
using RENLAVO.SysDev.Panels;
using RENLAVO.SysDev.Properties;
using RENLAVO.SysDev.Scope;
using RENLAVO.SysDev.Scope.System;
using RENLAVO.SysDev.System;
using RENLAVO.SysDev.System.SecureCommunication;
using RENLAVO.SysDev.SystemTools;
using Generic.Tools;
using GUIManager.Architecture;
using KernelInterfaces.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Tools;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using ScopeGUI;
using ScopeGUI.tools;
using Tools.Xml;

namespace RENLAVO.SysDev.Architecture
{
	/// <summary>
	/// Root brick of the topology. It owns the Topology parameters model, keeps registries of
	/// loaded device bricks and additional modules, and turns edits of the topology configurations
	/// into creation and removal of dynamic modules.
	/// </summary>
	public class SystemDeviceBrick : DeviceBrick, ISystemDevice, IInformationSubscriber, IAsynchronousServiceLauncher
	{
		///////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Structure for the files used to create topology
		/// </summary>
		protected struct TopologyFiles
		{
			/// <summary>
			/// Both lists are null until Init runs, and LoadPMAndDE sets them back to null after
			/// use.
			/// </summary>
			public IList<string> dependenciesFiles;
			public IList<string> pmDataBuffers;

			public void Init()
			{
				this.pmDataBuffers = new List<string>();
				this.dependenciesFiles = new List<string>();
			}
		}

		/// <summary>
		/// Used as a field, never copied to a local, so assignments to its lists change the stored
		/// struct.
		/// </summary>
		private TopologyFiles topologyFiles;

		#region Provided services
		/// <summary>
		/// Allow a connported brick to activate/disactivate a specific dialog (for breakpoints currently)
		/// </summary>
		[ProvidedService]
		private EnablePrivateDialogService enablePrivateDialogService;
		/// <summary>
		/// Implements the GetDeviceInfo provided service.
		/// </summary>
		[ProvidedService]
		private GetDeviceInfoService getDeviceInfoServiceService;
		/// <summary>
		/// Implements the GetFunctionsList provided service.
		/// </summary>
		[ProvidedService]
		private GetFunctionsListService getFunctionsListService;
		/// <summary>
		/// Implements the GetHelpInfoService provided service.
		/// </summary>
		[ProvidedService]
		private GetHelpInfoService getHelpInfoService;
		/// <summary>
		/// Implements the GetServicesId provided service.
		/// </summary>
		[ProvidedService]
		private GetServiceIdService getServiceIdService;
		/// <summary>
		/// Implements the GetSupportedDataVersion provided service.
		/// </summary>
		[ProvidedService]
		private GetSupportedDataVersionService getSupportedDataVersionService;
		/// <summary>
		/// Implements the GetSupportedDevices provided service.
		/// </summary>
		[ProvidedService]
		private GetSupportedDevicesService getSupportedDevicesService;
		/// <summary>
		/// Implements the GetSupportedLanguages provided service.
		/// </summary>
		[ProvidedService]
		private GetSupportedLanguagesService getSupportedLanguagesService;
		/// <summary>
		/// Implements the GetSupportedProtocols provided service.
		/// </summary>
		[ProvidedService]
		private GetSupportedProtocolsService getSupportedProtocolsService;
		/// <summary>
		/// Implements the InvokeFunction provided service.
		/// </summary>
		[ProvidedService]
		private InvokeFunctionExecutionService invokeFunctionExecutionService;
		/// <summary>
		/// Brick to support language
		/// </summary>
		[ConsumedPort("LanguagesManager", InitializationRequired.False)]
		public ILanguagesManager languagesManager;
		/// <summary>
		/// Stores all additional modules that have been loaded
		/// </summary>
		protected Dictionary<string, IAdditionalModule> loadedAdditionalModules;
		/// <summary>
		/// Stores all device bricks that have been loaded
		/// </summary>
		protected Dictionary<string, IDeviceBrick> loadedDeviceBricks;
		/// <summary>
		/// Implements the PrepareToReleaseCurrentProtocol provided service.
		/// </summary>
		[ProvidedService]
		private PrepareToReleaseCurrentProtocolService prepareToReleaseCurrentProtocolService;
		/// <summary>
		/// Implements the ReleaseCurrentProtocol provided service.
		/// </summary>
		[ProvidedService]
		private ReleaseCurrentProtocolService releaseCurrentProtocolService;
		/// <summary>
		/// Implements the SetCurrentLanguage provided service.
		/// </summary>
		[ProvidedService]
		private SetCurrentLanguageService setCurrentLanguageService;
		/// <summary>
		/// Implements the SetCurrentProtocol provided service.
		/// </summary>
		[ProvidedService]
		private SetCurrentProtocolService setCurrentProtocolService;
		/// <summary>
		/// Implements the OnConnectionAborted provided service.
		/// </summary>
		[ProvidedService]
		private OnConnectionAbortedService onConnectionAbortedService;
		/// <summary>
		/// Implements the SetDeviceInfo provided service.
		/// </summary>
		[ProvidedService]
		private SetDeviceInfoService setDeviceInfoService;
		/// <summary>
		/// Implements the SetSystemGuiLabel provided service.
		/// </summary>
		[ProvidedService]
		private SetSystemGuiLabelService setSystemGuiLabelService;
		/// <summary>
		/// Implements the SetUserInfo provided service.
		/// </summary>
		[ProvidedService]
		private SetUserInfoService setUserInfoService;
		/// <summary>
		/// Implements the Upload provided service.
		/// </summary>
		[ProvidedService]
		private UploadService uploadService;
		/// <summary>
		/// Implements the UploadAsync provided service.
		/// </summary>
		[ProvidedService]
		private UploadServiceAsync uploadServiceAsync;
		/// <summary>
		/// Implements the PrepareToReleaseCurrentProtocol provided service.
		/// </summary>
		[ProvidedService]
		private PrepareToReleaseCurrentProtocolAsync prepareToReleaseCurrentProtocolAsync;
		/// <summary>
		/// Implements the Download provided service.
		/// </summary>
		[ProvidedService]
		private DownloadService downloadService;
		/// <summary>
		/// Implements the DownloadAsync provided service.
		/// </summary>
		[ProvidedService]
		private DownloadServiceAsync downloadServiceAsync;
		/// <summary>
		/// Implements the Connect provided service.
		/// </summary>
		[ProvidedService]
		private ConnectService connectService;
		/// <summary>
		/// Implements the PauseConnect provided service.
		/// </summary>
		[ProvidedService]
		private PauseConnectService pauseConnect;
		/// <summary>
		/// Implements the ContinueConnect provided service.
		/// </summary>
		[ProvidedService]
		private ContinueConnectService continueConnect;
		/// <summary>
		/// Implements the RefreshConfiguration provided service.
		/// </summary>
		[ProvidedService]
		private RefreshConfiguration refreshConfiguration;
		/// <summary>
		/// Implements the RemoveProjectCompare provided service.
		/// </summary>
		[ProvidedService]
		private RemoveProjectCompare _removeProjectCompare;
		/// <summary>
		/// Implements the Disconnect provided service.
		/// </summary>
		[ProvidedService]
		private DisconnectService disconnectService;
		/// <summary>
		/// Implements the GetUserConnectionInfoService provided service.
		/// </summary>
		[ProvidedService]
		private GetUserConnectionInfoService getUserConnectionInfo;
		/// <summary>
		/// Implements the SetUserConnectionInfoService provided service.
		/// </summary>
		[ProvidedService]
		private SetUserConnectionInfoService setUserConnectionInfo;
		/// <summary>
		/// Implements the Identify provided service.
		/// </summary>
		[ProvidedService]
		private IdentifyService identifyService;
		/// <summary>
		/// Implements the CompareInstanceData provided service.
		/// </summary>
		[ProvidedService]
		private CompareInstanceData compareInstanceDataService;
		/// <summary>
		/// Implements the GetInstanceData provided service.
		/// </summary>
		[ProvidedService]
		private GetInstanceData getInstanceDataService;
		/// <summary>
		/// Implements the CheckIfServiceAuthorized provided service.
		/// </summary>
		[ProvidedService]
		private CheckIsServiceAuthorized checkIsServiceAuthorizedService;
		/// <summary>
		/// Implements the EditTopology provided service.
		/// </summary>
		[ProvidedService]
		private EditTopologyService editTopologyService;
		/// <summary>
		/// Implements the GetUIMessenger provided service.
		/// </summary>
		[ProvidedService]
		private GetUIMessengerService getUIMessengerService;
		/// <summary>
		/// Implements the IsProcessDataModified provided service.
		/// </summary>
		[ProvidedService]
		private IsProcessDataModified isProcessDataModified;
		/// <summary>
		/// Implements the NotifyComTimeout provided service.
		/// </summary>
		[ProvidedService]
		private NotifyCommunicationTimeoutService notifyComTimeoutService;
		/// <summary>
		/// System Device port
		/// </summary>
		[ProvidedPort("SystemDevicePort")]
		public SystemDevicePort systemDevicePort;

		/// <summary>
		/// Implements the GetDTMTag provided service.
		/// </summary>
		[ProvidedService]
		private GetDtmTag getDtmTag;
		/// <summary>
		/// Implements the SetDTMTag provided service.
		/// </summary>
		[ProvidedService]
		private SetDtmTag setDtmTag;
        /// <summary>
        /// Implements the SecureConnectManagerService provided service
        /// </summary>
        [ProvidedService]
        private SecureConnectManagerService secureConnectManagerService;

		/// <summary>
		/// Implements the LoginManagerService provided service
		/// </summary>
		[ProvidedService]
		private LoginManagerService loginManagerService;

		/// <summary>
		/// Implements the DefaultPasswordChangeService provided dialog manager service
		/// </summary>
		[ProvidedService]
		private DefaultPasswordChangeService defaultPasswordChangeService;
		/// <summary>
		/// Implements the CALPasswordChangeService provided service
		/// </summary>
		[ProvidedService]
		private CALPasswordChangeService calPasswordChangeService;
		[ProvidedService]
		private CertificateManagerService certificateManagerService;

		/// <summary>
		/// Implements the ManageSingleConnection provided service
		/// </summary>
		[ProvidedService]
		private ManageSingleConnectionService manageSingleConnectionService;
		#endregion Provided services



		private bool isTopologyInitialized = false;

		#region Provided information
		[ProvidedInformation]
		private PartialTransferInfo partialTransferAllowed;
		#endregion

		private bool updateTopologyInProgress = false;

		private const string _FunctionNameGetFactorySettings = "GetFactorySettings";
		private const string _FunctionNameGetMacroConfigurations = "GetMacroConfigurations";
		/// <summary>
		/// Format arguments: the brick type name, the function name and the schema path.
		/// </summary>
		private const string _ErrorMsgInvalidReturnedFactorySettingsXmlDocument = "{0}-{1} : the returned xml document xml is not valid according to the \"{2}\" schema.";
		private const string _ErrorMsgInvalidReturnedMacroConfigurationsXmlDocument = "{0}-{1} : the returned xml document xml is not valid according to the \"{2}\" schema.";

		private IConfiguration topologyCurrentConfiguration;
		private IConfiguration topologyTemporaryConfiguration;
		private IConfiguration topologyNewConfiguration;

		/// <summary>
		/// Only the initial StringBuilder capacity; longer hierarchies still fit.
		/// </summary>
		private const int _FactorySettingsHierarchyStringDefaultLength = 8192;
		private const string _FactorySettingsXsdPath = ".\\data\\Schemas\\DtmFmk\\DeviceDomain\\SystemDevice\\DD.SysDev.SGH.xsd";
		private const string _FactorySettingsSystemDeviceInformationsParametersManagerModel = "Topology";
		private const int _MacroConfigurationsHierarchyStringDefaultLength = 8192;
		private const string _MacroConfigurationsXsdPath = ".\\data\\Schemas\\DtmFmk\\DeviceDomain\\SystemDevice\\DD.SysDev.SGH.xsd";
		private const string _MacroConfigurationsSystemDeviceInformationsParametersManagerModel = "Topology";

		private const string _IdentificationPanelGuiId = "DeviceView.TabsPanel.TopologyPanel";
		private const string _IdentificationPanelServicesManagerGuiPropertyId = "SERVICES_MANAGER";
		private const string _IdentificationPanelFunctionsManagerGuiPropertyId = "FUNCTIONS_MANAGER";
		private const string _IdentificationPanelConnectionStateAttributeGuiPropertyId = "CONNECTION_STATE_ATTRIBUTE";

		private const string _MainCommandPanelGuiId = "DeviceView.CommandPanel";
		private const string _CommandPanelFilesXmlNodePath = "UserInterfacesFiles/DeviceViewFiles/CommandPanelFiles";
		private const string _CommandPanelFileXmlNodeName = "CommandPanelFile";
		private const string _CommandPanelGuiIdXmlAttributeName = "guiId";
		private const string _CommandPanelFilePathXmlAttributeName = "configurationFilePath";
		private const string _CommandPanelArchitectureElementOwnerFunctionalPropertyId = "ARCHITECTURE_ELEMENT_OWNER";
		private const string _CommandPanelFunctionsManagerFunctionalPropertyId = "FUNCTIONS_MANAGER";
		private const string _CommandPanelInitializeCommandFunctionalPropertyId = "INITIALIZE";
		private const string _CommandPanelConfigureCommandFunctionalPropertyId = "CONFIGURE";
		private const string _CommandPanelReleaseCommandFunctionalPropertyId = "RELEASE";

		private const string FDT_INFORMATION_DOMAIN_NAME = "FDT";
		private const string CET_FRAME_INFORMATION_DOMAIN_NAME = "Cet.FrameDtm";
		private const string IS_PS3_FDT_INFORMATION_ID_NAME = "IsPS3Fdt";
		private const string IS_SHOW_HIDE_IDENTIFICATION_INFORMATION_ID_NAME = "Show/Hide identification area";
		private const string TOOL_IDENTIFICATION_NAME_ID_NAME = "ToolIdentification";

		private IAttribute isPS3Fdt;
		private IAttribute showHideIdentificationArea;
		private IAttribute editingMode;
		private IAttribute isDirectMode;

		private const string _DEVICE_CONVERSION_PM_PORT_NAME = "DeviceConversionPMPort";
		private const string _DEVICE_CONVERSION_MODULE_ID = "DeviceConversionModule";

		[ConsumedPort("DeviceConversionPMPort", InitializationRequired.False)]
		public IParametersManagerPort deviceConversionPMPort;

		private const string _WIZARDMANAGER_PORT_NAME = "WizardManagerPort";

		[ConsumedPort("WizardManagerPort", InitializationRequired.False)]
		public IWizardManager wizardManagerPort;

		private const string _DEVICES_PM_PORT_NAME = "DevicesPMPort";

		[ConsumedPort("DevicesPMPort", InitializationRequired.False)]
		public IDevicesPMPort devicesPMPort;

		#region Scope services
		[ProvidedService]
		private SystemStartAcquisition systemStartAcquisition;
		[ProvidedService]
		private SystemStopAcquisition systemStopAcquisition;
		[ProvidedService]
		private SystemConfigureScope systemConfigureScope;
		[ProvidedService]
		private SystemGetScopeData systemGetScopeData;
		[ProvidedService]
		private SystemForceTriggerStart systemForceTriggerStart;
		[ProvidedService]
		private SystemForceTriggerStop systemForceTriggerStop;
		[ProvidedService]
		private ScopeSynchroService scopeSynchroService;
		#endregion

		#region Import / export services
		[ProvidedService]
		private GetImportExportFormat getImportExportFormat;
		[ProvidedService]
		private Import import;
		[ProvidedService]
		private Export export;
		#endregion

		[ProvidedService]
		private CommandPanelDisplayService commandPanelDisplayService;
		[ProvidedService]
		private CloseDTMWindowService closeDTMWindowService;

		private const string _GetTopologyTableToPrintServiceId = "SystemGetTopologyTableToPrint";

		[ProvidedService]
		private SystemGetTopologyTableToPrint systemGetTopologyTableToPrint;

		[ProvidedService]
		private ExportLoaderData exportLoaderData;
		[ProvidedService]
		private ImportLoaderData importLoaderData;
		[ProvidedService]
		private ImportPS2Data importPS2Data;
		[ProvidedService]
		private ImportConversionData importConversionData;

		private IAttribute deviceStatus;
		private IAttribute dataSourceDevice;
		private IAttribute dataSetState;

		private const ushort NO_DEVICE_STATUS = 0;
		private const ushort NO_DEVICE = 0;
		private const ushort DEVICE = 1;
		private const ushort NO_DATASET_MODIFIED = 0;
		private const ushort VALID_MODIFIED = 1;

		private const string DATA_SOURCE_DEVICE_PATH = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#DeviceConfigurationStatus|ATB#DataSourceDevice.Value";
		private const string DATASET_STATE_PATH = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#DeviceConfigurationStatus|ATB#DataSetState.Value";
		private const string DEVICE_STATUS_PATH = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#DeviceConfigurationStatus|ATB#DeviceStatus.Value";

		[ProvidedService]
		private SystemParametersManagerServices parametersManagerServices;
		[ProvidedService]
		private SystemTopologyService topologyService;
		[ProvidedService]
		private SystemUpdateTopologyFromPhysical updateTopologyFromPhysical;
		[ProvidedService]
		private SystemGetDevicesModulesToLoad getDevicesModulesToLoad;
		[ProvidedService]
		private ManageItemListService manageItemListService;
		[ProvidedService]
		private GoOnlineService GoOnlineService;
		[ProvidedService]
		private WizardRegistrationService wizardService;
		[ProvidedService]
		private OnlineCompare onlineCompareService;
		[ProvidedService]
		private GetModbusTCPChannels getModbusTCPChannels;

		private bool topologyCreated;
		private bool isInSynchroMode;
		private bool predefinedTopoLoaded;
		private string zippedSavedData;
		private bool m_isLoadingTranslations;
		private FileStream tempfileStream;
		private bool systemDeviceWasLoaded;

		private readonly StringBuilder datasToPrintBuffer = new StringBuilder(256);
		private string printableHierarchyFilePath = string.Empty;
		protected IDictionary<string, string> commandPanelFilePaths = new Dictionary<string, string>();
		private string tempFilePath = string.Empty;

		public event TopologyApplied TopologyApplied;

		public bool ModeChangingBetweenStandardAndExpert
		{
			get;
			set;
		}

		#region Constructor / loading specific

		public SystemDeviceBrick()
			: base()
		{
			this.isSystemDevice = true;
			this.isTopologyInitialized = false;

			this.loadedDeviceBricks = new Dictionary<string, IDeviceBrick>();
			this.loadedAdditionalModules = new Dictionary<string, IAdditionalModule>();
			this.topologyFiles = new TopologyFiles();
			this.topologyFiles.Init();


			// Each instance registers its own "Topology" print provider in the constructor.
			MyDatasToPrintProvider.RegisterProvider("Topology",
				GetTopologyDataToPrint);

			predefinedTopoLoaded = false;
		}

		/// <summary>
		/// Loading
		/// </summary>
		protected override void Loading(XmlDocument architectureElementConfiguration)
		{

			base.Loading(architectureElementConfiguration);
			// The id is fixed before OwnerUI is built from it. Function groups are registered as
			// deviceId + "Functions", which is the "SystemFunctions" group used in
			// ChangeFunctionState.
			this.deviceId = "System";
			this.ownerUI = new OwnerUI(this, this.deviceId);

			// Init services
			this.systemDevicePort = new SystemDevicePort(this);
			this.getDeviceInfoServiceService = new GetDeviceInfoService(this);
			this.getFunctionsListService = new GetFunctionsListService(this);
			this.getHelpInfoService = new GetHelpInfoService(this);
			this.getServiceIdService = new GetServiceIdService(this);
			this.getSupportedDataVersionService = new GetSupportedDataVersionService(this);
			this.getSupportedDevicesService = new GetSupportedDevicesService(this);
			this.getSupportedLanguagesService = new GetSupportedLanguagesService(this);
			this.setCurrentLanguageService = new SetCurrentLanguageService(this);
			this.getSupportedProtocolsService = new GetSupportedProtocolsService(this);
			this.invokeFunctionExecutionService = new InvokeFunctionExecutionService(this);
			this.prepareToReleaseCurrentProtocolService = new PrepareToReleaseCurrentProtocolService(this);
			this.enablePrivateDialogService = new EnablePrivateDialogService(this);
			this.releaseCurrentProtocolService = new ReleaseCurrentProtocolService(this);
			this.setCurrentProtocolService = new SetCurrentProtocolService(this);
			this.onConnectionAbortedService = new OnConnectionAbortedService(this);
			this.setDeviceInfoService = new SetDeviceInfoService(this);
			this.setSystemGuiLabelService = new SetSystemGuiLabelService(this);
            this.identifyService = new IdentifyService(this);
			this.setUserInfoService = new SetUserInfoService(this);
			this.uploadService = new UploadService(this);
			this.uploadServiceAsync = new UploadServiceAsync(this);
			this.prepareToReleaseCurrentProtocolAsync = new PrepareToReleaseCurrentProtocolAsync(this);
			this.refreshConfiguration = new RefreshConfiguration(this);
			this._removeProjectCompare = new RemoveProjectCompare(this);
			this.pauseConnect = new PauseConnectService(this);
			this.continueConnect = new ContinueConnectService(this);
			this.downloadService = new DownloadService(this);
			this.downloadServiceAsync = new DownloadServiceAsync(this);
			this.systemGetTopologyTableToPrint = new SystemGetTopologyTableToPrint(this);

			this.partialTransferAllowed = new PartialTransferInfo(this);

			this.connectService = new ConnectService(this);
			this.disconnectService = new DisconnectService(this);
			this.getUserConnectionInfo = new GetUserConnectionInfoService(this);
			this.setUserConnectionInfo = new SetUserConnectionInfoService(this);

			// Import / export services
			this.getImportExportFormat = new GetImportExportFormat(this);
			this.import = new Import(this);
			this.export = new Export(this);
			this.exportLoaderData = new ExportLoaderData(this);
			this.importLoaderData = new ImportLoaderData(this);
			this.importPS2Data = new ImportPS2Data(this);
			this.importConversionData = new ImportConversionData(this);
			this.commandPanelDisplayService = new CommandPanelDisplayService(this);
			this.closeDTMWindowService = new CloseDTMWindowService(this);

			// Scope services
			this.systemStartAcquisition = new SystemStartAcquisition(this);
			this.systemStopAcquisition = new SystemStopAcquisition(this);
			this.systemConfigureScope = new SystemConfigureScope(this);
			this.systemGetScopeData = new SystemGetScopeData(this);
			this.systemForceTriggerStart = new SystemForceTriggerStart(this);
			this.systemForceTriggerStop = new SystemForceTriggerStop(this);
			this.scopeSynchroService = new ScopeSynchroService(this);


			this.parametersManagerServices = new SystemParametersManagerServices(this);
			this.topologyService = new SystemTopologyService(this);
			this.updateTopologyFromPhysical = new SystemUpdateTopologyFromPhysical(this);
			this.getDevicesModulesToLoad = new SystemGetDevicesModulesToLoad(this);
			this.wizardService = new WizardRegistrationService(this);
			this.compareInstanceDataService = new CompareInstanceData(this);
			this.getInstanceDataService = new GetInstanceData(this);
			this.getUIMessengerService = new GetUIMessengerService(this);
			this.isProcessDataModified = new IsProcessDataModified(this);
			this.onlineCompareService = new OnlineCompare(this);
			this.notifyComTimeoutService = new NotifyCommunicationTimeoutService(this);
			this.checkIsServiceAuthorizedService = new CheckIsServiceAuthorized(this);
			this.editTopologyService = new EditTopologyService(this);
			this.secureConnectManagerService = new SecureConnectManagerService(this);
			this.loginManagerService = new LoginManagerService(this);
			this.defaultPasswordChangeService = new DefaultPasswordChangeService(this);
			this.calPasswordChangeService = new CALPasswordChangeService(this);
			this.certificateManagerService = new SystemDeviceCertificateManagerService(this);
			this.manageSingleConnectionService = new ManageSingleConnectionService(this);

			this.getDtmTag = new GetDtmTag(this);
			this.setDtmTag = new SetDtmTag(this);
			this.manageItemListService = new ManageItemListService(this);

			this.GoOnlineService = new GoOnlineService(this);
			this.getModbusTCPChannels = new GetModbusTCPChannels(this);
		}

		/// <summary>
		/// Loads the brick specific configuration in the context document
		/// </summary>
		/// <param name="elementContext"></param>
		protected override void OnLoadContext(XmlElement elementContext)
		{
			base.OnLoadContext(elementContext);

			// Check the element
			if (elementContext != null)
			{
				//
				// Gets all locations of topology information
				//

				// PM models data and dependency files
				IDictionary<string, IList<string>> nodeElements;
				// TopologyFiles holds a PMFolder and a DEFolder. Only the first folder attribute
				// of each is used.
				XmlNode filesNode = elementContext.SelectSingleNode("TopologyFiles");
				nodeElements = Utilities._GetXmlNodeAttributesValues(filesNode,
					"PMFolder",
					new string[] { "folder" });

				// Parameters Manager models folder path
				if (nodeElements["folder"].Count > 0)
				{
					string pmFolderPath = nodeElements["folder"][0];
					string pmFullPath = null;
					bool exists = false;

					// With a zipped data folder, existence is checked on data.zip and files are
					// listed from the archive. Otherwise the folder itself must exist.
					if (kernel != null && kernel.FilesManager.DataFolderZipped)
					{
						string fullpath = kernel.GetFullAbsoluteDataPath(null, "data.zip");
						exists = File.Exists(fullpath);
					}
					else
					{
						pmFullPath = kernel.GetFullAbsoluteDataPath(null, pmFolderPath);
						exists = Directory.Exists(pmFullPath);
					}

					if (exists)
					{
						// Load all files in the folder
						string[] buffers = null;

						if (kernel != null && kernel.FilesManager.DataFolderZipped)
						{
							pmFullPath = kernel.GetFullAbsoluteDataPath(null, pmFolderPath);
							buffers = kernel.FilesManager.GetAbsoulteDataPathFromZip(pmFullPath);

						}
						else
						{
							buffers = Directory.GetFiles(pmFullPath);
						}

						foreach (string buffer in buffers)
						{
							string pmDataPath = Path.Combine(pmFullPath, buffer);
							string pmData = string.Empty;
							if (kernel != null)
							{
								// PM files are read into strings here. Dependency files below are
								// kept as paths and read in LoadPMAndDE.
								pmData = kernel.FilesManager.BuildStringReader(pmDataPath);
							}
							topologyFiles.pmDataBuffers.Add(pmData);
						}
					}
				}

				// Dependencies models folder path
				nodeElements = Utilities._GetXmlNodeAttributesValues(filesNode,
					"DEFolder",
					new string[] { "folder" });

				if (nodeElements["folder"].Count > 0)
				{
					string deFolderPath = nodeElements["folder"][0];
					string deFullPath = null;
					bool exists = false;

					if (kernel != null && kernel.FilesManager.DataFolderZipped)
					{
						string fullpath = kernel.GetFullAbsoluteDataPath(null, "data.zip");
						exists = File.Exists(fullpath);
					}
					else
					{
						deFullPath = kernel.GetFullAbsoluteDataPath(null, deFolderPath);
						exists = Directory.Exists(deFullPath);
					}

					if (exists)
					{
						// Load all files in the folder
						string[] buffers = null; 
						
						if (kernel != null && kernel.FilesManager.DataFolderZipped)
						{
							deFullPath = kernel.GetFullAbsoluteDataPath(null, deFolderPath);
							buffers = kernel.FilesManager.GetAbsoulteDataPathFromZip(deFullPath);

						}
						else
						{
							buffers = Directory.GetFiles(deFullPath);
						}

						foreach (string buffer in buffers)
						{
							string dependenciesBuffer = Path.Combine(deFullPath, buffer);

							topologyFiles.dependenciesFiles.Add(dependenciesBuffer);
						}
					}
				}

				// File that describes the printable Parameters Manager data
				XmlElement printableHierarchyNode = elementContext.SelectSingleNode(
					"PrintableHierarchyFile") as XmlElement;
				if (printableHierarchyNode != null)
				{
					this.printableHierarchyFilePath = kernel.GetFullAbsoluteDataPath(this,
						printableHierarchyNode.GetAttribute("file"));
				}

				// Command panel files path
				XmlElement configurationFilesNode = elementContext.SelectSingleNode(
					_CommandPanelFilesXmlNodePath) as XmlElement;
				if (configurationFilesNode != null && configurationFilesNode.HasChildNodes)
				{
					nodeElements = Utilities._GetXmlNodeAttributesValues(configurationFilesNode,
						_CommandPanelFileXmlNodeName,
						new string[]{
							_CommandPanelGuiIdXmlAttributeName,
							_CommandPanelFilePathXmlAttributeName});
					int count = nodeElements[_CommandPanelGuiIdXmlAttributeName].Count;
					for (int index = 0; index < count; index++)
					{
						// Dictionary.Add throws on a repeated guiId. The guiId and path lists are
						// paired by index.
						commandPanelFilePaths.Add(
							nodeElements[_CommandPanelGuiIdXmlAttributeName][index],
							kernel.GetFullAbsoluteDataPath(this, nodeElements[_CommandPanelFilePathXmlAttributeName][index]));
					}
				}
			}
		}

		/// <summary>
		/// Initializes the current device.
		/// </summary>
		protected override void Initializing()
		{
			base.Initializing();

			// Use the GUI manager to initialize panels because SystemDevice is bound
			// to two different UI owners.
			this.guiManager.SetHelpManagerPort(this.helpManagerPort);
			this.guiManager.SetExtraDataParametersManager(this.extraDataParametersManager);

			// Retrieve the list of data files that apply to the topology process
			RetrieveTopologyFiles();

			// Register to model or parameters changes
			RegisterToAttributesChanges();

			// Data has been loaded from configuration files
			// It will be usefull for other bricks
			LoadDataInLinkedBricks();

			// Factory Settings & Macro Configurations & Translations
			this.RegisterCreateTopologyServices();
			this.RegisterUpdateToplogyServices();
			this.RegisterFactorySettings();
			this.RegisterMacroConfigurations();

			// UC 12
			this.RegisterUCServices();
			this.RegisterRefreshConfigurationService();
			this.RegisterSelectPrintableData();
			this.RegisterIdentifyInformationService();
			this.InitializeImportExportServices();
			// Initialize UIs
			this.InitializeDeviceView(this.ownerUI);
			this.InitializeIdentificationPanel(this.ownerUI);
			this.InitializeCommandPanels(this.ownerUI);

			// Has to be done once Device View has been initialized (DevicePMTree)
			this.InitializeDevicePMTree();

			// Has to be done once Device View has been initialized (Scope)
			this.InitializeScope();

			this.InitializeWizards();

			// FDT DTM services
			this.RegisterRemoveProjectCompareService();
		}

		private void InitializeParametersList()
		{
			guiManager.SetFunctionalProperty(
				OwnerUI,
				ParameterListPanelId,
				"SYSTEM_DEVICE_BRICK",
				this);

			guiManager.SetFunctionalProperty(
				OwnerUI,
				FaultPanelId,
				"SYSTEM_DEVICE_BRICK",
				this);
		}

		/// <summary>
		/// Initialize UI
		/// </summary>
		protected override void InitializeDeviceView(OwnerUI ownerUI)
		{
			this.guiManager.SetFunctionalProperty(ownerUI,
				"DeviceViewPanel",
				"ShowHideIdentificationArea",
				this.showHideIdentificationArea);

			this.guiManager.SetFunctionalProperty(ownerUI,
				"DeviceViewPanel",
				IS_PS3_FDT_INFORMATION_ID_NAME,
				this.isPS3Fdt);

			this.guiManager.SetFunctionalProperty(ownerUI,
				"DeviceViewPanel",
				"FunctionManager",
				this.functionManager);

			this.guiManager.SetFunctionalProperty(ownerUI,
				"DeviceViewPanel",
				"SYSTEM_DEVICE",
				this);

			this.guiManager.SetFunctionalProperty(
				ownerUI,
				"DeviceView.StatusBarPanel",
				"ENVIRONMENT_PM",
				this.extraDataParametersManager);

			// KERNEL
			this.guiManager.SetFunctionalProperty(ownerUI,
				"DeviceView.StatusBarPanel",
				"KERNEL",
				this.kernel);

			// Dependencies engine
			this.guiManager.SetFunctionalProperty(ownerUI,
				"DeviceView.StatusBarPanel",
				"DEPENDENCIES_ENGINE",
				this.dependenciesEngine);

			this.guiManager.SetFunctionalProperty(ownerUI,
				"DeviceView.StatusBarPanel",
				"DEPENDENCIES_FILE",
				this.kernel.GetFullAbsoluteDataPath(this, "DeviceStatusBar.GUI.DE.xml"));

			// ToolBar
			this.guiManager.SetFunctionalProperty(ownerUI,
				TOOLBAR_PANEL_ID,
				"ABSOLUTE_BIN_PATH",
				this.Kernel.GetFullAbsoluteBinPath(@"."));

			// ToolBar
			this.guiManager.SetFunctionalProperty(ownerUI,
				TOOLBAR_PANEL_ID, 
				"EXTRADATA_PM_ID",
				this.extraDataParametersManager.PMId);

            // The command panel display service is initialized before its function is registered.
            this.commandPanelDisplayService.Initialize(null, this.functionManager);

            this.functionManager.RegisterFunctionService(deviceId + "Functions",
                                                         "CommandPanelDisplay",
                                                         "CommandPanelDisplay");

			base.InitializeDeviceView(ownerUI);
		}

		/// <summary>
		/// Initialize identification panel UI.
		/// </summary>
		/// <param name="deviceViewOwnerUI">The owner of the device view.</param>
		protected virtual void InitializeIdentificationPanel(OwnerUI deviceViewOwnerUI)
		{
			this.guiManager.SetFunctionalProperty(deviceViewOwnerUI,
				_IdentificationPanelGuiId,
				_IdentificationPanelFunctionsManagerGuiPropertyId,
				this.FunctionManager);

		}

		/// <summary>
		/// Initialize command panels UI.
		/// </summary>
		/// <param name="commandPanelOwnerUI"></param>
		protected virtual void InitializeCommandPanels(OwnerUI commandPanelOwnerUI)
		{
			// Main command panel
			this.guiManager.SetFunctionalProperty(commandPanelOwnerUI,
				_MainCommandPanelGuiId,
				_CommandPanelArchitectureElementOwnerFunctionalPropertyId,
				this);

			this.guiManager.SetFunctionalProperty(commandPanelOwnerUI,
				_MainCommandPanelGuiId,
				_CommandPanelInitializeCommandFunctionalPropertyId,
				null);

			this.guiManager.SetFunctionalProperty(commandPanelOwnerUI,
				_MainCommandPanelGuiId,
				_CommandPanelFunctionsManagerFunctionalPropertyId,
				this.FunctionManager);

			// Command panels
			foreach (KeyValuePair<string, string> commandPanelFilePath in this.commandPanelFilePaths)
			{
				// The main panel already received its owner and initialize properties above. Every
				// panel, the main one included, gets CONFIGURE with its file path.
				if (!commandPanelFilePath.Key.Equals(_MainCommandPanelGuiId))
				{
					this.guiManager.SetFunctionalProperty(
						commandPanelOwnerUI,
						commandPanelFilePath.Key,
						_CommandPanelArchitectureElementOwnerFunctionalPropertyId,
						this);

					this.guiManager.SetFunctionalProperty(
						commandPanelOwnerUI,
						commandPanelFilePath.Key,
						_CommandPanelInitializeCommandFunctionalPropertyId,
						null);
				}
				this.guiManager.SetFunctionalProperty(commandPanelOwnerUI,
					commandPanelFilePath.Key,
					_CommandPanelConfigureCommandFunctionalPropertyId,
					commandPanelFilePath.Value);
			}
		}

		/// <summary>
		/// Register wizard management
		/// </summary>
		protected virtual void InitializeWizards()
		{
			this.wizardService.Initialize(wizardManagerPort);
		}

		private void RegisterUpdateToplogyServices()
		{
			this.functionManager.RegisterFunctionService(this.deviceId + "Functions",
				"EditTopologyDialog",
				"EditTopologyDialogService");

			guiManager.SetFunctionalProperty(
				OwnerUI,
				"EditTopologyDialog",
				"TOPOLOGY_PM",
				parametersManager);
			guiManager.SetFunctionalProperty(OwnerUI, 
				"EditTopologyDialog",
				"SYSTEM_DEVICE",
				this);
			guiManager.SetFunctionalProperty(OwnerUI,
				"EditTopologyDialog",
				"MODE",
				"Update");
		}

		private void RegisterCreateTopologyServices()
		{
			this.functionManager.RegisterFunctionService(this.deviceId + "Functions",
				"CreateTopologyDialog",
				"CreateTopologyDialog");

			this.guiManager.SetFunctionalProperty(OwnerUI,
				"CreateTopologyDialog",
				"TOPOLOGY_PM",
				this.parametersManager);
			this.guiManager.SetFunctionalProperty(OwnerUI,
				"CreateTopologyDialog",
				"SYSTEM_DEVICE",
				this);
			this.guiManager.SetFunctionalProperty(OwnerUI,
				"CreateTopologyDialog",
				"MODE",
				"Create");
		}

		private void RegisterIdentifyInformationService()
		{
            this.functionManager.RegisterFunctionService(this.deviceId + "Functions",
                                                         "IdentifyInformation",
                                                         "IdentifyInformation");

		}

		private void RegisterFactorySettings()
		{
			// Add function in function manager
			this.FunctionManager.RegisterFunctionService(this.deviceId + "Functions",
				"SetFactorySettings",
				"SetFactorySettingsScreen");
			this.guiManager.SetFunctionalProperty(OwnerUI,
				"SetFactorySettingsScreen",
				"SYSTEM_DEVICE",
				this);
		}

		private void RegisterMacroConfigurations()
		{
			// Add function in function manager
			this.FunctionManager.RegisterFunctionService(this.deviceId + "Functions",
				"SetMacroConfigurations",
				"SetMacroConfigurationsScreen");
			this.guiManager.SetFunctionalProperty(OwnerUI,
				"SetMacroConfigurationsScreen",
				"SYSTEM_DEVICE",
				this);
		}

		private void RegisterRefreshConfigurationService()
		{
			this.FunctionManager.RegisterFunctionService(this.deviceId + "Functions",
				this.refreshConfiguration.Id,
				this.refreshConfiguration.Id);
		}

		private void RegisterRemoveProjectCompareService()
		{
			this.FunctionManager.RegisterFunctionService(this.deviceId + "Functions",
				this._removeProjectCompare.Id,
				this._removeProjectCompare.Id);
		}

		private void RegisterSelectPrintableData()
		{
			this.FunctionManager.RegisterFunctionService(this.deviceId + "Functions",
				"SelectPrintableData",
				"SelectPrintableData");
		}

		private void RegisterUCServices()
		{
			this.FunctionManager.RegisterFunctionService(this.deviceId + "Functions",
				this.connectService.Id,
				this.connectService.Id);

			this.FunctionManager.RegisterFunctionService(this.deviceId + "Functions",
				this.disconnectService.Id,
				this.disconnectService.Id);

            this.FunctionManager.RegisterFunctionService(this.deviceId + "Functions",
                this.identifyService.Id,
                this.identifyService.Id);
        }

		private void InitializeImportExportServices()
		{
			this.FunctionManager.RegisterFunctionService(this.deviceId + "Functions",
				this.import.Id,
				this.import.Id);

			this.FunctionManager.RegisterFunctionService(this.deviceId + "Functions",
				this.export.Id,
				this.export.Id);

			this.FunctionManager.RegisterFunctionService(this.deviceId + "Functions",
				this.importLoaderData.Id,
				this.importLoaderData.Id);

			this.FunctionManager.RegisterFunctionService(this.deviceId + "Functions",
				this.exportLoaderData.Id,
				this.exportLoaderData.Id);

			this.FunctionManager.RegisterFunctionService(this.deviceId + "Functions",
				this.importPS2Data.Id,
				this.importPS2Data.Id);

            this.FunctionManager.RegisterFunctionService(this.deviceId + "Functions",
                this.importConversionData.Id,
                this.importConversionData.Id);
		}

		private void InitializeDevicePMTree()
		{
			if (this.parametersManager != null)
			{
				string ident = string.Empty;
				if (this.SlotId != null)
				{
					ident = this.SlotId;
				}
				ident += ",";
				ident += this.deviceId;
				// The key is "slot,deviceId"; with no slot it is ",System".
				this.devicePMTree.SetElement(ident, this.parametersManager);
				if (null != this.devicesPMPort)
				{
					this.devicesPMPort.SetDevicesPM(this.devicePMTree);
				}
			}
		}

		protected override void InitializeScope()
		{
			if(ExtraDataParametersManager != null)
			{
				IModel m = ExtraDataParametersManager.GetModel("ExtraDataPM");
				if(m != null)
				{
					if(m.GetConfiguration("ScopeConfig") != null)
					{
						// Only ever set to true here.
						scopeSupported = true;
					}
				}
			}
		}

		/// <summary>
		/// Releasing the current device.
		/// </summary>
		protected override void Releasing()
		{
			// dereferencing collections
			this.SavedData = null;

			// Releasing GUIs
			this.ReleaseCommandPanels();
			this.ReleaseIdentificationPanel();

			// call the base process
			base.Releasing();
		}
		#endregion


		/// <summary>
		/// Execute the consistency algorithm
		/// </summary>
		/// <returns></returns>
		public bool CheckConsistencyAlgorythm()
		{
			// Builds an RTF report of the consistency check on the ComponentsDatas value and shows
			// it in a modal dialog when there is any message. Returns false when an error was
			// found, in which case all functions are prohibited. Under PS3 FDT it returns true
			// without checking.
			bool hasError = false;
			bool hasErrorOrWarningMessage = false;
			string path;
			IAttribute messageAttribute;
			StringBuilder errorMessage = new StringBuilder();
			// RTF header and color table. Color index 1 is used for warnings and index 2 for
			// errors.
			errorMessage.AppendLine("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Courier New;}}\\fs20\n");
			errorMessage.AppendLine("{\\colortbl;\n\\red255\\green158\\blue61;\n\\red255\\green0\\blue0;}");

			if (this.IsPS3FDT())
			{
				return true;
			}

			// A null value here, or XML that fails to load below, produces error 000 and skips the
			// checker.
			string deviceData = kernel.ReadPS3DBValueFromRoot("ComponentsDatas");            

			// It is PS2 we can't check it because there is is not ComponentsData
			if (deviceData == null)
			{
				path = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#ConsistencyErrorMessages|ATB#EC_000";
				messageAttribute = this.extraDataParametersManager.GetAttribute(path);
				errorMessage.AppendLine("{\\pard \\cf2 \\b Error 000 :\\b0  \\par}");
				errorMessage.AppendLine(messageAttribute.AsString());
				errorMessage.Append("}");
				hasError = true;
				hasErrorOrWarningMessage = true;
			}

			XmlDocumentCom deviceConfiguration = new XmlDocumentCom();
			if (!hasError)
			{
				// Load schema file
				try
				{
					deviceConfiguration.LoadXml(deviceData);
				}
				catch (Exception)
				{
					path = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#ConsistencyErrorMessages|ATB#EC_000";
					messageAttribute = this.extraDataParametersManager.GetAttribute(path);
					errorMessage.AppendLine("{\\pard \\cf2 \\b Error 000 :\\b0  \\par}");
					errorMessage.AppendLine(messageAttribute.AsString());
					errorMessage.Append("}");
					hasError = true;
					hasErrorOrWarningMessage = true;
				}
			}

			if (!hasError)
			{
				ConsistencyChecker checker = new ConsistencyChecker();
				ErrorList lstErrors = checker.CheckConsistency(deviceConfiguration);
				if (lstErrors.hasErrors)
				{
					hasErrorOrWarningMessage = true;

					XmlDocument document = new XmlDocument();
					lstErrors.DumpToXml(document);

					// create the message
					foreach (XmlNode error in document.DocumentElement.GetElementsByTagName("Error"))
					{
						path = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#ConsistencyErrorMessages|ATB#EC_" +
							error.Attributes["code"].Value;
						messageAttribute = this.extraDataParametersManager.GetAttribute(path);

						//
						// Distinguish errors from simple alerts (accept message)
						//
						string messageBeginHead;
						// Codes below 100 are errors and block functions; 100 and above are
						// warnings. Example: "042" parses to 42 and is an error, "105" is a
						// warning. The code is also the suffix of the message attribute path, such
						// as ATB#EC_042.
						if (Int32.Parse(error.Attributes["code"].Value) < 100)
						{
							hasError = true;
							messageBeginHead = "{\\pard \\cf2 \\b Error " +
								error.Attributes["code"].Value + " :\\b0  \\par}";
						}
						else
						{
							messageBeginHead = "{\\pard \\cf1 \\b Warning " +
								error.Attributes["code"].Value + " :\\b0  \\par}";
						}

						errorMessage.AppendLine(messageBeginHead);
						errorMessage.AppendLine("{\\pard ");

						// Replace arg0, arg1...
						XmlNodeList nodeList = error.ChildNodes;
						// Each child node supplies one {n} argument. With two or three arguments
						// they are set in bold; with one they are not. Four or more children
						// append no message text.
						switch (nodeList.Count)
						{
							case 0:
								errorMessage.Append(messageAttribute.AsString());
								break;
							case 1:
								errorMessage.Append(string.Format(
									messageAttribute.AsString(),
									nodeList[0].Attributes["value"].Value)
									);
								break;
							case 2:
								errorMessage.Append(string.Format(
									messageAttribute.AsString(),
									"\\b " + nodeList[0].Attributes["value"].Value + " \\b0",
									"\\b " + nodeList[1].Attributes["value"].Value + " \\b0")
									);
								break;
							case 3:
								errorMessage.Append(string.Format(
									messageAttribute.AsString(),
									"\\b " + nodeList[0].Attributes["value"].Value + " \\b0",
									"\\b " + nodeList[1].Attributes["value"].Value + " \\b0",
									"\\b " + nodeList[2].Attributes["value"].Value + " \\b0")
									);
								break;
						}
						errorMessage.Append(" \\par}");
						errorMessage.AppendLine("{\\pard  \\par}");
					}

					errorMessage.Append("}");

				}
			}

			if (hasErrorOrWarningMessage)
			{
				path = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#ConsistencyErrorMessages|ATB#ConsistencyError";
				IAttribute consistencyError = this.extraDataParametersManager.GetAttribute(path);
				// The report is stored in the ConsistencyError attribute before the dialog is
				// shown.
				consistencyError.ChangeFromString(this, errorMessage.ToString());

				Form form = new Form();
				ErrorDialogPanel errorDialogPanel = new ErrorDialogPanel(errorMessage.ToString(), form);
				errorDialogPanel.Dock = DockStyle.Fill;
				form.Size = errorDialogPanel.Size;
				form.Controls.Add(errorDialogPanel);
				form.ShowDialog();
				form.Dispose();
			}

			if (hasError)
			{
				functionManager.ProhibitAllFunctions();
			}
			return (!hasError);
		}

		public bool IsPS3FDT()
		{
			// Without an informations manager this reports false without reading the attribute.
			if (this.kernel.InformationsManager == null)
			{
				return false;
			}
			else
			{
				return this.isPS3Fdt.AsBoolean();
			}
		}

		#region Specific attribute changed methods
		protected override void ReleaseDeviceView()
		{
			// Call the base
			base.ReleaseDeviceView();

			// Unlink from parameters tree
			this.Kernel.ServicesManager.ExecuteInternalService("DeviceView.TabsPanel.RemoveAttributeProvider", new object[] { this.parametersManager });

			// Releasing DeviceView
			this.guiManager.SetFunctionalProperty("UNREGISTER_CLIENT#" + this.deviceId,
													new object[] { this.ownerUI.UIOwnerId });
			this.guiManager.SetFunctionalProperty(OwnerUI, TOOLBAR_PANEL_ID, "REMOVE_TOOLBAR", this.deviceId + "Functions");
		}

		protected virtual void ReleaseIdentificationPanel()
		{
		}

		protected virtual void ReleaseCommandPanels()
		{
			// Command panels
			foreach (KeyValuePair<string, string> commandPanelFilePath in this.commandPanelFilePaths)
			{
				// Release runs in reverse order: secondary panels first, the main panel last.
				if (!commandPanelFilePath.Key.Equals(_MainCommandPanelGuiId))
				{
					this.guiManager.SetFunctionalProperty(
						OwnerUI,
						commandPanelFilePath.Key,
						_CommandPanelReleaseCommandFunctionalPropertyId,
						null);
				}
			}

			// Main command panel
			this.guiManager.SetFunctionalProperty(OwnerUI,
				_MainCommandPanelGuiId,
				_CommandPanelReleaseCommandFunctionalPropertyId,
				null);
		}

		protected override void LoadDataInLinkedBricks()
		{
			// Load Print Manager
			base.LoadDataInLinkedBricks();
			this.printManager.SetPrintableDataHierarchy(this.printableHierarchyFilePath);
		}

		/// <summary>
		/// Load data specific to models and dependencies
		/// </summary>
		protected override void LoadPMAndDE()
		{
			// Load order: model resources first, then the topology PM files from the context, then
			// the saved models data last.
			if (this.parametersManager != null)
			{
				// First load models files
				foreach (string modelFile in this.parametersManagerModelFiles)
				{
					this.parametersManager.LoadModelFromResource(this.deviceId, modelFile, null);
				}

				// Next include topology files
				this.parametersManager.LoadModelsFromFiles(null,topologyFiles.pmDataBuffers);
				topologyFiles.pmDataBuffers.Clear();
				// The topology buffers are dropped after loading. Both lists are null afterwards,
				// so this method can run only once per brick.
				topologyFiles.pmDataBuffers = null;

				// Include possible saved data
				XmlElement deviceData = this.SavedData;
				if (deviceData != null)
				{
					XmlNode savedSystemModelsData = deviceData.SelectSingleNode(_SavedDatasParametersManagerModelsDatasXPath);
					if (savedSystemModelsData != null)
					{
						this.parametersManager.LoadModelFromResource(null, savedSystemModelsData.OuterXml);
					}
				}
			}

			if (this.dependenciesEngine != null)
			{
				if (this.parametersManager != null)
				{
					// Link parameter mnager with dependency engine
					this.dependenciesEngine.RegisterAttributeProvider(this.parametersManager);
				}

				// Load dependencies files
				int size = this.topologyFiles.dependenciesFiles.Count;
				for (int index = 0; index < size; index++)
				{
					string de = this.topologyFiles.dependenciesFiles[index];
					// Topology dependency files are loaded before the brick's own dependencies
					// files.
					this.dependenciesEngine.LoadDependenciesFile(de, true);
				}
				foreach (string dependenciesEngineFile in dependenciesEngineFiles)
				{
					this.dependenciesEngine.LoadDependencies(this.deviceId, dependenciesEngineFile, true, null);
				}
				topologyFiles.dependenciesFiles.Clear();
				topologyFiles.dependenciesFiles = null;
			}

			this.LoadEnvironmentPM();
		}

		/// <summary>
		/// Runs at the end of LoadPMAndDE. The attributes cached here (isPS3Fdt, isDirectMode,
		/// editingMode and the status attributes) are null before that, and IsPS3FDT reads
		/// isPS3Fdt.
		/// </summary>
		private void LoadEnvironmentPM()
		{
			// read the environment file
			string path = kernel.GetFullAbsoluteDataPath(this, "Environment.PM.xml");
			this.ExtraDataParametersManager.LoadModelFromResource(this.deviceId, path, null);

			isPS3Fdt = this.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#IsPS3Fdt");
			isDirectMode = this.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#IsDirectMode");
			this.showHideIdentificationArea = this.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#ShowHideIdentificationArea");
			this.editingMode = this.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#EditingMode");
			editingMode.ValueChanged += OnEditingModeChanged;

			// Device and data set status attributes
			this.deviceStatus = this.extraDataParametersManager.GetAttribute(DEVICE_STATUS_PATH);
			this.dataSourceDevice = this.extraDataParametersManager.GetAttribute(DATA_SOURCE_DEVICE_PATH);
			this.dataSetState = this.extraDataParametersManager.GetAttribute(DATASET_STATE_PATH);
			// to be sur that device name is well updated
			GetRootDevice();

			// Link GUIsynchro to Scope Sync Attrib
			EnumAttribute<uint> synchronizedPMAttribute = (EnumAttribute<uint>)this.ExtraDataParametersManager.GetAttribute(_SynchronizedAttributeParametersManagerPath);
			synchronizedPMAttribute.ValueChanged += OnSynchronizationChanged;

			// Read user level attribute from PM, call UserLevelChanged on modification
			IAttribute userLevelPMAttribute;
			userLevelPMAttribute = this.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#ProjectInformation|PRM#UserInformation|ATB#UserLevel");
			userLevelPMAttribute.ValueChanged += userLevelAtt_ValueChanged;	// on each user level attribute change from PM, the event handler will send the corresponding user level to the kernel.
			userLevelAtt_ValueChanged(null, userLevelPMAttribute);             // to reload user level at DT load, by calling manually the event.
		}

		/// <summary>
		/// Maps the PM user level to the kernel level, and unknown strings fall back to observer.
		/// Only observer disables EditTopologyDialog; any other level enables it again. It is also
		/// called directly at load with a null sender.
		/// </summary>
		private void userLevelAtt_ValueChanged(object sender, IAttribute attribute)
		{
			string userLevelString = attribute.AsString();
			UserLevel UserLevelValue;
			switch (userLevelString)
			{
				case "observer":
					{
						UserLevelValue = UserLevel.APPLICATIVE_OBSERVER_ON_ACCESIT;
						this.functionManager.DisableFunctions(
							new string[] { "EditTopologyDialog" });
					}
					break;
				case "operator":
					{
						UserLevelValue = UserLevel.APPLICATIVE_OPERATOR;
					}
					break;
				case "maintenance":
					{
						UserLevelValue = UserLevel.APPLICATIVE_MAINTENANCE;
					}
					break;
				case "planningEngineer":
					{
						UserLevelValue = UserLevel.APPLICATIVE_ENGINEERING;
					}
					break;
				default:
					{
						UserLevelValue = UserLevel.APPLICATIVE_OBSERVER_ON_ACCESIT;
					}
					break;
			}
			if (UserLevelValue != UserLevel.APPLICATIVE_OBSERVER_ON_ACCESIT)
			{
				this.functionManager.EnableFunctions(new string[] { "EditTopologyDialog" });
			}
			kernel.UserLevel = UserLevelValue;
		}


		protected void RetrieveTopologyFiles()
		{
		}

		/// <summary>
		/// Actions when Start has been called
		/// </summary>
		public override void Start()
		{
			// Topology creation runs on the first Start only. OnPostLoadData covers data that
			// arrives after the brick has already started.
			bool brickAlreadyStarted = this.BrickIsAlreadyStarted;
			base.Start();

			if (!brickAlreadyStarted)
			{
				this.StartTopologyCreation();
			}
		}

		protected override void OnPostLoadData()
		{
			if (this.BrickIsAlreadyStarted && !this.isTopologyInitialized)
			{
				this.StartTopologyCreation();
			}

		}

		/// <summary>
		/// Rebuilds the saved topology. Current is copied into New, every Current attribute is
		/// blanked, UpdateTopology then sees each saved slot as a change and adds its device, and
		/// New is finally copied back into Current. Example: a saved slot whose DeviceModuleToLoad
		/// is "A" ends up as Current "" against New "A", so "A" is added.
		/// </summary>
		private void StartTopologyCreation()
		{
			/*
			 * Restores the last configured topology
			 */
			XmlElement deviceData = this.SavedData;
			if (deviceData != null  && !deviceData.Equals(string.Empty))
			{
				this.CopyConfigurationFromCurrentToNew();
				IConfiguration systemCurrentConfiguration = this.parametersManager.GetElement("MDL#Topology|CFG#System_Current") as IConfiguration;
				if (systemCurrentConfiguration != null)
				{
					// Reset all attributes for the Current configuration
					foreach (IConfiguration subConfiguration in systemCurrentConfiguration.GetSubConfigurations())
					{
						this.CleanCurrentConfiguration(subConfiguration);
					}
				}
				
				this.UpdateTopology();
				this.CopyConfigurationFromNewToCurrent();
			}

			// Device label used in the factory settings and macro configurations hierarchies
			string deviceLabelPath = ElementPath._CreatePathFromNodes(new string[]
			{
				this.ParametersManager.PMId,
				ElementPath._CreateNode("MDL", "Topology"),
				ElementPath._CreateNode("CFG", "DeviceIdentificationData"),
				ElementPath._CreateNode("ATB", "DeviceName")
			});
			// Both hierarchies label devices with the DeviceName attribute of the Topology model's
			// DeviceIdentificationData.
			FactorySettingsGroupHierarchyDeviceLabelId = deviceLabelPath;
			MacroConfigurationsGroupHierarchyDeviceLabelId = deviceLabelPath;
		}

		/// <summary>
		/// Init topology management
		/// </summary>
		private void CopyConfigurationFromCurrentToNew()
		{
			IModel topologyModel = this.parametersManager.GetModel("Topology");
			IConfiguration newConfiguration = this.GetTopologyConfiguration(topologyModel, "New");
			IConfiguration currentConfiguration = this.GetTopologyConfiguration(topologyModel, "Current");
			ModelCopier copier = new ModelCopier();
			copier.SourceKeyword = "Current";
			copier.DestinationKeyword = "New";
			copier.CopyConfiguration(currentConfiguration, newConfiguration);
		}

		/// <summary>
		/// Copy the New topology configuration in the Current. This is done
		/// at the end of a creation or update of topology
		/// </summary>
		private void CopyConfigurationFromNewToCurrent()
		{
			IModel topologyModel = this.parametersManager.GetModel("Topology");
			IConfiguration currentConfiguration = this.GetTopologyConfiguration(topologyModel, "Current");
			IConfiguration newConfiguration = this.GetTopologyConfiguration(topologyModel, "New");
			ModelCopier copier = new ModelCopier();
			copier.SourceKeyword = "New";
			copier.DestinationKeyword = "Current";
			copier.CopyConfiguration(newConfiguration, currentConfiguration);
		}

		/// <summary>
		/// Configuration names are "System_" plus the type, giving "System_Current", "System_New"
		/// and "System_Temp".
		/// </summary>
		private IConfiguration GetTopologyConfiguration(IModel topologyModel, string configurationType)
		{
			string configurationName = BuildSystemConfigurationName(configurationType);
			IConfiguration currentConfiguration = topologyModel.GetConfiguration(configurationName);
			return currentConfiguration;
		}

		protected override void RegisterToAttributesChanges()
		{
		}

		/// <summary>
		/// Builds the name of a system topology configuration
		/// </summary>
		/// <param name="configurationType"></param>
		/// <returns></returns>
		private string BuildSystemConfigurationName(string configurationType)
		{
			string systemConfigurationName = "System_" + configurationType;
			return systemConfigurationName;
		}



		/// <summary>
		/// Clean the current configuration.
		/// The activation step relies on the fact that all attributes in the 
		/// current configuration are the same than the ones in the new configuration.
		/// As such attribute modifications are evented and take in account with dependency atttributes.
		/// We need to reinitialize attribute to their default value for each new device.
		/// </summary>
		/// <param name="configuration"></param>
		private void CleanCurrentConfiguration(IConfiguration configuration)
		{
			// Reset attributes in current configuration
			foreach (IParameter parameter in configuration.GetParameters())
			{
				Dictionary<string, IExtendedAttribute> attributes = parameter.GetAttributes();
				if (attributes != null)
				{
					foreach (IExtendedAttribute attribute in attributes.Values)
					{
						// Each attribute is changed through ChangeFromString so the reset is
						// raised as a change event.
						attribute.ChangeFromString(this, "");
					}
				}
			}

			// reset specific selection attributes
			IAttribute deviceModuleToLoad = configuration.GetAttribute("DeviceModuleToLoad");
			// Both module lists are reset to "{}", the empty list, so every module in New counts
			// as added on the next diff.
			deviceModuleToLoad.ChangeFromString(this, "{}");
			IAttribute additionalModulesToLoad = configuration.GetAttribute("AdditionalModulesToLoad");
			additionalModulesToLoad.ChangeFromString(this, "{}");

            // Recursively do the job for others configurations
            foreach (IConfiguration subConfig in configuration.GetSubConfigurations())
			{
				this.CleanCurrentConfiguration(subConfig);
			}
		}

		/// <summary>
		/// Saves the topology and the data of the loaded modules
		/// </summary>
		/// <param name="deviceDataElement"></param>
		protected override void DoSave(XmlElement deviceDataElement)
		{
			// The Topology PM data is written once, ahead of the first device node, so nothing of
			// the topology is saved when no device is registered. After it come one node per
			// device and one AdditionalModuleData node per additional module, keyed by the FullId
			// that UpdateModulesFromSavedData reads back.
			XmlDocument document = deviceDataElement.OwnerDocument;
			bool firstElement = true;
			foreach (IDeviceBrick deviceBrick in this.loadedDeviceBricks.Values)
			{
				if (firstElement)
				{
					// Save PM data
					XmlElement pmDataNode = document.CreateElement(_ParametersManagerDataNodeName);
					pmDataNode.SetAttribute(_ParametersManagerDataVersionAttributeName,
						_ParametersManagerDataVersionAttributeDefaultValue);
					string pmData = this.parametersManager.SaveModelData("Topology");
					pmDataNode.InnerXml = pmData;
					deviceDataElement.AppendChild(pmDataNode);

					// Remove "supportedValues" attributes which are useless in the SGH
					XmlElement checkingRoot = deviceDataElement;
					{
						// The cleanup runs on the grandparent of deviceDataElement when that is an
						// element, so SupportedValues properties are removed from sibling data as
						// well. Otherwise it runs only within deviceDataElement.
						XmlNode tmp = deviceDataElement.ParentNode;
						if (tmp != null)
						{
							tmp = tmp.ParentNode;
							if (tmp != null)
							{
								XmlElement newRoot = tmp as XmlElement;
								if (newRoot != null)
								{
									checkingRoot = newRoot;
								}
							}
						}
					}
					foreach (XmlElement property in checkingRoot.SelectNodes(".//Prop[@valueId=\"SupportedValues\"]"))
					{
						property.ParentNode.RemoveChild(property);
					}

					firstElement = false;
				}

				XmlElement deviceDataNode = document.CreateElement(_DeviceDataNodeName);
				deviceDataElement.AppendChild(deviceDataNode);

				IModule deviceModule = (IModule)((DeviceBrick)deviceBrick).ArchitectureOwner;
				deviceDataNode.SetAttribute("deviceId", deviceModule.FullId);
				deviceModule.Save(deviceDataNode);
			}

			foreach(IAdditionalModule additionalModule in this.loadedAdditionalModules.Values)
			{
				XmlElement deviceDataNode = document.CreateElement("AdditionalModuleData");
				deviceDataElement.AppendChild(deviceDataNode);

				deviceDataNode.SetAttribute("additionalModuleId", additionalModule.FullId);
				additionalModule.Save(deviceDataNode);
			}

			// Saving marks the data set as unmodified.
			this.dataSetState.ChangeFrom(this, NO_DATASET_MODIFIED);
		}
		#endregion

		#region IDeviceBrick members

		public void RegisterDevice(IDeviceBrick newDevice)
		{
			// Keyed by DeviceId. A second device with the same id is ignored and the first stays
			// registered. The ids must match the full paths looked up in LinkDevices and
			// UpdateModulesFromSavedData.
			string deviceId = newDevice.DeviceId;
			if (!this.loadedDeviceBricks.ContainsKey(deviceId))
			{
				this.loadedDeviceBricks.Add(deviceId, newDevice);
			}
		}

		public void UnregisterDevice(IDeviceBrick deviceToUnregister)
		{
			// Get device id
			string deviceId = deviceToUnregister.DeviceId;

			// Set to null the sub devices and 
			IDeviceBrick parentDevice = deviceToUnregister.ParentDevice;
			// The parent's slot reference is cleared before the device leaves the registry.
			if (parentDevice != null)
			{
				parentDevice.SetSubDevice(null, deviceId, null);
			}
			this.loadedDeviceBricks.Remove(deviceId);
		}

		public void RegisterAdditionalModule(IAdditionalModule newModule)
		{
			// Same rule as for devices: keyed by AdditionalModuleId, and duplicates are ignored.
			string moduleId = newModule.AdditionalModuleId;
			if (!this.loadedAdditionalModules.ContainsKey(moduleId))
			{
				this.loadedAdditionalModules.Add(moduleId, newModule);
			}
		}

		public void UnregisterAdditionalModule(IAdditionalModule moduleToUnregister)
		{
			string moduleId = moduleToUnregister.AdditionalModuleId;
			IDeviceBrick device = moduleToUnregister.AssociatedDevice;
			if (device != null)
			{
				device.SetAdditionalModule(moduleId, null);
			}
			this.loadedAdditionalModules.Remove(moduleId);
		}

		#endregion

		#region Update Topology

		private delegate void UpdateTopologyDelegate();
		private void UpdateTopology(object obj)
		{
			this.UpdateTopology();
		}

		/// <summary>
		/// Called on topology creation.
		/// Then updates all modules but doesn't initialize them.
		/// </summary>
		public void UpdateTopology()
		{
			// Diffs the System_New topology configuration against System_Current, removes and
			// creates dynamic modules to match, then links and initializes the created ones.
			// Callers copy the target topology into New before the call and copy New into Current
			// after it. Copying New into Current first would leave nothing to diff.
			this.updateTopologyInProgress = true;

			if (!this.IsPS3FDT())
			{
				// during the execution we want to suspend some functions
				this.FunctionManager.DisableFunctions(new string[] { "Configuration" });
			}

			functionManager.EnableNotifications(false);

			#region Save Topology

			//This way it absolutly relies on the xml definition through 
			//            resources...The "shared parts between two different contexts" is directly in 
			//            the xml resource so a Serialize/Deserialize of the DocumentElement should not 
			//            break anything.The only thing is that I have to keep special module which have
			//            nothing to do with the original so the final serialized Document is kind of 
			//            the device instance serialized DocumentElement & ModuleData elements
			XmlDocument savedModulesData = null;
			XmlDocument tempFileModulesData = null;

			// During a standard/expert switch, module data is captured in memory before modules
			// are destroyed. The copy written by the previous switch is read back from a file in
			// the temp folder named after the system tag.
			string tag = string.Empty;
			// Save current Topology data to ensure knowing exactly current state
			if (ModeChangingBetweenStandardAndExpert)
			{
				// Save Current Modules Data, if not previously done
				if (kernel.StatesManager.FunctionCanBeLaunched(ArchitectureLayer.Architecture.States.Functions.ModulesData))
				{
					// The ModulesData condition is raised only around the save and lowered again
					// even when the save throws, because the catch only reports the error.
					kernel.StatesManager.ChangeCondition(ArchitectureLayer.Architecture.States.Conditions.ModulesData, true);
					try
					{
						if (kernel.StatesManager.WaitForState(ArchitectureLayer.Architecture.States.States.ModulesData))
						{
							savedModulesData = kernel.ModulesManager.SaveModulesData();
						}
					}
					catch (Exception)
					{
						kernel.ServicesManager.NotifyError(ErrorLevel.Error, "error while saving the data");
					}

					kernel.StatesManager.ChangeCondition(ArchitectureLayer.Architecture.States.Conditions.ModulesData, false);
				}

				// Save Modules Data to disk in %TEMP%
				string tempPath = Path.GetTempPath();
				tag = kernel.SystemTag;
				tempFilePath = Path.Combine(tempPath, tag);

				// Restore new modules data in new modules
				if (File.Exists(tempFilePath))
				{
					if (tempfileStream != null)
					{
						// The stream left open by the previous switch holds the file with
						// FileShare.None, so it has to be closed before Load can read the file.
						tempfileStream.Close();
					}

					tempFileModulesData = new XmlDocument();
					tempFileModulesData.XmlResolver = null;
					tempFileModulesData.Load(tempFilePath);
				}
			}

			#endregion

			#region Get modules to destroy/create

			// Update the VD topology
			IModel topologyModel = this.parametersManager.GetModel("Topology");

			// Obtain the configurations
			IConfiguration newConfiguration = topologyModel.GetConfiguration("System_New");
			// Both configurations must exist in the Topology model. Every New slot needs a Current
			// sub-configuration with the same slot id.
			IConfiguration controlConfiguration = topologyModel.GetConfiguration("System_Current");

			// Get the lists of devices to remove/add (devices contains their additional modules)
			Dictionary<string, string> modulesToRemove = new Dictionary<string, string>();
			Dictionary<string, string> modulesToAdd = new Dictionary<string, string>();

			foreach (IConfiguration subConfiguration in newConfiguration.GetSubConfigurations())
			{
				// Look for the matching control (i.e the corresponding previous context) for each main device
				// -> just a matter of finding the sub configuration that has the corresponding slot id
				IConfiguration controlSubConfiguration = controlConfiguration.GetSubConfiguration(_BuildSlotId(subConfiguration.Id) + "_Current");

				// Keys are full paths such as "DEV#Slot1$DEV#Slot2" or "DEV#Slot1|ADD#ModX".
				// Values are the module folder names, later combined with module.config and
				// module.context.
				AnalyzeConfigurations(string.Empty, controlSubConfiguration, subConfiguration, ref modulesToRemove, ref modulesToAdd);
			}
			// Listeners receive both dictionaries before anything is destroyed. The same pair is
			// sent again with AfterTopologyUpdate once the update is done.
			this.kernel.ServicesManager.ExecuteInternalService(
				"TopologyService",
				new object[] { TopologyServiceType.BeforeTopologyUpdate, modulesToRemove, modulesToAdd });

			// Create two document for changing dynamically the topology of the application
			List<string> toRemove = new List<string>();
			foreach (string moduleFullLoadingId in modulesToRemove.Keys)
			{
				toRemove.Add(moduleFullLoadingId);
			}
			string newModulesDocument = this.CreateModuleDocument(modulesToAdd);
			string newContextDocument = this.CreateContextDocument(modulesToAdd);
			// CreateModuleDocument returns null when nothing is added, so the kernel is called
			// only when at least one module is removed or added.
			bool needUpdate = (toRemove.Count > 0
			                   || newModulesDocument != null);
			if (needUpdate)
			{
				// Update dynamic topology
				this.kernel.ModulesManager.UpdateDynamicModules(toRemove, newModulesDocument, newContextDocument);
				// Disabled again after the kernel update, so notifications stay off until they are
				// re-enabled near the end of this method.
				functionManager.EnableNotifications(false);
			}

			#endregion

			#region Creation Process

			// Linking and initialization run only when modules were added. A pure removal goes
			// straight to post-initialization.
			if (newModulesDocument != null)
			{
				// Link the creation of a device to its slot (on the main device)
				foreach (IConfiguration subConfiguration in newConfiguration.GetSubConfigurations())
				{
					this.LinkDevices(string.Empty, subConfiguration, this, modulesToAdd);
				}

				// If we have to remove a device module then we must create it because
				// it may be defined in configurations after this static device
				{
					bool initializeDevice = true;
					// Four cases reach this point: first creation with no saved data, restoring
					// from saved data (SavedData is consumed and cleared), a standard/expert
					// switch, and a plain update from the edit dialog. Each case passes to
					// UpdateModulesFromSavedData whatever SavedData holds at that moment.
					if (this.SavedData == null && !this.isTopologyInitialized)
					{
						// First Topology Creation -> Initialize modules
						this.UpdateModulesFromSavedData(this.SavedData, modulesToAdd, initializeDevice);
					}
					else if (this.SavedData != null && !this.isTopologyInitialized)
					{
						// Restore Topology Data -> Initialize modules
						initializeDevice = true;
						
						// First Create the modules
						this.UpdateModulesFromSavedData(this.SavedData, modulesToAdd, initializeDevice);
						this.SavedData = null;
					}
					else if (this.ModeChangingBetweenStandardAndExpert)
					{
						// The root of the temp file holds the compressed modules data as inner
						// XML, so it is decompressed before loading. initializeDevice is false
						// here, so devices receive their data but InitializeDevice is not called
						// on this pass.
						if (tempFileModulesData != null)
						{
							// Create the device module & additional module instances
							//  but restore their data first
							string innerXml = tempFileModulesData.DocumentElement.InnerXml;
							XmlDocument xmlDocument = new XmlDocument() { InnerXml = CommonTools.IO.FilesManager.Decompress(innerXml) };
							this.kernel.ModulesManager.LoadModulesData(xmlDocument);
							initializeDevice = false;
							this.UpdateModulesFromSavedData(this.SavedData, modulesToAdd, initializeDevice);
							this.SavedData = null;
						}

						// Runs only if the in-memory save succeeded. It reloads that data,
						// initializes the devices, and then replaces the temp file with it.
						if (savedModulesData != null)
						{
							// Update modules Data
							//  Modules must be ready
							string innerXml = savedModulesData.DocumentElement.InnerXml;
							XmlDocument xmlDocument = new XmlDocument() { InnerXml = CommonTools.IO.FilesManager.Decompress(innerXml) };
							this.kernel.ModulesManager.LoadModulesData(xmlDocument);
							initializeDevice = true;
							this.UpdateModulesFromSavedData(this.SavedData, modulesToAdd, initializeDevice);
							this.SavedData = null;

							// Destroy temporary file used for saving modules Data
							if (File.Exists(tempFilePath))
							{
								if (tempfileStream != null)
								{
									tempfileStream.Close();
								}

								// The old file is closed and deleted, the fresh modules data is
								// written, and the file is reopened with FileShare.None. It stays
								// locked until the next switch closes the stream.
								File.Delete(tempFilePath);
							}

							// Save modules data on disk
							savedModulesData.Save(tempFilePath);

							// Lock modules data
							tempfileStream = new FileStream(tempFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);

						}
					}
					else
					{
						//Update topology
						initializeDevice = true;
						this.UpdateModulesFromSavedData(this.SavedData, modulesToAdd, initializeDevice);
					}
				}
			}
			#endregion




			this.functionManager.EnableNotifications(true);


			// Restore communications on dynamic modules
			this.kernel.ModulesManager.PostInitializeDynamicModules();


			

			// TopologyUpdated, and with it FdtDtmContextTopologyCreated, runs only once at least
			// one sub-device has been linked.
			if (this.subDevices.Count > 0)
			{
				this.TopologyUpdated();
			}

			// IsLoadingTranslations reports true only while Activate runs.
			this.m_isLoadingTranslations = true;

			// Force the activation of the languages
			this.languagesManager.Activate();
			this.m_isLoadingTranslations = false;

			if (this.isDirectMode != null)
			{
				this.isDirectMode.ChangeFrom(this, true);
			}

			if (this.TopologyApplied != null)
			{
				this.TopologyApplied();
			}

			// Switch Topology Created
			if (newModulesDocument != null)
			{
				// Set only when modules were added. A first call that only removes modules leaves
				// the topology uninitialized, so the next call still takes the first-creation or
				// restore branch.
				this.isTopologyInitialized = true;
			}

			this.kernel.ServicesManager.ExecuteInternalService(
				"TopologyService",
				new object[] { TopologyServiceType.AfterTopologyUpdate, modulesToRemove, modulesToAdd });

			this.kernel.NotifyArchitectureUpdated();
			this.updateTopologyInProgress = false;

			if (!this.IsPS3FDT())
			{
				this.FunctionManager.EnableFunctions(new string[] { "Configuration" });
			}

			// TopologyCreated is read here, after TopologyUpdated may have set it.
			guiManager.SetFunctionalProperty("DeviceViewPanel", "TopologyChanged", TopologyCreated);

			if (this.ModeChangingBetweenStandardAndExpert)
			{
				guiManager.SetFunctionalProperty("DeviceViewPanel", "RELOAD_COMMANDPANEL", "");
				// The switch flag is one-shot and is cleared once the command panel reload has
				// been requested.
				this.ModeChangingBetweenStandardAndExpert = false;
			}

			// Unlock device lang file
			if (kernel != null && kernel.FilesManager != null)
			{
				kernel.FilesManager.DisposeZipFile();
			}
		}

		/// <summary>
		/// Restores saved data into the modules listed in toAddList and initializes them. Keys of
		/// toAddList must be the same full paths used as keys of loadedDeviceBricks and
		/// loadedAdditionalModules; ids found in neither are skipped.
		/// </summary>
		private void UpdateModulesFromSavedData(XmlElement savedData, Dictionary<string, string> toAddList, bool initializeDevice)
		{
			Dictionary<string, XmlElement> savedModulesData = null;
			if ((savedData != null) && !savedData.IsEmpty)
			{
				savedModulesData = new Dictionary<string, XmlElement>();

				// First load in a dictionnary the ids of the saved modules (device modules + additional modules)
				foreach (XmlElement deviceDataNode in savedData.SelectNodes("./DeviceData/DeviceData"))
				{
					string deviceFullId = deviceDataNode.GetAttribute("deviceId");
					XmlNodeList moduleNodeList = deviceDataNode.GetElementsByTagName("ModuleData");
					// Dictionary.Add throws when two saved nodes share an id. Only the first
					// ModuleData element under each node is used.
					savedModulesData.Add(deviceFullId, (XmlElement)moduleNodeList[0]);
				}

				foreach (XmlElement deviceDataNode in savedData.SelectNodes("./DeviceData/AdditionalModuleData"))
				{
					string additionalModuleFullId = deviceDataNode.GetAttribute("additionalModuleId");
					XmlNodeList moduleNodeList = deviceDataNode.GetElementsByTagName("ModuleData");
					savedModulesData.Add(additionalModuleFullId, (XmlElement)moduleNodeList[0]);
				}
			}

			// For all new modules id
			foreach (string toAddModuleId in toAddList.Keys)
			{
				// If the module is a device module
				if (this.loadedDeviceBricks.ContainsKey(toAddModuleId))
				{
					IDeviceBrick deviceBrick = this.loadedDeviceBricks[toAddModuleId];

					// And if saved data is available for the device module
					if (savedModulesData != null)
					{
						IModule deviceModule = (IModule)((DeviceBrick)deviceBrick).ArchitectureOwner;
						string deviceId = deviceModule.FullId;

						// we restore data
						if (savedModulesData.ContainsKey(deviceId))
						{
							XmlElement moduleDataElement = savedModulesData[deviceId];
							deviceModule.LoadData(moduleDataElement);
						}
					}

					// second step of the creation process : initialize the device.
					if (initializeDevice)
					{
						// Devices are initialized only when initializeDevice is true, whereas
						// additional modules below are always initialized.
						deviceBrick.InitializeDevice(this);

						// We now specify the right protocol for the device. If we purely create the topology and we still have no protocol,
						// the atrributes will be hidden. When we will define the protocol we will also be sure they are correcly updated
						SetProtocol(deviceBrick);
					}
				}
				// Else if it is an additional module
				else if (this.loadedAdditionalModules.ContainsKey(toAddModuleId))
				{
					IAdditionalModule aModule = this.loadedAdditionalModules[toAddModuleId];

					// And if saved data is available for the additional module
					if (savedModulesData != null)
					{
						string aModuleId = aModule.FullId;

						// we restore data
						if (savedModulesData.ContainsKey(aModuleId))
						{
							XmlElement aModuleDataElement = savedModulesData[aModuleId];
							aModule.LoadData(aModuleDataElement);
						}
					}

					// second step of the creation process : initialize the module.
					aModule.InitializeModule();
				}
			}
		}

		/// <summary>
		/// When no working physical protocol is set, device services are left unchanged.
		/// </summary>
		private void SetProtocol(IDeviceBrick device)
		{

			string workingPhysicalProtocol = this.protocolsManager.GetWorkingPhysicalProtocol();
			this.protocolsManager.GetActiveProtocol();
			if (workingPhysicalProtocol != null)
			{
				device.UpdateDeviceServices(workingPhysicalProtocol);
			}
		}

		protected virtual void TopologyUpdated()
		{
			FdtDtmContextTopologyCreated();
		}

		/// <summary>
		/// Load device conversion module
		/// </summary>
		private delegate void LoadConversionModuleDelegate();
		private void LoadConversionModule(object obj)
		{
			this.LoadConversionModule();
		}

		/// <summary>
		/// Load device conversion module
		/// </summary>
		public void LoadConversionModule()
		{
			// Adds the conversion module without removing anything. UnloadConversionModule removes
			// it again by the same id.
			functionManager.EnableNotifications(false);

			// Create dynamic modules
			string newModulesDocument = this.CreateDeviceConversionModuleDocument();
			string newContextDocument = this.CreateDeviceConversionContextDocument();
			this.kernel.ModulesManager.UpdateDynamicModules((List<string>)null, newModulesDocument, newContextDocument);

			functionManager.EnableNotifications(true);
		}

		/// <summary>
		/// Unload device conversion module
		/// </summary>
		private delegate void UnloadConversionModuleDelegate();
		private void UnloadConversionModule(object obj)
		{
			this.UnloadConversionModule();
		}

		/// <summary>
		/// Unload device conversion module
		/// </summary>
		public void UnloadConversionModule()
		{
			functionManager.EnableNotifications(false);

			// Create two document for changing dynamically the topology of the application
			List<string> modulesToRemove = new List<string>();
			modulesToRemove.Add(_DEVICE_CONVERSION_MODULE_ID);
			this.kernel.ModulesManager.UpdateDynamicModules(modulesToRemove, null, null);

			functionManager.EnableNotifications(true);
		}

		private void OnIsPS3FdtStateChanged(object sender, IAttribute attribute)
		{
			this.functionManager.EnableNotifications(false);
			// Under PS3 FDT, Configuration, DeepIdentify, Observe and Connect are hidden. Nothing
			// is shown again when the value turns false.
			if (IsPS3FDT())
			{
				this.functionManager.HideFunctions(new string[] { "Configuration", "DeepIdentify", "Observe", "Connect" });
			}
			this.functionManager.EnableNotifications(true);
		}

		/// <summary>
		/// FdtDtmContextTopologyCreated
		/// </summary>
		protected void FdtDtmContextTopologyCreated()
		{
			// The body runs once. After TopologyCreated is true, later calls return at once, so
			// the handler subscriptions below are added only once.
			if (TopologyCreated)
			{
				return;
			}
			else
			{
				if (this.SubDevices.Count > 0)
				{
					this.TopologyCreated = true;
				}
				else
				{
					this.TopologyCreated = false;
				}
			}
			this.FunctionManager.EnableNotifications(false);

			this.FunctionManager.HideFunctions(new string[] 
			{
				"CreateTopologyDialog",
				"DeepIdentify",
				"IdentifyInformation"
			});
			this.FunctionManager.ShowFunctions(new string[] 
			{
				"SetFactorySettings",
				"SetMacroConfigurations",
				"EditTopologyDialog",
				"Oscilloscope",
				"SelectPrintableData"
			});

			if (!this.IsPS3FDT())
			{
				this.FunctionManager.ShowFunctions(new string[] 
				{
					"Connect"
				});
			}

			foreach (IDeviceBrick device in this.SubDevices.Values)
			{
				this.UpdateVisibilityOfFunctions(device, FdtDtmContextPhase.TopologyCreated);
			}

			SpecificFdtDtmcontextTopologyCreated();

			// Link GUIsynchro to Scope Sync Attrib
			this.ExtraDataParametersManager.GetAttribute(_SynchronizedAttributeParametersManagerPath).ValueChanged +=
				this.SwitchSynchronization;

			// Link synchronized state between DtmContext and MainDT
			IAttribute fdtSyncDtmAtt = this.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#FDTSynchronizedDTM");
			if (fdtSyncDtmAtt != null)
			{
				fdtSyncDtmAtt.ValueChanged += this.FDTCurrentSyncDtmChanged;
			}

			this.FunctionManager.EnableNotifications(true);
		}

		/// <summary>
		/// Shows or hides the functions of a device for the given phase
		/// </summary>
		/// <param name="brick"></param>
		/// <param name="phase"></param>
		private void UpdateVisibilityOfFunctions(IDeviceBrick brick, FdtDtmContextPhase phase)
		{
			// The service returns the functions to show at index 0 and the functions to hide at
			// index 1.
			object[] functionLists = brick.ExecuteSynchronousDeviceService("GetFunctionsIdToHideOrShow", new object[] { phase });

			this.FunctionManager.ShowFunctions((string[])functionLists[0]);
			this.FunctionManager.HideFunctions((string[])functionLists[1]);

			// if connected to the device we add this function
			if (phase == FdtDtmContextPhase.SwitchToConnectedMode)
			{
				this.FunctionManager.ShowFunctions(new string[] 
				{
					"RefreshConfiguration"
				});
			}
			// if disconnected we remove it
			if(phase == FdtDtmContextPhase.SwitchToDisconnectedMode)
			{
				this.FunctionManager.HideFunctions(new string[] 
				{
					"RefreshConfiguration"
				});
			}
			// to improve the specifity of PS3 dll and to clean the toolbar
			if (this.IsPS3FDT())
			{
				this.FunctionManager.HideFunctions(new string[] 
				{
					"Configuration"
				});
			}
		}

		/// <summary>
		/// Updates the functions states when the synchronization changes
		/// </summary>
		public void SwitchSynchronization(object sender, IAttribute synchronizedAttribute)
		{
			// The connected state enables Disconnect and disables Connect, and also swaps their
			// hidden state. Under PS3 FDT only the enabled state changes.
			if (synchronizedAttribute.AsString() == _SynchronizedAttributeEnumYesId)
			{
				foreach (IDeviceBrick device in this.SubDevices.Values)
				{
					UpdateVisibilityOfFunctions(device, FdtDtmContextPhase.SwitchToConnectedMode);
				}

				this.FunctionManager.ChangeFunctionState("SystemFunctions", "Connect", "Status.enabled", "false");
				this.FunctionManager.ChangeFunctionState("SystemFunctions", "Disconnect", "Status.enabled", "true");
				if (!this.IsPS3FDT())
				{
					this.FunctionManager.ChangeFunctionState("SystemFunctions", "Connect", "Status.hidden", "true");
					this.FunctionManager.ChangeFunctionState("SystemFunctions", "Disconnect", "Status.hidden", "false");
				}
				// dataSourceDevice holds 1 while synchronized and 0 otherwise.
				this.dataSourceDevice.ChangeFrom(this, VALID_MODIFIED);
			}
			else
			{
				foreach (IDeviceBrick device in this.SubDevices.Values)
				{
					device.ExecuteSynchronousDeviceService("GetFunctionsIdToHideOrShow", new object[] { FdtDtmContextPhase.SwitchToDisconnectedMode });
					UpdateVisibilityOfFunctions(device, FdtDtmContextPhase.SwitchToDisconnectedMode);
				}
				this.FunctionManager.ChangeFunctionState("SystemFunctions", "Connect", "Status.enabled", "true");
				this.FunctionManager.ChangeFunctionState("SystemFunctions", "Disconnect", "Status.enabled", "false");
				if (!this.IsPS3FDT())
				{
					this.FunctionManager.ChangeFunctionState("SystemFunctions", "Connect", "Status.hidden", "false");
					this.FunctionManager.ChangeFunctionState("SystemFunctions", "Disconnect", "Status.hidden", "true");
				}
				this.dataSourceDevice.ChangeFrom(this, NO_DATASET_MODIFIED);
			}

		}

		/// <summary>
		/// Enables or disables the Connect function depending on the synchronized DTM
		/// </summary>
		private void FDTCurrentSyncDtmChanged(object sender, IAttribute fdtCurrentSyncDtmAttrib)
		{
			// Connect is enabled when no DTM is synchronized or when the synchronized one is this
			// DTM, compared case-insensitively.
			string fdtCurrentSyncDtm = fdtCurrentSyncDtmAttrib.AsString();
			// if nobody is synchronized or if it's the dtmContext who is synchronized
			if (string.IsNullOrEmpty(fdtCurrentSyncDtm) || 
				fdtCurrentSyncDtm.Equals(this.kernel.InformationsManager.GetDtmId(), StringComparison.InvariantCultureIgnoreCase))
			{
				this.FunctionManager.ChangeFunctionState("SystemFunctions", "Connect", "Status.enabled", "true");
			}
			// if there is somebody it may be another DT context or the MainDt
			else
			{
				this.FunctionManager.ChangeFunctionState("SystemFunctions", "Connect", "Status.enabled", "false");
			}
		}

		private void SpecificFdtDtmcontextTopologyCreated()
		{
		}
		#endregion

		/// <summary>
		/// Gets the topology configuration from configuration files.
		/// </summary>
		/// <remarks>
		/// As the system device may be extended, it is up to standard/derived bricks
		/// to add their specific components (objects, additional modules and so on).
		/// </remarks>
		/// <returns></returns>
		public override string GetFactorySettings(IHierarchyDataProvidersCollector dataProvidersCollector)
		{
			// Writes the base hierarchy raw, or an empty root node when the base returns nothing,
			// then reads the result through a validating reader against the schema. Problems are
			// reported through the handler state's message.
			StringBuilder devicesHierarchyBuilder = new StringBuilder(_FactorySettingsHierarchyStringDefaultLength);
			XmlWriterSettings ws = new XmlWriterSettings();
			ws.Encoding = Encoding.UTF8;
			ws.Indent = true;
			ws.OmitXmlDeclaration = true;
			ws.ConformanceLevel = ConformanceLevel.Document;
			// The writer omits the XML declaration, so the returned string starts at the root
			// element.
			XmlWriter writer = XmlWriter.Create(devicesHierarchyBuilder, ws);

			string hierarchyXml = base.GetFactorySettings(dataProvidersCollector);

			// Begins creation of the devices hierarchy string
			if (string.IsNullOrEmpty(hierarchyXml))
			{
				MyGroupHierarchyBuilderTools.WriteDeviceGroupHierarchyRootNodeStart(
					MyFactorySettingsGroupHierarchyBuilderDataProvider, writer);
				MyGroupHierarchyBuilderTools.WriteDeviceGroupHierarchyRootNodeEnd(
					MyFactorySettingsGroupHierarchyBuilderDataProvider, writer);
			}
			else
			{
				writer.WriteRaw(hierarchyXml);
			}
			writer.Flush();
			writer.Close();

			#region XML validation of the returned document
			string[] schemaPaths = new string[] { 
				this.Kernel.GetFullAbsoluteDataPath(null, _FactorySettingsXsdPath)
			};
			ValidationEventHandlerState state = new ValidationEventHandlerState()
			{
				UserMessage = string.Format(CultureInfo.InvariantCulture,
					_ErrorMsgInvalidReturnedFactorySettingsXmlDocument,
					this.GetType().FullName,
					_FunctionNameGetFactorySettings,
					_FactorySettingsXsdPath)
			};

			XmlReaderSettings xmlReaderSettings = kernel.FilesManager.BuildXmlReaderSettings(
				schemaPaths[0], state.ValidationEventHandler);

			XmlReader xmlReader = XmlReader.Create(new StringReader(devicesHierarchyBuilder.ToString()), xmlReaderSettings);
			bool read = xmlReader.Read();
			// Reading through to the end is what runs the validation.
			while (read)
			{
				read = xmlReader.Read();
			}
			#endregion

			return devicesHierarchyBuilder.ToString();
		}

		public virtual void ApplyFactorySettings(string factorySettingsHierarchy)
		{
            // Null or empty input does nothing. Otherwise the synchronized flag is the current
            // state of the synchronized attribute.
            if(!string.IsNullOrEmpty(factorySettingsHierarchy))
            {
                EnumAttribute<uint> synchronizedPMAttribute = (EnumAttribute<uint>)this.ExtraDataParametersManager.GetAttribute(_SynchronizedAttributeParametersManagerPath);
                string synchronizedState = synchronizedPMAttribute.AsString();
                bool synchronized = false;
                if (synchronizedState == _SynchronizedAttributeEnumYesId)
                {
                    synchronized = true;
                }
                ApplyFactorySettings(synchronized, factorySettingsHierarchy);
            }
		}

		/// <summary>
		/// Gets the topology configuration from configuration files.
		/// </summary>
		/// <remarks>
		/// As the system device may be extended, it is up to standard/derived bricks
		/// to add their specific components (objects, additional modules and so on).
		/// </remarks>
		/// <returns></returns>
		public override string GetMacroConfigurations(IHierarchyDataProvidersCollector dataProvidersCollector)
		{
			// Same steps as GetFactorySettings, validated against the same schema file.
			StringBuilder devicesHierarchyBuilder = new StringBuilder(_MacroConfigurationsHierarchyStringDefaultLength);
			XmlWriterSettings ws = new XmlWriterSettings();
			ws.Encoding = Encoding.UTF8;
			ws.Indent = true;
			ws.OmitXmlDeclaration = true;
			ws.ConformanceLevel = ConformanceLevel.Document;
			XmlWriter writer = XmlWriter.Create(devicesHierarchyBuilder, ws);

			string hierarchyXml = base.GetMacroConfigurations(dataProvidersCollector);

			// Begins creation of the devices hierarchy string
			if (string.IsNullOrEmpty(hierarchyXml))
			{
				MyGroupHierarchyBuilderTools.WriteDeviceGroupHierarchyRootNodeStart(
					MyMacroConfigurationsGroupHierarchyBuilderDataProvider, writer);
				MyGroupHierarchyBuilderTools.WriteDeviceGroupHierarchyRootNodeEnd(
					MyMacroConfigurationsGroupHierarchyBuilderDataProvider, writer);
			}
			else
			{
				writer.WriteRaw(hierarchyXml);
			}
			writer.Flush();
			writer.Close();

			#region XML validation of the returned document
			string[] schemaPaths = new string[] { 
				this.Kernel.GetFullAbsoluteDataPath(null, _MacroConfigurationsXsdPath)
			};
			ValidationEventHandlerState state = new ValidationEventHandlerState()
			{
				UserMessage = string.Format(CultureInfo.InvariantCulture,
					_ErrorMsgInvalidReturnedMacroConfigurationsXmlDocument,
					this.GetType().FullName,
					_FunctionNameGetMacroConfigurations,
					_MacroConfigurationsXsdPath)
			};

			XmlReaderSettings xmlReaderSettings = kernel.FilesManager.BuildXmlReaderSettings(
				schemaPaths[0], state.ValidationEventHandler);

			XmlReader xmlReader = XmlReader.Create(new StringReader(devicesHierarchyBuilder.ToString()), xmlReaderSettings);
			bool read = xmlReader.Read();
			while (read)
			{
				read = xmlReader.Read();
			}
			#endregion

			return devicesHierarchyBuilder.ToString();
		}

		public virtual void ApplyMacroConfigurations(string macroConfigurationsHierarchy)
		{
			if (!string.IsNullOrEmpty(macroConfigurationsHierarchy))
			{
				EnumAttribute<uint> synchronizedPMAttribute = (EnumAttribute<uint>)this.ExtraDataParametersManager.GetAttribute(_SynchronizedAttributeParametersManagerPath);
				string synchronizedState = synchronizedPMAttribute.AsString();
				bool synchronized = false;
				if (synchronizedState == _SynchronizedAttributeEnumYesId)
				{
					synchronized = true;
				}
				ApplyMacroConfigurations(synchronized, macroConfigurationsHierarchy);
			}
		}

		#region Private methods

		/// <summary>
		/// Walks the New topology and attaches each newly added device to its parent slot and each
		/// newly added additional module to its device. A device missing from loadedDeviceBricks
		/// stops the walk for its whole subtree.
		/// </summary>
		private void LinkDevices(string parentPath, IConfiguration deviceConfig, IDeviceBrick parentDevice, Dictionary<string, string> toAddList)
		{
			// Build the path for the device configuration
			string configPath = _BuildDevicePath(parentPath, deviceConfig.Id);

			// Remove the device from the toAdd list
			string devicefullId = configPath;
			string slotId = _BuildSlotId(deviceConfig.Id);
			if (loadedDeviceBricks.ContainsKey(devicefullId))
			{
				IDeviceBrick deviceBrick = this.loadedDeviceBricks[devicefullId];

				// Once found, we set the device sub device of the parent device brick
				// NB : the device maybe has been found but not in the topology (Protocol missing or VE install problem)
				// So the device must not be set sub device of a parent device
				if (toAddList.ContainsKey(devicefullId))
				{
					parentDevice.SetSubDevice(slotId, devicefullId, deviceBrick);
				}

				// For each sub configuration
				foreach (IConfiguration subConfiguration in deviceConfig.GetSubConfigurations())
				{
					// Manages recursion for all slots on each device
					this.LinkDevices(configPath,
									  subConfiguration,
									  deviceBrick,
									  toAddList);
				}

				IAttribute additionalModulesAttribute = deviceConfig.GetAttribute("AdditionalModulesToLoad");
				// The cast requires AdditionalModulesToLoad to be a ListOfStringsAttribute.
				string[] additionalModulesIds = ((ListOfStringsAttribute)additionalModulesAttribute).Value.ToArray();
				foreach (string additionalModuleId in additionalModulesIds)
				{
					// Make path
					string additionalModuleFullId = _BuildAddModulePath(configPath, additionalModuleId);

					// Once found, we set the additional module to the device brick
					// NB : the module maybe has been found but not in the topology (Protocol missing or VE install problem)
					// So the additional module must not be linked to a device brick
					if (loadedAdditionalModules.ContainsKey(additionalModuleFullId) && toAddList.ContainsKey(additionalModuleFullId))
					{
						IAdditionalModule aModule = this.loadedAdditionalModules[additionalModuleFullId];
						deviceBrick.SetAdditionalModule(additionalModuleFullId, aModule);
					}
				}
			}
		}

		/// <summary>
		/// Convenience builder for path needed by dynamic topology
		/// </summary>
		/// <param name="configPath"></param>
		/// <param name="valueInCurrent"></param>
		/// <returns></returns>
		private static string _BuildAddModulePath(string configPath, string valueInCurrent)
		{
			// Example: ("DEV#Slot1", "ModX") gives "DEV#Slot1|ADD#ModX", the key used for
			// additional modules in the add/remove lists and in loadedAdditionalModules.
			return configPath + "|ADD#" + valueInCurrent;
		}

		/// <summary>
		/// Convenience builder for configuration path
		/// <path is used to identify each device to remove or to add at topology creation/update
		/// </summary>
		/// <param name="parentPath"></param>
		/// <param name="configName"></param>
		/// <returns></returns>
		private static string _BuildDevicePath(string parentPath, string configName)
		{
			// Example: ("", "Slot1_Current") gives "DEV#Slot1", and ("DEV#Slot1", "Slot2_New")
			// gives "DEV#Slot1$DEV#Slot2". The root is recognized only by an empty parentPath, and
			// only nested levels get the "$" separator.
			string separatorInsideTopology = "";
			if (parentPath == string.Empty)
			{
				// Remove root symbole '$', we are the root
				separatorInsideTopology = "$DEV#".Remove(0, 1);
			}
			else
			{
				// the $ root symbol is only set for the root
				separatorInsideTopology = "$DEV#";
			}
			return parentPath + separatorInsideTopology + _BuildSlotId(configName);
		}

		/// <summary>
		/// Convenience builder for slot identifier 
		/// <slot identifier is used to link a device module to its slot in the top down topology construction
		/// </summary>
		/// <param name="configName"></param>
		/// <returns></returns>
		private static string _BuildSlotId(string configName)
		{
			// Removes every occurrence of either suffix, so "Slot1_New" and "Slot1_Current" both
			// give "Slot1", while "_Temp" is kept. This is what lets paths built from Current
			// configurations in AnalyzeConfigurations match paths built from New configurations in
			// LinkDevices.
			return configName.Replace("_New", string.Empty).Replace("_Current", string.Empty);
		}

		/// <summary>
		/// Returns null for an empty list. Otherwise builds a Context element named after the
		/// kernel domain. Its children are the module.context roots of every entry, each with the
		/// dynamic module tag replaced by the module's full path. A read or parse failure is
		/// rethrown with the context path.
		/// </summary>
		private string CreateContextDocument(ICollection<KeyValuePair<string, string>> modulesList)
		{
			string res = null;

			if (modulesList.Count > 0)
			{
				XmlDocument doc = new XmlDocument();
				XmlElement element = doc.CreateElement("Context");
				doc.AppendChild(element);
				element.SetAttribute("name", this.kernel.DomainId);
				string innerXml = element.InnerXml;

				foreach (KeyValuePair<string, string> entry in modulesList)
				{
					string contextPath = kernel.GetFullAbsoluteDataPath(null, Path.Combine(entry.Value, "module.context"));
					try
					{
						string tmp = null;
						if (kernel != null)
						{
							tmp = kernel.FilesManager.BuildStringReader(contextPath);
						}

						tmp = tmp.Replace(_ModuleIdDynamicTag, entry.Key);
						XmlDocument moduleContext = new XmlDocument();
						moduleContext.LoadXml(tmp);
						innerXml += moduleContext.DocumentElement.OuterXml;
					}
					catch (Exception e)
					{
						throw new Exception(string.Format(CultureInfo.InvariantCulture, "Module.context ({0})not loadable", contextPath), e);
					}
				}
				element.InnerXml = innerXml;
				res = doc.InnerXml;
			}
			return res;
		}

		/// <summary>
		/// Returns null for an empty list. For each entry it adds one Module element (id is the
		/// full path, module.config lies under the entry's folder) and one copy of
		/// DynamicLinksTemplate.txt with the module tag replaced. The copies are joined as raw
		/// text, so the template must be a well-formed XML fragment. Example: entries "DEV#A" and
		/// "DEV#B" give two Module elements and two link copies.
		/// </summary>
		private string CreateModuleDocument(ICollection<KeyValuePair<string, string>> modulesList)
		{
			string res = null;

			if (modulesList.Count > 0)
			{
				XmlDocument doc = new XmlDocument();
				XmlNode node = doc.CreateNode(XmlNodeType.XmlDeclaration, null, null);
				doc.AppendChild(node);

				XmlElement dynamicTopologyElement = doc.CreateElement("DynamicTopology");
				doc.AppendChild(dynamicTopologyElement);

				XmlElement modulesElement = doc.CreateElement("Modules");
				dynamicTopologyElement.AppendChild(modulesElement);

				XmlElement linksElement = doc.CreateElement("Links");
				dynamicTopologyElement.AppendChild(linksElement);

				string linkTemplate = null;
				if (kernel != null)
				{
					linkTemplate = kernel.FilesManager.BuildStringReader(
						this.kernel.GetFullAbsoluteDataPath(this, "DynamicLinksTemplate.txt"));
				}

				string innerXml = "";
				foreach (KeyValuePair<string, string> entry in modulesList)
				{
					string moduleName = entry.Key;
					string linkOfThisModule = linkTemplate.Replace(_ModuleIdDynamicTag, moduleName);
					innerXml += linkOfThisModule;

					// Create the Module tag
					XmlElement moduleElement = doc.CreateElement("Module");
					moduleElement.SetAttribute("id", moduleName);
					moduleElement.SetAttribute("module.config",
						Path.Combine(entry.Value, "module.config"));
					modulesElement.AppendChild(moduleElement);
				}

				linksElement.InnerXml = innerXml;
				res = doc.InnerXml;
			}

			return res;
		}

		/// <summary>
		/// Fixed document for the conversion module. Its parameters manager port is linked to the
		/// port that SystemDeviceModule consumes under the name DeviceConversionPMPort, the name on
		/// the deviceConversionPMPort field.
		/// </summary>
		private string CreateDeviceConversionModuleDocument()
		{
			XmlDocument doc = new XmlDocument();

			XmlNode node = doc.CreateNode(XmlNodeType.XmlDeclaration, null, null);
			doc.AppendChild(node);

			XmlElement dynamicTopologyElement = doc.CreateElement("DynamicTopology");
			doc.AppendChild(dynamicTopologyElement);

			XmlElement modulesElement = doc.CreateElement("Modules");
			dynamicTopologyElement.AppendChild(modulesElement);

			XmlElement linksElement = doc.CreateElement("Links");
			dynamicTopologyElement.AppendChild(linksElement);

			string moduleId = _DEVICE_CONVERSION_MODULE_ID;
			string moduleConfigFile = "data\\DeviceConversionModule\\DeviceConversionModule.config";
			XmlElement moduleXmlElement = doc.CreateElement("Module");
			moduleXmlElement.SetAttribute("id", moduleId);
			moduleXmlElement.SetAttribute("module.config", moduleConfigFile);
			modulesElement.AppendChild(moduleXmlElement);

			XmlElement linkElement = doc.CreateElement("Link");
			XmlElement portProvidedElement = doc.CreateElement("ProvidedPort");
			portProvidedElement.SetAttribute("ownerId", moduleId);
			portProvidedElement.SetAttribute("functionalPortId",
				_DEVICE_CONVERSION_MODULE_ID + ".ParametersManager.0");
			linkElement.AppendChild(portProvidedElement);
			XmlElement portConsumedElement = doc.CreateElement("ConsumedPort");
			portConsumedElement.SetAttribute("ownerId",
				"SystemDeviceModule");
			portConsumedElement.SetAttribute("functionalPortId",
				"SystemDeviceModule" + ".DeviceConversionPMPort.0");
			linkElement.AppendChild(portConsumedElement);

			linksElement.AppendChild(linkElement);

			return doc.InnerXml;
		}

		private string CreateDeviceConversionContextDocument()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement element = doc.CreateElement("Context");
			doc.AppendChild(element);
			element.SetAttribute("name", this.kernel.DomainId);
			string innerXml = element.InnerXml;

			string contextPath = kernel.GetFullAbsoluteDataPath(null, "data\\DeviceConversionModule\\DeviceConversionModule.context");
			try
			{
				string tmp = null;
				if (kernel != null)
				{
					tmp = kernel.FilesManager.BuildStringReader(contextPath);
				}

				XmlDocument moduleContext = new XmlDocument();
				moduleContext.LoadXml(tmp);
				innerXml += moduleContext.DocumentElement.OuterXml;
			}
			catch (Exception e)
			{
				throw new Exception(string.Format(CultureInfo.InvariantCulture, "Module.context ({0})not loadable", contextPath), e);
			}

			element.InnerXml = innerXml;

			return doc.InnerXml;
		}

		/// <summary>
		/// Compares a Current slot with its New counterpart and recurses over the
		/// sub-configurations of Current. Sub-slots that exist only in New are never visited.
		/// </summary>
		private void AnalyzeConfigurations(string parentPath,
			IConfiguration currentConfig,
			IConfiguration newConfig,
			ref Dictionary<string, string> toRemove,
			ref Dictionary<string, string> toAdd)
		{
			// Build the path for the device configuration
			string configPath = _BuildDevicePath(parentPath, currentConfig.Id);

			this.AnalyzeDeviceModuleToLoadAttributes(configPath, currentConfig, newConfig, ref toRemove, ref toAdd);
			this.AnalyzeAdditionalModulesToLoadAttributes(configPath, currentConfig, newConfig, ref toRemove, ref toAdd);

			// For each sub configuration
			foreach (IConfiguration subCurrentConfig in currentConfig.GetSubConfigurations())
			{
				// Every Current sub-configuration needs a New sub-configuration with the same slot
				// id and the "_New" suffix.
				IConfiguration subNewConfig = newConfig.GetSubConfiguration(_BuildSlotId(subCurrentConfig.Id) + "_New");

				// Manages recursion for all slots on each device
				this.AnalyzeConfigurations(configPath,
					subCurrentConfig,
					subNewConfig,
					ref toRemove,
					ref toAdd);
			}
		}

		/// <summary>
		/// Only the first item of DeviceModuleToLoad is compared. Current "A" with New "B" gives
		/// remove(path, "A") and add(path, "B"). Current "" with New "B" gives only the add. Equal
		/// values give nothing. Dictionary.Add throws if the path is already present.
		/// </summary>
		private void AnalyzeDeviceModuleToLoadAttributes(string devicePath,
			IConfiguration currentConfig,
			IConfiguration newConfig,
			ref Dictionary<string, string> toRemove,
			ref Dictionary<string, string> toAdd)
		{
			ListOfStringsAttribute deviceModulesListOfStrings = (ListOfStringsAttribute)currentConfig.GetAttribute("DeviceModuleToLoad");
			string valueInCurrent = string.Empty;
			if (deviceModulesListOfStrings.Count > 0)
			{
				valueInCurrent = deviceModulesListOfStrings.GetItem(0);
			}
			ListOfStringsAttribute deviceModulesListOfStringsNew = (ListOfStringsAttribute)newConfig.GetAttribute("DeviceModuleToLoad");
			string valueInNew = string.Empty;
			if (deviceModulesListOfStringsNew.Count > 0)
			{
				valueInNew = deviceModulesListOfStringsNew.GetItem(0);
			}

			if (!valueInCurrent.Equals(valueInNew))
			{
				// Only manages "core" model of a deviceModule within Current topology
				if (!valueInCurrent.Equals(string.Empty))
				{
					toRemove.Add(devicePath, valueInCurrent);
				}
				if (!valueInNew.Equals(string.Empty))
				{
					toAdd.Add(devicePath, valueInNew);
				}
			}
		}

		/// <summary>
		/// This is a set difference per device: ids only in Current are removed, ids only in New
		/// are added, and ids in both stay loaded. Example: Current {X, Y} and New {Y, Z} remove X
		/// and add Z.
		/// </summary>
		private void AnalyzeAdditionalModulesToLoadAttributes(string devicePath,
																IConfiguration currentConfig,
																IConfiguration newConfig,
																ref Dictionary<string, string> toRemove,
																ref Dictionary<string, string> toAdd)
		{
			ListOfStringsAttribute additionalModulesInCurrent = currentConfig.GetAttribute("AdditionalModulesToLoad") as ListOfStringsAttribute;
			ListOfStringsAttribute additionalModulesInNew = newConfig.GetAttribute("AdditionalModulesToLoad") as ListOfStringsAttribute;

			// Current additional modules id
			foreach (string additionalModuleInCurrRef in additionalModulesInCurrent.Value)
			{
				if (!additionalModulesInNew.Contains(additionalModuleInCurrRef))
				{
					// Make path
					string additionalModuleFullId = _BuildAddModulePath(devicePath, additionalModuleInCurrRef);

					if (!toRemove.ContainsKey(additionalModuleFullId))
					{
						toRemove.Add(additionalModuleFullId, additionalModuleInCurrRef);
					}
				}
			}

			// New additional modules id
			foreach (string additionalModuleInNewRef in additionalModulesInNew.Value)
			{
				if (!additionalModulesInCurrent.Contains(additionalModuleInNewRef))
				{
					// Make path
					string additionalModuleFullId = _BuildAddModulePath(devicePath, additionalModuleInNewRef);

					if (!toAdd.ContainsKey(additionalModuleFullId))
					{
						toAdd.Add(additionalModuleFullId, additionalModuleInNewRef);
					}
				}
			}
		}
		#endregion
        /// <summary>
        /// Sets the current protocol identified by a protocol id and updates the device services
        /// </summary>
        /// <param name="protocolId"></param>
        /// <returns></returns>
		public bool SetWorkingProtocol(string protocolId)
		{
			// The active protocol attribute and CommunicationSet follow the protocol the manager
			// reports as active after the switch. A non-empty id sets both; an empty one clears
			// them.
			IAttribute setAvailableValue = this.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#CommunicationSet|ATB#value");
			IAttribute activeProtocolValue = this.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#Communication|PRM#ActiveProtocol|ATB#ActiveProtocolId");
			
            // set the communication and update the services to get the access
			bool ret = this.protocolsManager.SetWorkingPhysicalProtocol(protocolId);
			if (ret)
			{
				string trueProtocolId = this.protocolsManager.GetActiveProtocol();
                // The Active Protocol attribute is only updated when CommunicationSet is set to value true
                if (!string.IsNullOrEmpty(trueProtocolId))
                {
                    activeProtocolValue.ChangeFromString(this, trueProtocolId);
                    setAvailableValue.ChangeFrom(this, true);
                }
                else
                {
                    activeProtocolValue.ChangeFromString(this, "");
                    setAvailableValue.ChangeFrom(this, false);
                }
				ret = this.UpdateDeviceServices(protocolId);
				// if the update device service is not supported we will not be able to identify devices
				// then we consider the protocol can't be used
				if (!ret)
				{
					// A protocol that no device service accepts is cleared again.
					this.protocolsManager.SetWorkingPhysicalProtocol(null);
				}

				// Hide or show functions after communication set availability is know
                UpdateOnlineFunctions(setAvailableValue.AsBoolean());
            }
			return ret;
		}
		
        /// <summary>
        /// To show and hide functions related to online mode
        /// </summary>
        /// <param name="communciationSetState"></param>
        private void UpdateOnlineFunctions(bool communciationSetState)
        {
            if (communciationSetState)
            {
                this.FunctionManager.EnableFunctions(new string[] { "DeepIdentify", "IdentifyInformation" });
            }
            else
            {
                this.FunctionManager.DisableFunctions(new string[]
			                        	{
											"DeepIdentify", "IdentifyInformation",
			                        	});
            }
        }
        /// <summary>
        /// To update all devices from the architecture with new communication service : UpdateDeviceServices
        /// </summary>
        /// <param name="protocolId"></param>
        /// <returns></returns>
		public override bool UpdateDeviceServices(string protocolId)
		{
			// Uses the non-short-circuit |, so every device in the tree is updated even after one
			// succeeds. The result is true if any of them returned true.
			bool ret = this.deviceServicesManager.UpdateDeviceServices(protocolId);
			foreach (IDeviceBrick subDevice in this.SubDevices.Values)
			{
				ret = ret | this.UpdateDeviceServices(subDevice, protocolId);
			}
			return ret;
		}
        /// <summary>
        /// to update each device provider with new communication
        /// </summary>
        /// <param name="device"></param>
        /// <param name="protocolId"></param>
        /// <returns></returns>
		private bool UpdateDeviceServices(IDeviceBrick device, string protocolId)
		{
			// Same rule applied recursively down each branch.
			bool ret = device.UpdateDeviceServices(protocolId);

			foreach (IDeviceBrick subDevice in device.SubDevices.Values)
			{
				ret = ret | this.UpdateDeviceServices(subDevice, protocolId);
			}
			return ret;
		}
		/// <summary>
        /// To collect data of each device from the system device hierarchy and used in SelectPrintableData 
		/// </summary>
		/// <param name="device">a device</param>
		/// <param name="deviceDepth">current depth of the branch in the topology tree</param>
		private void GetTopologyDataToPrint(IDeviceBrick device, int deviceDepth)
		{
			// Depth 0 writes this brick's id. Deeper devices get 3 spaces per level and an id
			// padded or cut to 15 characters. Example: depth 2 with id "ABC" gives 6 spaces,
			// "ABC", then 12 spaces.
			if (deviceDepth == 0)
			{
				this.datasToPrintBuffer.AppendFormat("{0}", this.DeviceId);
			}
			else
			{
				string deviceId = device.DeviceId.PadRight(15);
				deviceId = deviceId.Substring(0, 15);
				this.datasToPrintBuffer.Append(' ', 3 * deviceDepth);
				this.datasToPrintBuffer.AppendFormat("{0} : slot {1}", deviceId, this.SlotId);
			}

			this.datasToPrintBuffer.AppendLine();

			deviceDepth++;
			foreach (IDeviceBrick subDevice in device.SubDevices.Values)
			{
				this.GetTopologyDataToPrint(subDevice, deviceDepth);
			}
		}
        /// <summary>
        /// To get data from the system device hierarchy and to use it in SelectPrintableData 
        /// </summary>
        /// <param name="title">Section title</param>
        /// <param name="dataSourceId">Kind of data source</param>
        /// <param name="representationId">Kind of representation</param>
        /// <param name="fitlers">Filters used to get the correct datas</param>
        /// <returns>Formatted data representation</returns>
		private string GetTopologyDataToPrint(string title, string dataSourceId, string representationId, Dictionary<string, string> fitlers)
		{
			// The buffer is shared by both overloads and is cleared on each call.
			this.datasToPrintBuffer.Length = 0;

			IConfiguration topologyConfiguration = null;
			IModel topologyModel = this.parametersManager.GetModel("Topology");

			// Access to system_current and system_temp if a current topology exist or not
			// whatever the way to make a topology the only thing needing to be checked is
			// the DeviceModuleToLoad of main configuration (the slot one) !!! 
			ListOfStringsAttribute mainDeviceModuleList = (ListOfStringsAttribute)topologyModel.GetConfiguration("System_Current").GetSubConfigurations()[0].GetAttribute("DeviceModuleToLoad");

			// Reads the first slot of System_Current. An empty module list there means no topology
			// has been applied yet, so System_Temp is printed instead.
			if (mainDeviceModuleList != null)
			{
				if (mainDeviceModuleList.Count > 0)
				{
					topologyConfiguration = this.GetTopologyConfiguration(topologyModel, "Current");
				}
				else
				{
					topologyConfiguration = this.GetTopologyConfiguration(topologyModel, "Temp");
				}
			}
			object[] results = this.ExecuteSynchronousDeviceService(
				_GetTopologyTableToPrintServiceId, new object[] { topologyConfiguration, title });

			if (results != null)
			{
				if (results.Length > 0)
				{
					// Validation of the xml return by the service
					XmlDocument checkDoc = new XmlDocument();
					checkDoc.XmlResolver = null;
					checkDoc.InnerXml = results[0] as string;
					bool docIsValid = false;
					// With a zipped data folder the result is accepted without schema validation.
					if (kernel != null && kernel.FilesManager.DataFolderZipped)
					{
						docIsValid = true;
					}
					else
					{
						checkDoc.Schemas.Add(null, base.Kernel.GetFullAbsoluteDataPath(null, _DataToPrintTopologyXmlFileSystemDeviceValidationSchemaName));
						XmlValidationState state = new XmlValidationState();
						checkDoc.Validate(state.ValidationEventHandler);
						docIsValid = state.IsValid;
					}
					if (docIsValid)
					{
						this.datasToPrintBuffer.Append(results[0]);
					}
					else
					{
						this.kernel.ServicesManager.NotifyError(
							ErrorLevel.Warning, "SystemGetTopologyTableToPrint service" +
							" returned an invalid xml (schema: " + _DataToPrintTopologyXmlFileSystemDeviceValidationSchemaName + ")");
					}
				}
			}
			return this.datasToPrintBuffer.ToString();
		}

		#region Edit topology

		/// <summary>
		/// Prepares topology edition. Creation and  Update are Handled.
		/// </summary>
		public void PrepareForEditTopology(bool creationModeActivated)
		{
			// In creation mode Temp is left as it is. In update mode Current is copied into Temp,
			// so editing starts from the applied topology.
			this.RetrieveTopologyConfigurations();

			if (!creationModeActivated)
			{
				// Update mode :
				// we copy the Current topology in the Temporary topology

				ModelCopier modelCopier = new ModelCopier();
				modelCopier.SourceKeyword = "Current";
				modelCopier.DestinationKeyword = "Temp";
				modelCopier.CopyConfiguration(this.topologyCurrentConfiguration, this.topologyTemporaryConfiguration);
			}
		}

		/// <summary>
		/// Order matters. Temp is copied into New, UpdateTopology diffs New against Current, and
		/// only then does New become Current.
		/// </summary>
		public void ApplyTopology(bool activated)
		{
			if (this.kernel.ServicesManager.SynchronousServiceRegistered("GetDevicesModulesToLoad"))
			{
				this.kernel.ServicesManager.ExecuteInternalService("GetDevicesModulesToLoad", new object[0]);
			}

			// Retrieve the topology configurations for reccurent and quick access.
			if (this.topologyTemporaryConfiguration == null
				&& this.topologyNewConfiguration == null)
			{
				// Cached configurations are fetched only when both Temp and New are missing.
				this.RetrieveTopologyConfigurations();
			}

			// 1. Copy the Temporary in New topology
			ModelCopier modelCopier = new ModelCopier();
			modelCopier.SourceKeyword = "Temp";
			modelCopier.DestinationKeyword = "New";
			modelCopier.CopyConfiguration(this.topologyTemporaryConfiguration, this.topologyNewConfiguration);

			// 2. Update the topology
			this.UpdateTopology();

			// 3. Copy the New in Current topology
			modelCopier.SourceKeyword = "New";
			modelCopier.DestinationKeyword = "Current";
			modelCopier.CopyConfiguration(this.topologyNewConfiguration, this.topologyCurrentConfiguration);

			// 4. Notify the parameter change and request a save
			kernel.ServicesManager.NotifyEvent("OnParameterChanged", "<OnParameterChanged />");
			// Requests an immediate save of the applied topology.
			kernel.ServicesManager.NotifyEvent("SaveRequest", "<SaveRequest saveNow=\"True\" />");
		}

		public bool IsTopologyInitialized
		{
			get
			{
				return this.isTopologyInitialized;
			}
		}

		private void OnSynchronizationChanged(object sender, IAttribute attribute)
		{
			// Keeps IsInSynchroMode in step with the synchronized attribute.
			if (((EnumAttribute<uint>)attribute).AsString() == _SynchronizedAttributeEnumYesId)
			{
				this.isInSynchroMode = true;
			}
			else
			{
				this.isInSynchroMode = false;
			}
		}

		public bool IsInSynchroMode
		{
			get
			{
				return this.isInSynchroMode;
			}
		}

		/// <summary>
		/// Retrieve accessors to topology configurations
		/// </summary>
		private void RetrieveTopologyConfigurations()
		{
			// Cached on the first call. The guard checks Current only, so all three configurations
			// are fetched together.
			if (this.topologyCurrentConfiguration == null)
			{
				IModel topologyModel = this.parametersManager.GetModel("Topology");
				this.topologyCurrentConfiguration = this.GetTopologyConfiguration(topologyModel, "Current");
				this.topologyTemporaryConfiguration = this.GetTopologyConfiguration(topologyModel, "Temp");
				this.topologyNewConfiguration = this.GetTopologyConfiguration(topologyModel, "New");
			}
		}
		#endregion

		#region Inner classes, properties
		/// <summary>
		/// The value is stored compressed. Every read decompresses it into a new XmlDocument, so
		/// edits to the returned element are lost unless it is assigned back. Each read also pays
		/// the decompression cost again.
		/// </summary>
		protected XmlElement SavedData
		{
			get
			{
				if (zippedSavedData != null)
				{
					return new XmlDocument() { InnerXml = CommonTools.IO.FilesManager.Decompress(zippedSavedData) }.DocumentElement;
				}
				return null;
			}
			set
			{
				// Only the OuterXml string is kept, so the document that owns the assigned element
				// is not retained. Assigning null clears the stored data.
				zippedSavedData = value != null ? CommonTools.IO.FilesManager.Compress(value.OuterXml) : null;
			}
		}

		public bool TopologyCreated
		{
			get
			{
				return topologyCreated;
			}
			set
			{
				topologyCreated = value;
			}
		}
		#endregion

		public override void NotifyDomainAdded(string addedRemoteDomainId, List<string> addedRemoteDomainInformationsList)
		{
			// The handler is attached before the value is set, so the ChangeFrom below can already
			// hide the PS3 functions. bool.Parse accepts only "true" or "false", in any case. A
			// missing value means not PS3, and the identification area is shown.
			if (addedRemoteDomainId == FDT_INFORMATION_DOMAIN_NAME)
			{
				this.isPS3Fdt.ValueChanged += this.OnIsPS3FdtStateChanged;
				string isPS3stringResponse = this.kernel.InformationsManager.GetDomainInformation(
					FDT_INFORMATION_DOMAIN_NAME, IS_PS3_FDT_INFORMATION_ID_NAME);

				if (!string.IsNullOrEmpty(isPS3stringResponse))
				{
					bool isPS3ResponseValue = bool.Parse(isPS3stringResponse);
					isPS3Fdt.ChangeFrom(this, isPS3ResponseValue);
				}
				else
				{
					isPS3Fdt.ChangeFrom(this, false);
				}

				string showHideIdentificationResponse = this.kernel.InformationsManager.GetDomainInformation(
					FDT_INFORMATION_DOMAIN_NAME, IS_SHOW_HIDE_IDENTIFICATION_INFORMATION_ID_NAME);
				if (!string.IsNullOrEmpty(showHideIdentificationResponse))
				{
					bool isPS3ResponseValue = bool.Parse(showHideIdentificationResponse);
					showHideIdentificationArea.ChangeFrom(this, isPS3ResponseValue);
				}
				else
				{
					showHideIdentificationArea.ChangeFrom(this, true);
				}
			}

			if (addedRemoteDomainId == CET_FRAME_INFORMATION_DOMAIN_NAME)
			{
				string stringResponse = this.kernel.InformationsManager.GetDomainInformation(
					CET_FRAME_INFORMATION_DOMAIN_NAME, TOOL_IDENTIFICATION_NAME_ID_NAME);

				ParseToolIdentification(stringResponse);
			}
		}

		/// <summary>
		/// Parses the ToolIdentification Information xml
		/// </summary>
		/// <param name="toolIdentificationArea">The xml of the information</param>
		private void ParseToolIdentification(string toolIdentificationArea)
		{
			// ReadToFollowing only moves forward, so Name, Version and CetLevel must appear in
			// that order. A missing one leaves the reader at the end and the ones after it are not
			// read. Missing or empty values are not written.
			if (!string.IsNullOrEmpty(toolIdentificationArea))
			{
				// Parse the returned xml
				XmlReader xml = global::Tools.Xml.Reading.CreateXmlReader(toolIdentificationArea, true, true, true, new string[0]);

				// Update the respective parameters in the MDL with the received name, version and cetLevel values
				UpdateToolIdentificationParameter(xml, "Name");
				UpdateToolIdentificationParameter(xml, "Version");
				UpdateToolIdentificationParameter(xml, "CetLevel");

				// Close the xml
				xml.Close();
			}
		}

		/// <summary>
		/// Updates the respective parameters in the MDL 
		/// with the received name, version and cetLevel values
		/// </summary>
		/// <param name="reader">The xml reader which reads the xml</param>
		/// <param name="name">The name of the element</param>
		private void UpdateToolIdentificationParameter(XmlReader reader, string name)
		{
			// Start reading
			reader.ReadToFollowing(name);

			// Read the value of the element
			string version = reader.GetAttribute("value");

			// Set the value of the respective parameter only if the string is not null or empty
			if (!string.IsNullOrEmpty(version))
			{
				this.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#FdtToolIdentification|ATB#" + name)
				                               .ChangeFrom(this, version);
			}
		}

		#region EditingMode management

		private const string _EDITING_MODE = "EDITING_MODE";
		
		/// <summary>
		/// EditingMode
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="attribute"></param>
		private void OnEditingModeChanged(object sender, IAttribute attribute)
		{
			// Entering edit mode sets the GUI property before restoring functions. Leaving it
			// suspends functions first.
			if (attribute.AsBoolean())
			{
				// We are in the edition mode because OnEditingModeChanged is called with true value
				this.guiManager.SetFunctionalProperty(_EDITING_MODE, true);

				//
				// Enable for all project types
				//
				this.functionManager.RestoreAllFunctions();
			}
			else
			{
				this.functionManager.SuspendAllFunctions();
				this.guiManager.SetFunctionalProperty(_EDITING_MODE, false);
			}
		}

		private bool userActionsSuspendedDuringTransfer;

		/// <summary>
		/// A false call restores functions only if the previous call suspended them, so an
		/// unmatched resume does nothing.
		/// </summary>
		public void ChangeUserActionsStateDuringTransfer(bool suspendState)
		{
			if (suspendState)
			{
				this.functionManager.SuspendAllFunctions();
				this.guiManager.ChangePanelEnableState("DeviceViewPanel", false);
			}
			else if (this.userActionsSuspendedDuringTransfer)
			{
				this.functionManager.RestoreAllFunctions();
				this.guiManager.ChangePanelEnableState("DeviceViewPanel", true);
			}
			this.userActionsSuspendedDuringTransfer = suspendState;
		}
		#endregion
		public void NotifyDomainInformationChanged(string domainId, string infoId, string newValue)
		{

		}

		public IArchitectureElement Owner
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Indicates if all translations have been loaded
		/// </summary>
		/// <remarks>
		/// Useful for libraries which perform actions when they are notified 
		/// of a translation update (this can occur before complete translation
		/// loading)
		/// </remarks>
		public bool IsLoadingTranslations
		{
			get
			{
				return this.m_isLoadingTranslations;
			}
		}

		public void NotifyAsynchronousServiceExecutionFinished(string serviceId, IServiceOwner owner, object[] result)
		{
		}

        protected override void LoadingData(XmlElement dataElement)
		{
			// Any loaded data marks the brick as loaded, which stops LoadPredefinedTopolgy.
			SavedData = dataElement;
            systemDeviceWasLoaded = true;
            base.LoadingData(dataElement);
		}

		/// <summary>
		/// Loads PredefinedTopology.DE.xml at most once, only when no saved data was loaded and the
		/// file exists, then applies it in creation mode.
		/// </summary>
		public void LoadPredefinedTopolgy()
		{
			if (!this.predefinedTopoLoaded)
			{
                if(!this.systemDeviceWasLoaded)
                {
				    string predefinedtopologyPath = this.kernel.GetFullAbsoluteDataPath(this, "PredefinedTopology.DE.xml");
				    if (File.Exists(predefinedtopologyPath))
				    {
					    this.predefinedTopoLoaded = true;
					    this.dependenciesEngine.LoadDependenciesFile(predefinedtopologyPath, true);
					    this.PrepareForEditTopology(true);
					    this.ApplyTopology(true);
				    }
                }
			}
		}
		public override void ReadAndUpdateParameter(IParameter parameter)
		{
			base.ReadAndUpdateParameter(parameter);

			// The synchronized attribute update runs on a new thread after the base read, and this
			// method returns without waiting for it.
			UpdateSynchronizedAttribute update = new UpdateSynchronizedAttribute(parameter, kernel, this);
			Thread readParam = new Thread(update.ExecuteReadParam);
			readParam.Name="SystemDeviceBrick.ReadAndUpdateParameter";
			readParam.Start();
		}
	}
}
