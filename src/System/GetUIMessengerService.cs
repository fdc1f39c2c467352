/*
 * Hands out the GUI manager's business UI messaging object. The result is {true, messaging} when
 * the system device has a GUI manager that supplies one, and {false} otherwise; parameters and
 * results pass through the decode and encode steps unchanged.
 */
using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.System
{
    [DefaultService(true)]
	internal class GetUIMessengerService : InputService
    {
		#region fields
		private SystemDeviceBrick systemDevice;
		#endregion

		#region Constructor(s)
		public GetUIMessengerService(DeviceBrick serviceOwner) : base("GetUIMessenger", serviceOwner)
		{
			// This is a direct cast, so constructing the service with any other DeviceBrick throws
			// InvalidCastException.
			systemDevice = (SystemDeviceBrick)serviceOwner;
		}


		#endregion Constructor(s)

		#region Method(s)
		protected override object[] DecodeParameters(object[] parameters)
		{
			return parameters;
		}


		protected override object[] ExecuteService(object[] parameters)
		{
		    if (systemDevice.guiManager != null && systemDevice.guiManager.GetBusinessUiMessaging() != null)
		    {
		        return new object[] {true, systemDevice.guiManager.GetBusinessUiMessaging()};
		    }

		    return new object[] { false };
		}


		protected override object[] EncodeResult(object[] parameters)
		{
			return parameters;
		}
		#endregion Method(s)
    }
}
