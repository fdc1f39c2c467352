using System.IO;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.System
{
    /// <summary>
    /// Return the content of ModbusTcpChannels.xml file
    /// </summary>
    public class GetModbusTCPChannels : SynchronousService
    {
        #region Private Constants
        readonly private SystemDeviceBrick systemDevice;         
        private const string SERVICE_ID = "GetModbusTCPChannels";
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="serviceOwner">Owner of service</param>
        public GetModbusTCPChannels(IServiceOwner serviceOwner)
            : base("GetModbusTCPChannels", serviceOwner)
        {
            // A direct cast, so construction throws InvalidCastException for an owner that is not
            // a SystemDeviceBrick.
            this.systemDevice = (SystemDeviceBrick)serviceOwner;
        }
        #endregion
        
        /// <summary>
        /// Execute service and read the Modbus TCP channels file.
        /// </summary>
        /// <param name="arguments">Not used</param>
        /// <returns>The file content, or null if the file does not exist</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            object[] result = new object[1];
            // Resolved against the kernel's bin directory, not the process working directory.
            string filePath = systemDevice.Kernel.GetFullAbsoluteBinPath("./protocols/ModbusTCPChannels.xml");
            string content = null;
            // A missing file gives a single null element instead of an exception, so callers must
            // handle null.
            if (File.Exists(filePath))
            {
                content = File.ReadAllText(filePath);
            }
            result[0] = content;
            return result;
        }
    }
}
