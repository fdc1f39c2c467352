/*
 * Provides the RefreshConfiguration system function. It starts the asynchronous
 * RefreshConfigurationSystem device service only when a protocol is active and the applicative
 * state is synchronised, and it disables the function while that service runs. The finished
 * callback enables the function again. In every other case it raises a warning and returns false.
 */
using System;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Device;
using RENLAVO.SysDev.Properties;
using ParametersManager.Valorizations.Attributes;


namespace RENLAVO.SysDev.System
{
    internal class RefreshConfiguration : FunctionService, IAsynchronousServiceLauncher
    {
        public const string SERVICE_ID = "RefreshConfiguration";

		#region Constructor(s)
		public RefreshConfiguration(SystemDeviceBrick serviceOwner)
			: base("SystemFunctions", "RefreshConfiguration", serviceOwner)
		{
			systemDevice = serviceOwner;
		}
			


		#endregion Constructor(s)

		#region fields
		private readonly SystemDeviceBrick systemDevice;
        private IAttribute editingMode;
		#endregion

		#region Method(s)
		public override bool BeforeRun(params object[] arguments)
		{
            return base.BeforeRun(arguments);
		}

        public void NotifyAsynchronousServiceExecutionFinished(string serviceId, IServiceOwner owner, object[] result)
        {
            // This call pairs with the DisableFunctions call in ExecuteFunction.
            systemDevice.functionManager.EnableFunctions(new string[] { SERVICE_ID });
        }

        protected override bool ExecuteFunction()
		{
			bool result = false;

			if (systemDevice.ProtocolManager.GetActiveProtocol() != null)
			{
                // Only the exact string "YES" counts as synchronised.
                if (systemDevice.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value").AsString() == "YES")
                {
                    systemDevice.functionManager.DisableFunctions(new string[] { SERVICE_ID });
                    // Passing this service as the launcher makes the device service call back
                    // NotifyAsynchronousServiceExecutionFinished when it finishes.
                    result = systemDevice.ExecuteAsynchronousDeviceService("RefreshConfigurationSystem", this, new object[0]);
                }
                else
                {
                    kernel.ServicesManager.NotifyError(ErrorLevel.Warning, Resources.SUPPORTED_ONLY_IN_SYNCHRONIZED);
                }

			}
			else
			{
                kernel.ServicesManager.NotifyError(ErrorLevel.Warning, Resources.DTM_IS_OFFLINE);
			}

			return result;
		}
		#endregion Method(s)
    }
}
