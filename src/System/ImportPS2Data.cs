/*
 * Imports data passed in as a string, in two device-service steps. It puts the system device into
 * topology editing and sets the topology from the data. Only if that succeeds does it apply the
 * topology and configure the devices from the same data, and it returns the outcome as a single
 * bool.
 */
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.System
{
    [DefaultService(true)]
    public class ImportPS2Data : SynchronousService
    {
		#region Constructor(s)
		public ImportPS2Data(SystemDeviceBrick serviceOwner)
            : base(ImportPS2Data._ServiceId, serviceOwner)
		{
			systemDevice = serviceOwner;
		}
		#endregion Constructor(s)

		#region fields
		private readonly SystemDeviceBrick systemDevice;
        #endregion

		#region Method(s)

		protected override object[] DoExecute(params object[] arguments)
		{
            bool result = true;
			systemDevice.PrepareForEditTopology(true);
			// A non-string argument becomes null here and is passed on unchanged.
			string data = arguments[0] as string;
			
			result = SetTopologyPM(data);

            if (result)
            {
                systemDevice.ApplyTopology(true);

                // The reply from the service must have a bool as its first element; any other
                // reply throws at this point.
                result = (bool)systemDevice.ExecuteSynchronousDeviceService(ImportPS2Data._PS2ImportConfigureDevices, new object[] { data })[0];
            }
			
			return new object[] { result };
		}

		public bool SetTopologyPM(string data)
		{
            // Because this method is public, the topology step can also be run on its own, without
            // applying the topology.
            return (bool)systemDevice.ExecuteSynchronousDeviceService(ImportPS2Data._PS2ImportSetTopology, new object[] { data })[0];
		}
        #endregion

        #region constants (public)
        public const string _ServiceId = "ImportPS2Data";
        #endregion

        #region constants (private)
        const string _PS2ImportSetTopology = "PS2ImportSetTopology";
        const string _PS2ImportConfigureDevices = "PS2ImportConfigureDevices";

        #endregion
    }
}
