/*
 * Runs an online comparison of the system while user actions are switched to their transfer state.
 * It checks the physical reference and then the physical topology. Only if both checks succeed
 * does it run SystemOnlineCompare and return that reply; otherwise it returns an empty array.
 */
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

using RENLAVO.SysDev.Device;
using RENLAVO.SysDev.Architecture;


namespace RENLAVO.SysDev.System
{
    [DefaultService(false)]
    class OnlineCompare : InputService
    {
		#region Constructor(s)
		public OnlineCompare(DeviceBrick device)
			: base("OnlineCompare", device)
		{
			systemDevice = (SystemDeviceBrick)device;
		}
		#endregion Constructor(s)

		#region fields
		private readonly SystemDeviceBrick systemDevice;
		#endregion

		#region Method(s)
		protected override object[] DecodeParameters(object[] parameters)
		{
			return new object[0];
		}


		protected override object[] ExecuteService(object[] parameters)
		{
			bool result = false;
			object[] returnValue = new object[0];

            // Inform other services that we'are doing a online compare
            systemDevice.ChangeUserActionsStateDuringTransfer(true);

            object[] args = new object[] { systemDevice };
			// The topology check runs only after the reference check passes, and both replies must
			// have a bool as their first element.
			if ((bool)systemDevice.ExecuteSynchronousDeviceService("CheckPhysicalReference", args)[0])
			{
				result = (bool)systemDevice.ExecuteSynchronousDeviceService("CheckPhysicalTopology", args)[0];
			}

			if (result)
			{
				returnValue = systemDevice.ExecuteSynchronousDeviceService("SystemOnlineCompare", null);
			}
            // User actions are restored on both the success path and the failure path.
            systemDevice.ChangeUserActionsStateDuringTransfer(false);
            return returnValue;
		}


		protected override object[] EncodeResult(object[] parameters)
		{
			return parameters;
		}
		#endregion Method(s)
    }
}
