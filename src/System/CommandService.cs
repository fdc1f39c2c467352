/*
 * Runs a polled command state machine that reads shared data components (request states, command
 * flags, connection state and the local stop and forced inputs), calls named internal services
 * through the kernel's services manager and writes the outcome back into those same components.
 * The constructor creates every component, registers it in the component manager and hooks its XML
 * reader under one root configuration reader. BeforeRun sets up the default command tool,
 * publishes each component in the tool's command data dictionary, sets the wait time and loads the
 * optional XML configuration; it must come before any step, since the steps need the tool it
 * assigns. DoOneStep moves commandState through Initialized, Inactive, Active and Running, serves
 * pending requests in a fixed priority order, and then always runs the background service.
 * AfterRun sets wantQuit and keeps stepping until the state is Initialized or Inactive, and only
 * then unhooks and releases the components.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

using DeviceView.CommandPanel.Commands.Generic;
using DeviceView.CommandPanel.Commands.Generic.Component;
using DeviceView.CommandPanel.Panels.Generic;

using RENLAVO.SysDev.Architecture;

using Tools;
using Tools.Xml;

#endregion

namespace RENLAVO.SysDev.System
{
	/// <summary>
	/// Command service.
	/// </summary>
	[DefaultService(false)]
	public class CommandService : AsynchronousServiceLoop
	{
		#region Fields

		#region Service id

		/// <summary>
		/// The service identifier.
		/// </summary>
		public const string _ServiceId = "CommandSynchroService";

		#endregion

		#region Functions names

		/// <summary>
		/// The name of function "BeforeRun".
		/// </summary>
		protected const string _FunctionNameBeforeRun = "BeforeRun";

		/// <summary>
		/// The name of function "DoOneStep".
		/// </summary>
		protected const string _FunctionNameDoOneStep = "DoOneStep";

		/// <summary>
		/// The name of function "CheckServiceExecutionResult".
		/// </summary>
		protected const string _FunctionNameCheckServiceExecutionResult = "CheckServiceExecutionResult";

		private const string _FunctionNameLoadConfiguration = "LoadConfiguration";

		#endregion

		#region Parameters names

		private const string _ParameterNameConfigurationReader = "configurationReader";

		#endregion

		#region Commands state

		/// <summary>
		/// Command state ids.
		/// </summary>
		public enum CommandStateIds
		{
			/// <summary>
			/// Initialized.
			/// </summary>
			Initialized = 0,

			/// <summary>
			/// Inactive.
			/// </summary>
			Inactive,

			/// <summary>
			/// Active.
			/// </summary>
			Active,

			/// <summary>
			/// Running.
			/// </summary>
			Running
		}

		/// <summary>
		/// Starts at Initialized because that is the enum's zero value. Only DoOneStep assigns it,
		/// and the loop in AfterRun reads it to decide when shutdown may go on.
		/// </summary>
		private CommandStateIds commandState;

		#endregion

		#region Command request states

		/// <summary>
		/// The command request has failed.
		/// </summary>
		protected const int _CommandRequestStateError = -1;

		/// <summary>
		/// The command request is pending.
		/// </summary>
		protected const int _CommandRequestStatePending = 1;

		/// <summary>
		/// The command request has been executed.
		/// </summary>
		protected const int _CommandRequestStateExecuted = 2;

		/// <summary>
		/// No command request.
		/// </summary>
		protected const int _CommandRequestStateNull = 0;

		#endregion

		#region Loop state

		/// <summary>
		/// Indicates that the service loop is about to quit.
		/// </summary>
		protected bool wantQuit;

		#endregion

		#region Kernel

		/// <summary>
		/// Taken from the owning DeviceBrick in the constructor. Every component is built with it,
		/// and it supplies the services manager that runs the command services and receives error
		/// notifications.
		/// </summary>
		private IKernel kernel;

		#endregion

		#region Service argument ids

		/// <summary>
		/// Service arguments ids.
		/// </summary>
		public enum ServiceArgumentIds
		{
			/// <summary>
			/// The wait time is represented with a 32-bit signed integer
			/// value giving a number of milliseconds.
			/// Optional argument.
			/// </summary>
			WaitTime = 0,
		}

		#endregion

		#region Default values

		#region Wait time

		/// <summary>
		/// Wait time in milliseconds that BeforeRun passes to ChangeWaitTime when no argument is
		/// given or the argument cannot be unboxed as an int.
		/// </summary>
		private const int _DefaultWaitTime = 500;

		#endregion

		#region Default command tool

		/// <summary>
		/// The default command tool.
		/// </summary>
		private readonly DefaultCommandTool defaultCommandTool = new DefaultCommandTool();

		#endregion

		#endregion

		#region Error messages

		/// <summary>
		/// In the templates below, {0} takes the service type's full name and {1} the function
		/// name, and the text is formatted with the invariant culture, so it reads the same on
		/// every locale.
		/// </summary>
		private const string _ErrorMsgParameterCanNotBeNull = "{0}-{1} : parameter \"{2}\" can not be null.";

		private const string _ErrorMsgBadArgumentsCountForFunction = "{0}-{1} : Bad arguments count : found {2} and should be {3}.";

		private const string _ErrorMsgCanNotGetWaitTime = "{0}-{1} : can not get the wait time, default value \"{2}\" is used.";

		/// <summary>
		/// Used when arguments[0] is present but is not a boxed int; {2} shows the rejected value
		/// and {3} the default of 500 used in its place.
		/// </summary>
		private const string _ErrorMsgCanNotGetWaitTimeFromData = "{0}-{1} : can not get the wait time from the data \"{2}\", default value \"{3}\" is used.";

		private const string _ErrorMsgNoConfigurationReader = "{0}-{1} : no configuration reader has been provided. Use \"ConfigurationXmlReader\" accessor to provide one.";

		private const string _ErrorMsgNoCommandTool = "{0}-{1} : no command tool has been provided.";

		private const string _ErrorMsgNoServiceReturnedData = "{0}-{1} : service \"{2}\" has no return data.";

		/// <summary>
		/// {2} is the service id, {3} the expected type name (System.Boolean) and {4} the type
		/// actually found at the result index.
		/// </summary>
		private const string _ErrorMsgCanNotEvaluateServiceExecutionResult = "{0}-{1} : can not evaluate service \"{2}\" execution result : type \"{3}\" is expected, type \"{4}\" has been found.";

		#endregion

		#region Command tool

		/// <summary>
		/// Null until BeforeRun assigns the default tool. The Execute methods read its CommandData
		/// and ConfigurationXsdFilePath reads its path helper, so both rely on BeforeRun having run
		/// first.
		/// </summary>
		private ICommandTool commandTool;

		#endregion

		#region Components

		/// <summary>
		/// Holds every data component under its public id, so BeforeRun, AfterRun and the
		/// connected-state handler can initialize, enable, activate or release them all together.
		/// </summary>
		private readonly ComponentManager componentManager = new ComponentManager();

		#region SoMoveConnectedMode

		/// <summary>
		/// "SoMoveConnectedMode" component identifier.
		/// </summary>
		public const string _SoMoveConnectedModeComponentId = "SoMoveConnectedModeComponent";

		/// <summary>
		/// Gates the whole state machine: while it reads false the service stays in or returns to
		/// Initialized, and a true value moves it on to Inactive.
		/// </summary>
		private readonly EnumYesNoDataComponentDefault soMoveConnectedModeDataComponent;

		#endregion

		#region Connect-Disconnect

		#region ConnectDisconnectRequest

		/// <summary>
		/// "ConnectDisconnectRequest" component identifier.
		/// </summary>
		public const string _ConnectDisconnectRequestComponentId = "ConnectDisconnectRequestComponent";

		/// <summary>
		/// Holds one of the request-state constants. DoOneStep only acts when it equals Pending (1)
		/// and then replies with Executed (2) or Error (-1). Whether it means connect or disconnect
		/// is read from the two command flags.
		/// </summary>
		private readonly IntegerDataComponentDefault connectDisconnectRequestDataComponent;

		#endregion

		#region ConnectCommand

		/// <summary>
		/// "ConnectCommand" component identifier.
		/// </summary>
		public const string _ConnectCommandComponentId = "ConnectCommandComponent";

		/// <summary>
		/// Set to true by DoConnect after a successful connect. It is also the one component kept
		/// activated whatever the connected state is, so a connect can be requested while
		/// disconnected.
		/// </summary>
		private readonly BoolDataComponentDefault connectCommandDataComponent;

		#endregion

		#region DisconnectCommandAllowed

		/// <summary>
		/// "DisconnectCommandAllowed" component identifier.
		/// </summary>
		public const string _DisconnectCommandAllowedComponentId = "DisconnectCommandAllowedComponent";

		/// <summary>
		/// Set to true on every Active step and to false on every Running step, and cleared as soon
		/// as a run succeeds, so it follows whether the drive may be disconnected.
		/// </summary>
		private readonly BoolDataComponentDefault disconnectCommandAllowedDataComponent;

		#endregion

		#region DisconnectCommand

		/// <summary>
		/// "DisconnectCommand" component identifier.
		/// </summary>
		public const string _DisconnectCommandComponentId = "DisconnectCommandComponent";

		private readonly BoolDataComponentDefault disconnectCommandDataComponent;

		#endregion

		#region ConnectedState

		/// <summary>
		/// "ConnectedState" component identifier.
		/// </summary>
		public const string _ConnectedStateComponentId = "ConnectedStateComponent";

		/// <summary>
		/// Raises ValueChanged when the connection state flips. BeforeRun subscribes
		/// ConnectedStateChangedHandler to it, which activates or deactivates the components to
		/// match.
		/// </summary>
		private readonly BoolDataComponentDefault connectedStateDataComponent;

		#endregion

		#region NotConnectedState

		/// <summary>
		/// "NotConnectedState" component identifier.
		/// </summary>
		public const string _NotConnectedStateComponentId = "NotConnectedStateComponent";

		/// <summary>
		/// Always written as the inverse of connectedStateDataComponent, by DoConnect on success
		/// and by DoDisconnect.
		/// </summary>
		private readonly BoolDataComponentDefault notConnectedStateDataComponent;

		#endregion

		#endregion

		#region Run-Stop

		#region RunStopRequest

		/// <summary>
		/// "RunStopRequest" component identifier.
		/// </summary>
		public const string _RunStopRequestComponentId = "RunStopRequestComponent";

		/// <summary>
		/// Same request-state protocol as the connect-disconnect request; the run and stop flags
		/// select the meaning.
		/// </summary>
		private readonly IntegerDataComponentDefault runStopRequestDataComponent;

		#endregion

		#region RunCommand

		/// <summary>
		/// "RunCommand" component identifier.
		/// </summary>
		public const string _RunCommandComponentId = "RunCommandComponent";

		private readonly BoolDataComponentDefault runCommandDataComponent;

		#endregion

		#region StopCommand

		/// <summary>
		/// "StopCommand" component identifier.
		/// </summary>
		public const string _StopCommandComponentId = "StopCommandComponent";

		/// <summary>
		/// Forced to true on each Inactive step, so a disconnected device always reads as stopped,
		/// and set again by DoStop.
		/// </summary>
		private readonly BoolDataComponentDefault stopCommandDataComponent;

		#endregion

		#endregion

		#region Forward-Reverse

		#region ForwardReverseRequest

		/// <summary>
		/// "ForwardReverseRequest" component identifier.
		/// </summary>
		public const string _ForwardReverseRequestComponentId = "ForwardReverseRequestComponent";

		private readonly IntegerDataComponentDefault forwardReverseRequestDataComponent;

		#endregion

		#region ForwardCommand

		/// <summary>
		/// "ForwardCommand" component identifier.
		/// </summary>
		public const string _ForwardCommandComponentId = "ForwardCommandComponent";

		private readonly BoolDataComponentDefault forwardCommandDataComponent;

		#endregion

		#region ReverseCommand

		/// <summary>
		/// "ReverseCommand" component identifier.
		/// </summary>
		public const string _ReverseCommandComponentId = "ReverseCommandComponent";

		private readonly BoolDataComponentDefault reverseCommandDataComponent;

		#endregion

		#endregion

		#region Command value

		#region CommandValueRequest

		/// <summary>
		/// "CommandValueRequest" component identifier.
		/// </summary>
		public const string _CommandValueRequestComponentId = "CommandValueRequestComponent";

		/// <summary>
		/// Request-state slot for sending commandValueDataComponent. Only Active and Running steps
		/// serve it, and they do so through DoValue.
		/// </summary>
		private readonly IntegerDataComponentDefault commandValueRequestDataComponent;

		#endregion

		#region CommandValue

		/// <summary>
		/// "CommandValue" component identifier.
		/// </summary>
		public const string _CommandValueDataComponentId = "CommandValueComponent";

		/// <summary>
		/// Unsigned 16-bit value placed in the command data dictionary. The command value service
		/// receives it there; this class never reads it itself.
		/// </summary>
		private readonly UnsignedShortDataComponentDefault commandValueDataComponent;

		#endregion

		#endregion

		#region Reset

		#region ResetRequest

		/// <summary>
		/// "ResetRequest" component identifier.
		/// </summary>
		public const string _ResetRequestComponentId = "ResetRequestComponent";

		private readonly IntegerDataComponentDefault resetRequestDataComponent;

		#endregion

		#region ResetCommand

		/// <summary>
		/// "ResetCommand" component identifier.
		/// </summary>
		public const string _ResetCommandComponentId = "ResetCommandComponent";

		private readonly BoolDataComponentDefault resetCommandDataComponent;

		#endregion

		#endregion

		#region Local-Forced

		#region LocalStop

		/// <summary>
		/// "LocalStop" component identifier.
		/// </summary>
		public const string _LocalStopComponentId = "LocalStopComponent";

		/// <summary>
		/// In Running, a true value counts as forced, just as localForced does: it rejects requests
		/// and stops the drive, but it plays no part in Active.
		/// </summary>
		private readonly BoolDataComponentDefault localStopDataComponent;

		#endregion

		#region LocalForced

		/// <summary>
		/// "LocalForced" component identifier.
		/// </summary>
		public const string _LocalForcedComponentId = "LocalForcedComponent";

		/// <summary>
		/// Forces a fallback: in Running it makes the step stop the drive and return to Active, and
		/// in Active it makes the step disconnect and return to Inactive, so a forced input takes a
		/// running device down to disconnected within two steps.
		/// </summary>
		private readonly BoolDataComponentDefault localForcedDataComponent;

		#endregion

		#endregion

		#endregion

		#region Services ids

		#region Command services

		#region CommandBackgroundService

		/// <summary>
		/// Position in a service's returned array that CheckServiceExecutionResult reads as the
		/// boolean success flag.
		/// </summary>
		private const int _ServiceExecutionResultIndex = 0;

		/// <summary>
		/// Internal service run after the switch on every DoOneStep call, whatever the state. A
		/// false result makes the step force a stop.
		/// </summary>
		private const string _CommandBackgroundServiceId = "CommandBackgroundService";

		#endregion

		#region ConnectCommandService

		private const string _ConnectCommandServiceId = "ConnectCommandService";

		#endregion

		#region DisconnectCommandService

		private const string _DisconnectCommandServiceId = "DisconnectCommandService";

		#endregion

		#region RunCommandService

		private const string _RunCommandServiceId = "RunCommandService";

		#endregion

		#region StopCommandService

		private const string _StopCommandServiceId = "StopCommandService";

		#endregion

		#region ForwardCommandService

		private const string _ForwardCommandServiceId = "ForwardCommandService";

		#endregion

		#region ReverseCommandService

		private const string _ReverseCommandServiceId = "ReverseCommandService";

		#endregion

		#region ResetCommandService

		private const string _ResetCommandServiceId = "ResetCommandService";

		#endregion

		#region CommandValueService

		private const string _CommandValueServiceId = "CommandValueService";

		#endregion

		#endregion

		#endregion

		#region File names and file paths

		/// <summary>
		/// Relative path resolved through the command tool against the command panel owner's data
		/// folder in BeforeRun. If it resolves to null or empty, no configuration is loaded.
		/// </summary>
		private const string _ServiceConfigurationRelativeFilePath = @".\CommandServiceConfiguration.xml";

		#endregion

		#region Configuration file XSD path

		/// <summary>
		/// Relative schema path resolved by ConfigurationXsdFilePath. It is passed to the XML
		/// reader factory when the configuration file is opened.
		/// </summary>
		private const string _ServiceConfigurationXsdPath = @".\data\Schemas\DtmFmk\DeviceDomain\System\CommandServiceConfigurationSchema.xsd";

		#endregion

		#region Configuration node names

		#region Root node name

		/// <summary>
		/// The root node name in service configuration file.
		/// </summary>
		private const string _RootXmlNodeName = "CommandServiceConfiguration";

		#endregion

		#region Children nodes names

		/// <summary>
		/// Element names inside the root CommandServiceConfiguration element. The constructor gives
		/// each component's reader provider one of these names, so each element configures the
		/// matching component.
		/// </summary>
		private const string _SoMoveConnectedModeDataXmlNodeName = "SoMoveConnectedModeData";

		private const string _ConnectDisconnectRequestDataXmlNodeName = "ConnectDisconnectRequestData";

		private const string _ConnectCommandDataXmlNodeName = "ConnectCommandData";

		private const string _DisconnectCommandAllowedDataXmlNodeName = "DisconnectCommandAllowedData";

		private const string _DisconnectCommandDataXmlNodeName = "DisconnectCommandData";

		private const string _ConnectedStateDataXmlNodeName = "ConnectedStateData";

		private const string _NotConnectedStateDataXmlNodeName = "NotConnectedStateData";

		private const string _RunStopRequestDataXmlNodeName = "RunStopRequestData";

		private const string _RunCommandDataXmlNodeName = "RunCommandData";

		private const string _StopCommandDataXmlNodeName = "StopCommandData";

		private const string _ForwardReverseRequestDataXmlNodeName = "ForwardReverseRequestData";

		private const string _ForwardCommandDataXmlNodeName = "ForwardCommandData";

		private const string _ReverseCommandDataXmlNodeName = "ReverseCommandData";

		private const string _CommandValueRequestDataXmlNodeName = "CommandValueRequestData";

		private const string _CommandValueDataXmlNodeName = "CommandValueData";

		private const string _ResetRequestDataXmlNodeName = "ResetRequestData";

		private const string _ResetCommandDataXmlNodeName = "ResetCommandData";

		private const string _LocalStopDataXmlNodeName = "LocalStopData";

		private const string _LocalForcedDataXmlNodeName = "LocalForcedData";

		#endregion

		#endregion

		#endregion Fields

		#region Constructors

		#region Constructor

		/// <summary>
		/// Builds an instance of <see cref="CommandService"/> class.
		/// </summary>
		public CommandService(IDeviceBrick serviceOwner)
			: base(_ServiceId, serviceOwner)
		{
			// Explicit cast: an owner of any other IDeviceBrick type throws InvalidCastException
			// here, and a null owner fails on the next line when Kernel is read.
			DeviceBrick owner = (DeviceBrick)serviceOwner;
			kernel = owner.Kernel;

			// Every component gets the same kernel, which is read from the owner before any of
			// them is built.
			soMoveConnectedModeDataComponent = new EnumYesNoDataComponentDefault(kernel);

			connectDisconnectRequestDataComponent = new IntegerDataComponentDefault(kernel);
			connectCommandDataComponent = new BoolDataComponentDefault(kernel);
			disconnectCommandAllowedDataComponent = new BoolDataComponentDefault(kernel);
			disconnectCommandDataComponent = new BoolDataComponentDefault(kernel);
			connectedStateDataComponent = new BoolDataComponentDefault(kernel);
			notConnectedStateDataComponent = new BoolDataComponentDefault(kernel);

			runStopRequestDataComponent = new IntegerDataComponentDefault(kernel);
			runCommandDataComponent = new BoolDataComponentDefault(kernel);
			stopCommandDataComponent = new BoolDataComponentDefault(kernel);

			forwardReverseRequestDataComponent = new IntegerDataComponentDefault(kernel);
			forwardCommandDataComponent = new BoolDataComponentDefault(kernel);
			reverseCommandDataComponent = new BoolDataComponentDefault(kernel);

			commandValueRequestDataComponent = new IntegerDataComponentDefault(kernel);
			commandValueDataComponent = new UnsignedShortDataComponentDefault(kernel);

			resetRequestDataComponent = new IntegerDataComponentDefault(kernel);
			resetCommandDataComponent = new BoolDataComponentDefault(kernel);

			localStopDataComponent = new BoolDataComponentDefault(kernel);
			localForcedDataComponent = new BoolDataComponentDefault(kernel);


			// Registration ids are the public component-id constants. BeforeRun reuses the same
			// ids as keys in the command data dictionary, so both lookups name a component the
			// same way.
			componentManager.Add(_SoMoveConnectedModeComponentId, soMoveConnectedModeDataComponent);

			componentManager.Add(_ConnectDisconnectRequestComponentId, connectDisconnectRequestDataComponent);
			componentManager.Add(_ConnectCommandComponentId, connectCommandDataComponent);
			componentManager.Add(_DisconnectCommandAllowedComponentId, disconnectCommandAllowedDataComponent);
			componentManager.Add(_DisconnectCommandComponentId, disconnectCommandDataComponent);
			componentManager.Add(_ConnectedStateComponentId, connectedStateDataComponent);
			componentManager.Add(_NotConnectedStateComponentId, notConnectedStateDataComponent);

			componentManager.Add(_RunStopRequestComponentId, runStopRequestDataComponent);
			componentManager.Add(_RunCommandComponentId, runCommandDataComponent);
			componentManager.Add(_StopCommandComponentId, stopCommandDataComponent);

			componentManager.Add(_ForwardReverseRequestComponentId, forwardReverseRequestDataComponent);
			componentManager.Add(_ForwardCommandComponentId, forwardCommandDataComponent);
			componentManager.Add(_ReverseCommandComponentId, reverseCommandDataComponent);

			componentManager.Add(_CommandValueRequestComponentId, commandValueRequestDataComponent);
			componentManager.Add(_CommandValueDataComponentId, commandValueDataComponent);

			componentManager.Add(_ResetRequestComponentId, resetRequestDataComponent);
			componentManager.Add(_ResetCommandComponentId, resetCommandDataComponent);

			componentManager.Add(_LocalStopComponentId, localStopDataComponent);
			componentManager.Add(_LocalForcedComponentId, localForcedDataComponent);


			// Node names must be set before the providers are registered with the root reader
			// below, so that reading the configuration file can route each child element to its
			// component.
			soMoveConnectedModeDataComponent.RootXmlReaderProvider.NodeName = _SoMoveConnectedModeDataXmlNodeName;

			connectDisconnectRequestDataComponent.RootXmlReaderProvider.NodeName = _ConnectDisconnectRequestDataXmlNodeName;
			connectCommandDataComponent.RootXmlReaderProvider.NodeName = _ConnectCommandDataXmlNodeName;
			disconnectCommandAllowedDataComponent.RootXmlReaderProvider.NodeName = _DisconnectCommandAllowedDataXmlNodeName;
			disconnectCommandDataComponent.RootXmlReaderProvider.NodeName = _DisconnectCommandDataXmlNodeName;
			connectedStateDataComponent.RootXmlReaderProvider.NodeName = _ConnectedStateDataXmlNodeName;
			notConnectedStateDataComponent.RootXmlReaderProvider.NodeName = _NotConnectedStateDataXmlNodeName;

			runStopRequestDataComponent.RootXmlReaderProvider.NodeName = _RunStopRequestDataXmlNodeName;
			runCommandDataComponent.RootXmlReaderProvider.NodeName = _RunCommandDataXmlNodeName;
			stopCommandDataComponent.RootXmlReaderProvider.NodeName = _StopCommandDataXmlNodeName;

			forwardReverseRequestDataComponent.RootXmlReaderProvider.NodeName = _ForwardReverseRequestDataXmlNodeName;
			forwardCommandDataComponent.RootXmlReaderProvider.NodeName = _ForwardCommandDataXmlNodeName;
			reverseCommandDataComponent.RootXmlReaderProvider.NodeName = _ReverseCommandDataXmlNodeName;

			commandValueRequestDataComponent.RootXmlReaderProvider.NodeName = _CommandValueRequestDataXmlNodeName;
			commandValueDataComponent.RootXmlReaderProvider.NodeName = _CommandValueDataXmlNodeName;

			resetRequestDataComponent.RootXmlReaderProvider.NodeName = _ResetRequestDataXmlNodeName;
			resetCommandDataComponent.RootXmlReaderProvider.NodeName = _ResetCommandDataXmlNodeName;

			localStopDataComponent.RootXmlReaderProvider.NodeName = _LocalStopDataXmlNodeName;
			localForcedDataComponent.RootXmlReaderProvider.NodeName = _LocalForcedDataXmlNodeName;


			// rootXmlReader is a field initializer, so it already exists here even though it is
			// declared further down. After this, LoadConfiguration fills every component from one
			// read of the file.
			rootXmlReader.RegisterChildReader(soMoveConnectedModeDataComponent.RootXmlReaderProvider);

			rootXmlReader.RegisterChildReader(connectDisconnectRequestDataComponent.RootXmlReaderProvider);
			rootXmlReader.RegisterChildReader(connectCommandDataComponent.RootXmlReaderProvider);
			rootXmlReader.RegisterChildReader(disconnectCommandAllowedDataComponent.RootXmlReaderProvider);
			rootXmlReader.RegisterChildReader(disconnectCommandDataComponent.RootXmlReaderProvider);
			rootXmlReader.RegisterChildReader(connectedStateDataComponent.RootXmlReaderProvider);
			rootXmlReader.RegisterChildReader(notConnectedStateDataComponent.RootXmlReaderProvider);

			rootXmlReader.RegisterChildReader(runStopRequestDataComponent.RootXmlReaderProvider);
			rootXmlReader.RegisterChildReader(runCommandDataComponent.RootXmlReaderProvider);
			rootXmlReader.RegisterChildReader(stopCommandDataComponent.RootXmlReaderProvider);

			rootXmlReader.RegisterChildReader(forwardReverseRequestDataComponent.RootXmlReaderProvider);
			rootXmlReader.RegisterChildReader(forwardCommandDataComponent.RootXmlReaderProvider);
			rootXmlReader.RegisterChildReader(reverseCommandDataComponent.RootXmlReaderProvider);

			rootXmlReader.RegisterChildReader(commandValueRequestDataComponent.RootXmlReaderProvider);
			rootXmlReader.RegisterChildReader(commandValueDataComponent.RootXmlReaderProvider);

			rootXmlReader.RegisterChildReader(resetRequestDataComponent.RootXmlReaderProvider);
			rootXmlReader.RegisterChildReader(resetCommandDataComponent.RootXmlReaderProvider);

			rootXmlReader.RegisterChildReader(localStopDataComponent.RootXmlReaderProvider);
			rootXmlReader.RegisterChildReader(localForcedDataComponent.RootXmlReaderProvider);
		}

		#endregion

		#endregion

		#region Properties

		#region AdditionalXmlSchemas

		/// <summary>
		/// The configuration file XSD.
		/// </summary>
		protected virtual string ConfigurationXsdFilePath
		{
			get
			{
				string path = null;

				// Returns null until BeforeRun has assigned commandTool, so a LoadConfiguration
				// call made before that passes a null schema path to the reader factory.
				if (commandTool != null)
				{
					path = commandTool.GetFullAbsoluteDataPath(null, _ServiceConfigurationXsdPath);
				}

				return path;
			}
		}

		#endregion

		#region Run arguments

		#region RootXmlReader

		/// <summary>
		/// Expects a root element named CommandServiceConfiguration and delegates its children to
		/// the component reader providers registered in the constructor.
		/// </summary>
		private readonly CustomNodeReader rootXmlReader = new CustomNodeReader(_RootXmlNodeName);

		#endregion

		#endregion

		#endregion

		#region Methods

		#region AsynchronousServiceLoop overriding

		/// <remarks>
		/// Arguments :
		/// - arguments[0] : the optional idle loop waiting time in milliseconds (<see cref="int"/> type value, optional).
		/// </remarks>
		public override bool BeforeRun(params object[] arguments)
		{
			// Components are initialized before the tool is attached to the manager, before the
			// configuration is loaded and before they are enabled further down; that order
			// prepares each component before its data is read.
			componentManager.InitializeComponents();

			// The default tool is configured on every BeforeRun, so a restart after AfterRun
			// reuses the same tool with the current kernel and owner.
			defaultCommandTool.Kernel = kernel;
			defaultCommandTool.ArchitectureElementOwner = Owner as IArchitectureElement;

			// A fresh dictionary on each start; the components published into it below are what
			// every internal command service receives as its argument.
			defaultCommandTool.CommandData = new Dictionary<string, object>();

			ICommandTool tmpCommandTool = defaultCommandTool;

			if (tmpCommandTool != null)
			{
				// Assigning commandTool here is what lets the Execute methods and
				// ConfigurationXsdFilePath work; until then both depend on a null field.
				commandTool = tmpCommandTool;

				// Gives the component manager the same tool the services use, so components and
				// services share one CommandData dictionary.
				componentManager.Tool = tmpCommandTool;

				// Each component is published under its id only if that key is absent, so Add
				// cannot throw ArgumentException for a duplicate key.
				if (!tmpCommandTool.CommandData.ContainsKey(_SoMoveConnectedModeComponentId))
				{
					tmpCommandTool.CommandData.Add(_SoMoveConnectedModeComponentId, soMoveConnectedModeDataComponent);
				}

				if (!tmpCommandTool.CommandData.ContainsKey(_ConnectDisconnectRequestComponentId))
				{
					tmpCommandTool.CommandData.Add(_ConnectDisconnectRequestComponentId, connectDisconnectRequestDataComponent);
				}
				if (!tmpCommandTool.CommandData.ContainsKey(_ConnectedStateComponentId))
				{
					tmpCommandTool.CommandData.Add(_ConnectedStateComponentId, connectedStateDataComponent);
				}
				if (!tmpCommandTool.CommandData.ContainsKey(_NotConnectedStateComponentId))
				{
					tmpCommandTool.CommandData.Add(_NotConnectedStateComponentId, notConnectedStateDataComponent);
				}
				if (!tmpCommandTool.CommandData.ContainsKey(_ConnectCommandComponentId))
				{
					tmpCommandTool.CommandData.Add(_ConnectCommandComponentId, connectCommandDataComponent);
				}
				if (!tmpCommandTool.CommandData.ContainsKey(_DisconnectCommandAllowedComponentId))
				{
					tmpCommandTool.CommandData.Add(_DisconnectCommandAllowedComponentId, disconnectCommandAllowedDataComponent);
				}
				if (!tmpCommandTool.CommandData.ContainsKey(_DisconnectCommandComponentId))
				{
					tmpCommandTool.CommandData.Add(_DisconnectCommandComponentId, disconnectCommandDataComponent);
				}

				if (!tmpCommandTool.CommandData.ContainsKey(_RunStopRequestComponentId))
				{
					tmpCommandTool.CommandData.Add(_RunStopRequestComponentId, runStopRequestDataComponent);
				}
				if (!tmpCommandTool.CommandData.ContainsKey(_RunCommandComponentId))
				{
					tmpCommandTool.CommandData.Add(_RunCommandComponentId, runCommandDataComponent);
				}
				if (!tmpCommandTool.CommandData.ContainsKey(_StopCommandComponentId))
				{
					tmpCommandTool.CommandData.Add(_StopCommandComponentId, stopCommandDataComponent);
				}

				if (!tmpCommandTool.CommandData.ContainsKey(_ForwardReverseRequestComponentId))
				{
					tmpCommandTool.CommandData.Add(_ForwardReverseRequestComponentId, forwardReverseRequestDataComponent);
				}
				if (!tmpCommandTool.CommandData.ContainsKey(_ForwardCommandComponentId))
				{
					tmpCommandTool.CommandData.Add(_ForwardCommandComponentId, forwardCommandDataComponent);
				}
				if (!tmpCommandTool.CommandData.ContainsKey(_ReverseCommandComponentId))
				{
					tmpCommandTool.CommandData.Add(_ReverseCommandComponentId, reverseCommandDataComponent);
				}

				if (!tmpCommandTool.CommandData.ContainsKey(_CommandValueRequestComponentId))
				{
					tmpCommandTool.CommandData.Add(_CommandValueRequestComponentId, commandValueRequestDataComponent);
				}
				if (!tmpCommandTool.CommandData.ContainsKey(_CommandValueDataComponentId))
				{
					tmpCommandTool.CommandData.Add(_CommandValueDataComponentId, commandValueDataComponent);
				}

				if (!tmpCommandTool.CommandData.ContainsKey(_ResetRequestComponentId))
				{
					tmpCommandTool.CommandData.Add(_ResetRequestComponentId, resetRequestDataComponent);
				}
				if (!tmpCommandTool.CommandData.ContainsKey(_ResetCommandComponentId))
				{
					tmpCommandTool.CommandData.Add(_ResetCommandComponentId, resetCommandDataComponent);
				}

				if (!tmpCommandTool.CommandData.ContainsKey(_LocalStopComponentId))
				{
					tmpCommandTool.CommandData.Add(_LocalStopComponentId, localStopDataComponent);
				}
				if (!tmpCommandTool.CommandData.ContainsKey(_LocalForcedComponentId))
				{
					tmpCommandTool.CommandData.Add(_LocalForcedComponentId, localForcedDataComponent);
				}
			}
			else
			{
				string notificationMessage =
					String.Format(CultureInfo.InvariantCulture, _ErrorMsgNoCommandTool, GetType().FullName, _FunctionNameBeforeRun);

				if (kernel != null)
				{
					kernel.ServicesManager.NotifyError(ErrorLevel.Error, notificationMessage);
				}
			}

			// Only index WaitTime (0) is read; a null or empty argument array leaves waitTimeOwner
			// null and the default is applied below.
			object waitTimeOwner = (arguments != null && arguments.Length > (int)ServiceArgumentIds.WaitTime)
				? arguments[(int)ServiceArgumentIds.WaitTime]
				: null;

			if (waitTimeOwner != null)
			{
				try
				{
					// Unboxing needs an exact boxed int: a boxed long 500L or the string "500"
					// throws InvalidCastException and falls back to the default, while a boxed 250
					// sets 250 ms.
					int	waitTime = (int)waitTimeOwner;

					ChangeWaitTime(waitTime);
				}
				catch (InvalidCastException)
				{
					// The rejected value and the 500 ms default both appear in the message, so the
					// log shows what was replaced.
					string notificationMessage =
						String
						.Format(CultureInfo.InvariantCulture, _ErrorMsgCanNotGetWaitTimeFromData, GetType().FullName,
							_FunctionNameBeforeRun, waitTimeOwner, _DefaultWaitTime);

					if (kernel != null)
					{
						kernel.ServicesManager.NotifyError(ErrorLevel.Error, notificationMessage);
					}

					ChangeWaitTime(_DefaultWaitTime);
				}
			}
			else
			{
				// No argument given: the wait time is still set explicitly, so a value from an
				// earlier run never carries over.
				ChangeWaitTime(_DefaultWaitTime);
			}


			// Uses tmpCommandTool directly rather than commandTool; the resolved path points at
			// CommandServiceConfiguration.xml in the command panel owner's data area.
			string filePath = tmpCommandTool.GetFullAbsoluteDataPathFromCommandPanelOwner(_ServiceConfigurationRelativeFilePath);

			// With no file path, every component keeps whatever value InitializeComponents gave
			// it.
			if (!String.IsNullOrEmpty(filePath))
			{
				LoadConfiguration(filePath);
			}

			// Enabling happens after the configuration is loaded, so components start enabled with
			// their configured values.
			componentManager.EnabledComponents(true);

			// Activates the connect command on its own, since the other components are activated
			// only when the connected state turns true.
			connectCommandDataComponent.Activated = true;

			// Subscribed after the configuration load and the enabling, so the handler fires only
			// for later connected-state changes. AfterRun removes this subscription.
			connectedStateDataComponent.ValueChanged += ConnectedStateChangedHandler;

			// Cleared on each start because AfterRun sets it to true; without this, a restarted
			// service would disconnect on its first Active step.
			wantQuit = false;

			// Reports success exactly when a command tool was obtained.
			return tmpCommandTool != null;
		}

		/// <remarks>
		/// There are no arguments for this the function, thus none is expected.
		/// There are no return data for this function.
		/// </remarks>
		public override object[] AfterRun(bool interupted, params object[] arguments)
		{
			// Makes the Active and Running branches act as if a disconnect were pending: Running
			// stops and drops to Active, and Active disconnects and drops to Inactive.
			wantQuit = true;

			// Checked case by case, Running becomes Active in one step and Active becomes Inactive
			// in the next, forced or not, so this loop ends after at most two calls. Each call
			// also runs the background service.
			while (commandState != CommandStateIds.Initialized && commandState != CommandStateIds.Inactive)
			{
				DoOneStep();
			}

			// Unhooked before deactivation so that components changing state during shutdown do
			// not call back into the handler.
			connectedStateDataComponent.ValueChanged -= ConnectedStateChangedHandler;

			// Deactivate, then disable, then release: the reverse of the start-up order.
			componentManager.ActivateComponents(false);
			componentManager.EnabledComponents(false);
			componentManager.ReleaseComponents();

			return new object[] { };
		}

		#endregion

		#region AsynchronousRunner overriding

		protected override void DoOneStep()
		{
			// A copy is taken so the switch works on the state as it was when the step began, even
			// though branches assign commandState.
			CommandStateIds currentCommandState = commandState;

			switch (currentCommandState)
			{
				case CommandStateIds.Initialized:
					{
						// Waits here until soMoveConnectedModeDataComponent reads true; no request
						// is examined in this state.
						if (soMoveConnectedModeDataComponent.GetValue() == true)
						{
							commandState = CommandStateIds.Inactive;
						}
						break;
					}
				case CommandStateIds.Inactive:
					{
						// Holds the stop flag at true every Inactive step, so a disconnected
						// device always reports stopped.
						if (stopCommandDataComponent.GetValue() == false)
						{
							stopCommandDataComponent.SetValue(this, true);
						}

						// A false connected-mode value sends the service back to Initialized, but
						// the run, stop, reset, direction and value checks below still run in this
						// same step.
						if (soMoveConnectedModeDataComponent.GetValue() == false)
						{
							commandState = CommandStateIds.Initialized;
						}
						else
						{
							int connectDisconnectRequest = connectDisconnectRequestDataComponent.GetValue();

							// Connect requests are served only while connected mode is on;
							// otherwise the request stays pending until the service returns here.
							if (connectDisconnectRequest == _CommandRequestStatePending)
							{
								bool isConnectCommand = connectCommandDataComponent.GetValue();

								if (isConnectCommand == true)
								{
									// forceCommand false: on failure the connect flag is not
									// touched and the request is set to Error. On success the
									// state moves to Active before the request is set to Executed.
									if (DoConnect(false))
									{
										commandState = CommandStateIds.Active;

										connectDisconnectRequestDataComponent.SetValue(this, _CommandRequestStateExecuted);
									}
									else
									{
										connectDisconnectRequestDataComponent.SetValue(this, _CommandRequestStateError);
									}
								}
								else
								{
									// A disconnect request while already disconnected has nothing
									// to do and is reported Executed. A request with neither flag
									// set is reported Error.
									bool isDisconnectCommand = disconnectCommandDataComponent.GetValue();

									if (isDisconnectCommand == true)
									{
										connectDisconnectRequestDataComponent.SetValue(this, _CommandRequestStateExecuted);
									}
									else
									{
										connectDisconnectRequestDataComponent.SetValue(this, _CommandRequestStateError);
									}
								}
							}
						}

						// This chain runs independently of the connect chain above, so one
						// Inactive step can settle both a connect request and one of the requests
						// below.
						int runStopRequest = runStopRequestDataComponent.GetValue();

						if (runStopRequest == _CommandRequestStatePending)
						{
							bool isRunCommand = runCommandDataComponent.GetValue();

							// Run is refused while disconnected. A stop with the stop flag set is
							// also reported Error here, even though the flag was forced true
							// above.
							if (isRunCommand == true)
							{
								runStopRequestDataComponent.SetValue(this, _CommandRequestStateError);
							}
							else
							{
								bool isStopCommand = stopCommandDataComponent.GetValue();

								if (isStopCommand == true)
								{
									runStopRequestDataComponent.SetValue(this, _CommandRequestStateError);
								}
							}
						}
						else
						{
							// Run/stop, reset, forward/reverse and command value are checked in
							// that order, and only the first pending one is answered per step,
							// always with Error, since none can be served while disconnected.
							int resetRequest = resetRequestDataComponent.GetValue();

							if (resetRequest == _CommandRequestStatePending)
							{
								resetRequestDataComponent.SetValue(this, _CommandRequestStateError);
							}
							else
							{
								int forwardReverseRequest = forwardReverseRequestDataComponent.GetValue();

								if (forwardReverseRequest == _CommandRequestStatePending)
								{
									forwardReverseRequestDataComponent.SetValue(this, _CommandRequestStateError);
								}
								else
								{
									int commandValueRequest = commandValueRequestDataComponent.GetValue();

									if (commandValueRequest == _CommandRequestStatePending)
									{
										commandValueRequestDataComponent.SetValue(this, _CommandRequestStateError);
									}
								}
							}
						}

						break;
					}
				case CommandStateIds.Active:
					{
						// Re-asserted every step: while connected but not running, a disconnect is
						// allowed.
						if (disconnectCommandAllowedDataComponent.GetValue() == false)
						{
							disconnectCommandAllowedDataComponent.SetValue(this, true);
						}

						// In Active only localForced counts as forced; localStop is ignored until
						// the service is Running.
						bool isForced = localForcedDataComponent.GetValue();

						int connectDisconnectRequest = connectDisconnectRequestDataComponent.GetValue();
						// wantQuit turns this branch on even without a pending request, and that
						// is how AfterRun's loop disconnects.
						if (connectDisconnectRequest == _CommandRequestStatePending || wantQuit)
						{
							if (isForced == false)
							{
								bool isDisconnectCommand = disconnectCommandDataComponent.GetValue();

								// While quitting, the disconnect runs even if neither flag is set.
								// DoDisconnect(wantQuit) forces the connected-state components to
								// disconnected even when the service fails.
								if (isDisconnectCommand == true || wantQuit)
								{
									// The state becomes Inactive on success, or always while
									// quitting. The request is marked Executed only for a real
									// disconnect request, so a shutdown with no request leaves the
									// request component as it was.
									if (DoDisconnect(wantQuit) || wantQuit)
									{
										commandState = CommandStateIds.Inactive;

										if (isDisconnectCommand == true)
										{
											connectDisconnectRequestDataComponent.SetValue(this, _CommandRequestStateExecuted);
										}
									}
									else
									{
										connectDisconnectRequestDataComponent.SetValue(this, _CommandRequestStateError);
									}
								}
								else
								{
									// A connect request while already connected needs no work and
									// is reported Executed; a request with neither flag set is
									// reported Error.
									bool isConnectCommand = connectCommandDataComponent.GetValue();

									if (isConnectCommand == true)
									{
										connectDisconnectRequestDataComponent.SetValue(this, _CommandRequestStateExecuted);
									}
									else
									{
										connectDisconnectRequestDataComponent.SetValue(this, _CommandRequestStateError);
									}
								}
							}
							else
							{
								// A local forced input rejects connect and disconnect requests;
								// the forced block after the chain does the disconnect itself.
								connectDisconnectRequestDataComponent.SetValue(this, _CommandRequestStateError);
							}
						}
						else
						{
							// With no connection request pending, the rest is handled in priority
							// order: reset, then run/stop, then forward/reverse, then command
							// value, with at most one of them answered per step.
							int resetRequest = resetRequestDataComponent.GetValue();

							if (resetRequest == _CommandRequestStatePending)
							{
								if (isForced == false)
								{
									bool isResetCommand = resetCommandDataComponent.GetValue();

									if (isResetCommand == true)
									{
										if (DoReset(false))
										{
											resetRequestDataComponent.SetValue(this, _CommandRequestStateExecuted);
										}
										else
										{
											resetRequestDataComponent.SetValue(this, _CommandRequestStateError);
										}
									}
									else
									{
										resetRequestDataComponent.SetValue(this, _CommandRequestStateError);
									}
								}
								else
								{
									resetRequestDataComponent.SetValue(this, _CommandRequestStateError);
								}
							}
							else
							{
								int runStopRequest = runStopRequestDataComponent.GetValue();

								if (runStopRequest == _CommandRequestStatePending)
								{
									if (isForced == false)
									{
										bool isRunCommand = runCommandDataComponent.GetValue();

										if (isRunCommand == true)
										{
											// A successful run moves to Running and withdraws
											// disconnect permission at once, rather than waiting
											// for the next Running step to do it.
											if (DoRun(false))
											{
												commandState = CommandStateIds.Running;

												runStopRequestDataComponent.SetValue(this, _CommandRequestStateExecuted);

												if (disconnectCommandAllowedDataComponent.GetValue() == true)
												{
													disconnectCommandAllowedDataComponent.SetValue(this, false);
												}
											}
											else
											{
												runStopRequestDataComponent.SetValue(this, _CommandRequestStateError);
											}
										}
										else
										{
											// A stop request while already stopped is reported
											// Executed without calling the stop service.
											bool isStopCommand = stopCommandDataComponent.GetValue();

											if (isStopCommand == true)
											{
												runStopRequestDataComponent.SetValue(this, _CommandRequestStateExecuted);
											}
											else
											{
												runStopRequestDataComponent.SetValue(this, _CommandRequestStateError);
											}
										}
									}
									else
									{
										runStopRequestDataComponent.SetValue(this, _CommandRequestStateError);
									}
								}
								else
								{
									int forwardReverseRequest = forwardReverseRequestDataComponent.GetValue();

									if (forwardReverseRequest == _CommandRequestStatePending)
									{
										if (isForced == false)
										{
											bool isForwardCommand = forwardCommandDataComponent.GetValue();

											// Only the forward flag is read: when it is false the
											// reverse service is called, whatever the reverse flag
											// holds.
											if (isForwardCommand == true)
											{
												if (DoForward(false))
												{
													forwardReverseRequestDataComponent.SetValue(this, _CommandRequestStateExecuted);
												}
												else
												{
													forwardReverseRequestDataComponent.SetValue(this, _CommandRequestStateError);
												}
											}
											else
											{
												if (DoReverse(false))
												{
													forwardReverseRequestDataComponent.SetValue(this, _CommandRequestStateExecuted);
												}
												else
												{
													forwardReverseRequestDataComponent.SetValue(this, _CommandRequestStateError);
												}
											}
										}
										else
										{
											forwardReverseRequestDataComponent.SetValue(this, _CommandRequestStateError);
										}
									}
									else
									{
										// Reached only when no higher-priority request is pending;
										// DoValue does not touch any command flag, so only the
										// request state reports the outcome.
										int commandValueRequest = commandValueRequestDataComponent.GetValue();

										if (commandValueRequest == _CommandRequestStatePending)
										{
											if (isForced == false)
											{
												if (DoValue())
												{
													commandValueRequestDataComponent.SetValue(this, _CommandRequestStateExecuted);
												}
												else
												{
													commandValueRequestDataComponent.SetValue(this, _CommandRequestStateError);
												}
											}
											else
											{
												commandValueRequestDataComponent.SetValue(this, _CommandRequestStateError);
											}
										}
									}
								}
							}
						}

						// Runs after any request handling: a forced input disconnects with
						// forceCommand true, so connected state reads false even if the disconnect
						// service fails, and the state drops to Inactive.
						if (isForced == true)
						{
							DoDisconnect(true);

							commandState = CommandStateIds.Inactive;
						}

						break;
					}
				case CommandStateIds.Running:
					{
						// Re-asserted every Running step: a disconnect is not allowed while
						// running.
						if (disconnectCommandAllowedDataComponent.GetValue() == true)
						{
							disconnectCommandAllowedDataComponent.SetValue(this, false);
						}

						// In Running either localStop or localForced counts as forced; with only
						// localStop the drive stops and stays connected in Active.
						bool isForced = localStopDataComponent.GetValue() || localForcedDataComponent.GetValue();

						int connectDisconnectRequest = connectDisconnectRequestDataComponent.GetValue();
						// On success the request is left pending on purpose: this step only stops
						// the drive and moves to Active, and the next Active step sees the
						// still-pending request and does the disconnect.
						if (connectDisconnectRequest == _CommandRequestStatePending || wantQuit)
						{
							if (isForced == false)
							{
								bool isDisconnectCommand = disconnectCommandDataComponent.GetValue();

								if (isDisconnectCommand == true || wantQuit)
								{
									// DoStop(true) sets the stop flag even if the stop service
									// fails; while quitting the state moves to Active regardless
									// of the result.
									if (DoStop(true) || wantQuit)
									{
										commandState = CommandStateIds.Active;
									}
									else
									{
										connectDisconnectRequestDataComponent.SetValue(this, _CommandRequestStateError);
									}
								}
								else
								{
									// While running, a pending request with the disconnect flag
									// false, including a connect request, is rejected. A forced
									// input leaves the request alone here and lets the forced
									// block stop the drive.
									connectDisconnectRequestDataComponent.SetValue(this, _CommandRequestStateError);
								}
							}
						}
						else
						{
							int resetRequest = resetRequestDataComponent.GetValue();

							if (resetRequest == _CommandRequestStatePending)
							{
								if (isForced == false)
								{
									bool isResetCommand = resetCommandDataComponent.GetValue();

									if (isResetCommand == true)
									{
										// A successful reset while running also leaves Running for
										// Active, just as a stop does.
										if (DoReset(false))
										{
											commandState = CommandStateIds.Active;

											resetRequestDataComponent.SetValue(this, _CommandRequestStateExecuted);
										}
										else
										{
											resetRequestDataComponent.SetValue(this, _CommandRequestStateError);
										}
									}
									else
									{
										resetRequestDataComponent.SetValue(this, _CommandRequestStateError);
									}
								}
								else
								{
									resetRequestDataComponent.SetValue(this, _CommandRequestStateError);
								}
							}
							else
							{
								int runStopRequest = runStopRequestDataComponent.GetValue();

								if (runStopRequest == _CommandRequestStatePending)
								{
									if (isForced == false)
									{
										// The stop flag is checked before the run flag here, the
										// reverse of the order used in Active.
										bool isStopCommand = stopCommandDataComponent.GetValue();

										if (isStopCommand == true)
										{
											if (DoStop(false))
											{
												commandState = CommandStateIds.Active;

												runStopRequestDataComponent.SetValue(this, _CommandRequestStateExecuted);
											}
											else
											{
												runStopRequestDataComponent.SetValue(this, _CommandRequestStateError);
											}
										}
										else
										{
											// A run request while already running is reported
											// Executed without calling the run service.
											bool isRunCommand = runCommandDataComponent.GetValue();

											if (isRunCommand == true)
											{
												runStopRequestDataComponent.SetValue(this, _CommandRequestStateExecuted);
											}
											else
											{
												runStopRequestDataComponent.SetValue(this, _CommandRequestStateError);
											}
										}
									}
									else
									{
										runStopRequestDataComponent.SetValue(this, _CommandRequestStateError);
									}
								}
								else
								{
									// Direction and value requests are served in Running the same
									// way as in Active, and a forced input rejects them too.
									int forwardReverseRequest = forwardReverseRequestDataComponent.GetValue();

									if (forwardReverseRequest == _CommandRequestStatePending)
									{
										if (isForced == false)
										{
											bool isForwardCommand = forwardCommandDataComponent.GetValue();

											if (isForwardCommand == true)
											{
												if (DoForward(false))
												{
													forwardReverseRequestDataComponent.SetValue(this, _CommandRequestStateExecuted);
												}
												else
												{
													forwardReverseRequestDataComponent.SetValue(this, _CommandRequestStateError);
												}
											}
											else
											{
												if (DoReverse(false))
												{
													forwardReverseRequestDataComponent.SetValue(this, _CommandRequestStateExecuted);
												}
												else
												{
													forwardReverseRequestDataComponent.SetValue(this, _CommandRequestStateError);
												}
											}
										}
										else
										{
											forwardReverseRequestDataComponent.SetValue(this, _CommandRequestStateError);
										}
									}
									else
									{
										int commandValueRequest = commandValueRequestDataComponent.GetValue();

										if (commandValueRequest == _CommandRequestStatePending)
										{
											if (isForced == false)
											{
												if (DoValue())
												{
													commandValueRequestDataComponent.SetValue(this, _CommandRequestStateExecuted);
												}
												else
												{
													commandValueRequestDataComponent.SetValue(this, _CommandRequestStateError);
												}
											}
											else
											{
												commandValueRequestDataComponent.SetValue(this, _CommandRequestStateError);
											}
										}
									}
								}
							}
						}

						// Forced stop: the stop flag is set even if the stop service fails, and
						// the state falls back to Active. If localForced is still set, the next
						// step then disconnects.
						if (isForced == true)
						{
							DoStop(true);

							commandState = CommandStateIds.Active;
						}

						break;
					}
			}

			// Runs after every state, including Initialized; a failed or unreadable background
			// result forces a stop through DoStop(true), which sets the stop flag.
			if (ExecuteCommandBackgroundService() == false)
			{
				DoStop(true);
			}
		}

		#endregion

		#region LoadConfiguration

		/// <summary>
		/// Loads the service configuration from the given file.
		/// </summary>
		/// <param name="configurationFilePath">The configuration file path.</param>
		public virtual void LoadConfiguration(string configurationFilePath)
		{
			// Null until BeforeRun has set commandTool, in which case the schema array passed
			// below holds a single null entry.
			string	xsdPath = ConfigurationXsdFilePath;

			// kernel.FilesManager is dereferenced without a check; the using block disposes the
			// reader even if reading throws.
			using (XmlReader	configurationReader = Reading.CreateXmlReaderFromFile(kernel.FilesManager, configurationFilePath, true, true, new string[] { xsdPath }))
			{
				LoadConfiguration(configurationReader);

				configurationReader.Close();
			}
		}

		/// <summary>
		/// Loads the service configuration from the given XML reader.
		/// </summary>
		public virtual void LoadConfiguration(XmlReader configurationReader)
		{
			// Reads the whole CommandServiceConfiguration element and hands each child element to
			// the component reader provider registered under that node name in the constructor.
			rootXmlReader.Read(configurationReader);
		}

		#endregion

		#region Methods

		#region Add or remove commands toggles

		/// <summary>
		/// Fired by connectedStateDataComponent whenever its value changes, for example when
		/// DoConnect or DoDisconnect writes it.
		/// </summary>
		private void ConnectedStateChangedHandler(object sender, EventArgs eventArguments)
		{
			if (eventArguments != null)
			{
				// Only the boolean component's own argument type carries the new value; any other
				// argument type is ignored.
				var connectedStateEventArguments = eventArguments as DataComponentBase<bool>.ValueChangedEventArguments;

				if (connectedStateEventArguments != null)
				{
					bool connectedState = connectedStateEventArguments.DataValue;

					// Connected turns every registered component on and disconnected turns them
					// all off; the connect command is then switched back on below, since
					// ActivateComponents(false) also covers it.
					if (connectedState == true)
					{
						componentManager.ActivateComponents(true);
					}
					else
					{
						componentManager.ActivateComponents(false);
					}

					// Keeps connect available in both states, so a disconnected device can still
					// be asked to connect.
					connectCommandDataComponent.Activated = true;
				}
			}
		}

		#endregion

		#region Main commands execution

		/// <summary>
		/// Unlike the other Do methods, forceCommand here sets only the connect flag: the connected
		/// and not-connected components change only when the connect service succeeds.
		/// </summary>
		protected bool DoConnect(bool forceCommand)
		{
			bool result = ExecuteConnectCommandService();

			if (result == true)
			{
				notConnectedStateDataComponent.SetValue(this, false);
				connectedStateDataComponent.SetValue(this, true);
			}

			// The flag is written after the state components, so a successful connect has already
			// raised the connected-state event before the connect flag turns true.
			if (result == true || forceCommand == true)
			{
				connectCommandDataComponent.SetValue(this, true);
			}

			return result;
		}

		/// <summary>
		/// Called with forceCommand true by forced and quitting paths, so connected state reads
		/// false even when the disconnect service fails.
		/// </summary>
		protected bool DoDisconnect(bool forceCommand)
		{
			bool result = ExecuteDisconnectCommandService();

			if (result == true || forceCommand == true)
			{
				connectedStateDataComponent.SetValue(this, false);
				notConnectedStateDataComponent.SetValue(this, true);
			}

			return result;
		}

		/// <summary>
		/// Each of these wrappers runs one service and sets its own command flag to true on success
		/// or when forced; the return value is still the service result, so callers can tell a
		/// forced flag from a real success.
		/// </summary>
		protected bool DoReset(bool forceCommand)
		{
			bool result = ExecuteResetCommandService();

			if (result == true || forceCommand == true)
			{
				resetCommandDataComponent.SetValue(this, true);
			}

			return result;
		}

		protected bool DoRun(bool forceCommand)
		{
			bool result = ExecuteRunCommandService();

			if (result == true || forceCommand == true)
			{
				runCommandDataComponent.SetValue(this, true);
			}

			return result;
		}

		/// <summary>
		/// Also used after a failed background service and on forced or quitting paths with
		/// forceCommand true, so the stop flag can read true even when the stop service failed.
		/// </summary>
		protected bool DoStop(bool forceCommand)
		{
			bool result = ExecuteStopCommandService();

			if (result == true || forceCommand == true)
			{
				stopCommandDataComponent.SetValue(this, true);
			}

			return result;
		}

		protected bool DoForward(bool forceCommand)
		{
			bool result = ExecuteForwardCommandService();

			if (result == true || forceCommand == true)
			{
				forwardCommandDataComponent.SetValue(this, true);
			}

			return result;
		}

		protected bool DoReverse(bool forceCommand)
		{
			bool result = ExecuteReverseCommandService();

			if (result == true || forceCommand == true)
			{
				reverseCommandDataComponent.SetValue(this, true);
			}

			return result;
		}

		/// <summary>
		/// No flag is written; only the request state set by the caller reports the outcome.
		/// </summary>
		protected bool DoValue()
		{
			bool result = ExecuteCommandValueService();

			return result;
		}

		#endregion

		#region Command services executions

		/// <summary>
		/// Every Execute method follows this pattern: it runs the internal service named by its id,
		/// passes the shared CommandData dictionary (so it needs commandTool set by BeforeRun) and
		/// turns the returned array into a boolean through CheckServiceExecutionResult.
		/// </summary>
		protected bool ExecuteCommandBackgroundService()
		{
			string serviceId = _CommandBackgroundServiceId;

			// The whole dictionary of components is passed, so the background service can read and
			// write any request, flag or state component.
			object[] executionReturn = kernel.ServicesManager.ExecuteInternalService(serviceId, commandTool.CommandData);

			bool result = CheckServiceExecutionResult(executionReturn, serviceId);

			return result;
		}

		protected bool ExecuteConnectCommandService()
		{
			string serviceId = _ConnectCommandServiceId;

			object[] executionReturn = kernel.ServicesManager.ExecuteInternalService(serviceId, commandTool.CommandData);

			bool result = CheckServiceExecutionResult(executionReturn, serviceId);

			return result;
		}

		protected bool ExecuteDisconnectCommandService()
		{
			string serviceId = _DisconnectCommandServiceId;

			object[] executionReturn = kernel.ServicesManager.ExecuteInternalService(serviceId, commandTool.CommandData);

			bool result = CheckServiceExecutionResult(executionReturn, serviceId);

			return result;
		}

		protected bool ExecuteRunCommandService()
		{
			string serviceId = _RunCommandServiceId;

			object[] executionReturn = kernel.ServicesManager.ExecuteInternalService(serviceId, commandTool.CommandData);

			bool result = CheckServiceExecutionResult(executionReturn, serviceId);

			return result;
		}

		protected bool ExecuteStopCommandService()
		{
			string serviceId = _StopCommandServiceId;

			object[] executionReturn = kernel.ServicesManager.ExecuteInternalService(serviceId, commandTool.CommandData);

			bool result = CheckServiceExecutionResult(executionReturn, serviceId);

			return result;
		}

		protected bool ExecuteForwardCommandService()
		{
			string serviceId = _ForwardCommandServiceId;

			object[] executionReturn = kernel.ServicesManager.ExecuteInternalService(serviceId, commandTool.CommandData);

			bool result = CheckServiceExecutionResult(executionReturn, serviceId);

			return result;
		}

		protected bool ExecuteReverseCommandService()
		{
			string serviceId = _ReverseCommandServiceId;

			object[] executionReturn = kernel.ServicesManager.ExecuteInternalService(serviceId, commandTool.CommandData);

			bool result = CheckServiceExecutionResult(executionReturn, serviceId);

			return result;
		}

		protected bool ExecuteResetCommandService()
		{
			string serviceId = _ResetCommandServiceId;

			object[] executionReturn = kernel.ServicesManager.ExecuteInternalService(serviceId, commandTool.CommandData);

			bool result = CheckServiceExecutionResult(executionReturn, serviceId);

			return result;
		}

		protected bool ExecuteCommandValueService()
		{
			string serviceId = _CommandValueServiceId;

			object[] executionReturn = kernel.ServicesManager.ExecuteInternalService(serviceId, commandTool.CommandData);

			bool result = CheckServiceExecutionResult(executionReturn, serviceId);

			return result;
		}

		#endregion

		#region Service execution result check

		/// <summary>
		/// Turns a service's returned array into success or failure: a leading bool is used as is,
		/// a leading string is parsed as XML, and anything else, including null or empty, counts as
		/// failure.
		/// </summary>
		protected bool CheckServiceExecutionResult(object[] serviceReturn, string serviceId)
		{
			// Failure is the default, so every path that does not set this reports false.
			bool executionResult = false;

			// A null return is treated as failure without any notification.
			if (serviceReturn != null)
			{
				// Index 0 holding a boxed bool gives the result directly, for example new object[]
				// { true } yields true.
				if (serviceReturn.Length > 0 && serviceReturn[_ServiceExecutionResultIndex] is bool)
				{
					try
					{
						executionResult = (bool)serviceReturn[_ServiceExecutionResultIndex];
					}
					catch (InvalidCastException icex)
					{
						string notificationMessage =
							String.Format(CultureInfo.InvariantCulture, _ErrorMsgCanNotEvaluateServiceExecutionResult,
								GetType().FullName, _FunctionNameCheckServiceExecutionResult, serviceId, typeof(bool).FullName,
								serviceReturn[_ServiceExecutionResultIndex].GetType().FullName);

						if (kernel != null)
						{
							kernel.ServicesManager.NotifyError(ErrorLevel.Error, notificationMessage);
						}
						else
						{
							throw icex;
						}
					}
				}
				else if (serviceReturn.Length > 0 && serviceReturn[0] is string)
				{
					// A leading string is treated as an XML document; the reader is created with
					// no extra schemas.
					XmlReader serviceReturnXmlReader = Reading.CreateXmlReader((string)serviceReturn[0], true, true, true,
						new string[] { });

					// Only an Error element whose type attribute is exactly "cancelled" counts as
					// success; an XML reply with any other error, or with no Error element, stays
					// false.
					if (serviceReturnXmlReader.ReadToFollowing("Error"))
					{
						if (serviceReturnXmlReader.GetAttribute("type") == "cancelled")
						{
							executionResult = true;
						}
					}

					serviceReturnXmlReader.Close();
				}
				else
				{
					// Reached for an empty array or a first element that is neither bool nor
					// string; it notifies when a kernel is available and returns false.
					string notificationMessage =
						String.Format(CultureInfo.InvariantCulture, _ErrorMsgNoServiceReturnedData, GetType().FullName,
							_FunctionNameCheckServiceExecutionResult, serviceId);

					if (kernel != null)
					{
						kernel.ServicesManager.NotifyError(ErrorLevel.Error, notificationMessage);
					}
				}
			}
			// Every Execute method and, through them, every Do method returns this value
			// unchanged.
			return executionResult;
		}

		#endregion

		#endregion

		#endregion
	}
}
