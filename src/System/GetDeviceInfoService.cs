/*
 * Returns the device-info XML text stored as GetDeviceInfo.xml in the owning brick's data folder.
 * Before the text is returned, every {rootPath} placeholder in it is replaced with the absolute
 * bin path. Decoding and execution pass no data along; all the work is done in EncodeResult.
 */
using System;
using Tools.Xml;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Device;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

namespace RENLAVO.SysDev.System
{
        [DefaultServiceAttribute (true)]
    public class GetDeviceInfoService : InputService
    {
        public GetDeviceInfoService(DeviceBrick serviceOwner) : base("GetDeviceInfo", serviceOwner)
        {

        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            return new object[] {};
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            return parameters;
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            // Builds the file's absolute path under the data folder of the owning brick.
            string stringFilePath = kernel.GetFullAbsoluteDataPath(serviceOwner, "GetDeviceInfo.xml");
            string returnString = null;

            if (kernel != null)
                returnString = kernel.FilesManager.BuildStringReader(stringFilePath);
            
            // For example, a text such as {rootPath}help.chm becomes the absolute bin path
            // followed by help.chm.
            returnString = returnString.Replace("{rootPath}",kernel.GetFullAbsoluteBinPath(""));
            
            return new object[] { returnString};
        }
    }
}
