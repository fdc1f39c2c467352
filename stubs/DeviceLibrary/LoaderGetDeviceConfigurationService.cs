// Stand-in for the device library's service giving a drive's configuration files for a loader configuration file
// (run by ExportDeviceLoaderData).
using System.Collections.Generic;
using ParametersManager.Valorizations.Parameters;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.System;

namespace Devices.Services
{
    /// <summary>
    /// Service "LoaderGetDeviceConfiguration": answers <c>{List&lt;LoaderConfigWrapper&gt;}</c>, the owning device's
    /// configuration slot with one file per parameter of its parameters manager (see <see cref="LoaderConfiguration"/>);
    /// an empty list when the device has no such parameter.
    /// </summary>
    public class LoaderGetDeviceConfigurationService : DeviceServiceBase
    {
        /// <summary>Creates the service for the owning device.</summary>
        public LoaderGetDeviceConfigurationService(IDeviceBrick device)
            : base("LoaderGetDeviceConfiguration", device)
        {
        }

        /// <summary>Reads the parameter values; the arguments are ignored.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            List<LoaderConfigWrapper> configurations = new List<LoaderConfigWrapper>();
            List<IParameter> parameters = LoaderConfiguration.Parameters(Device);
            if (parameters.Count > 0)
            {
                LoaderConfigWrapper slot = new LoaderConfigWrapper();
                slot.ConfigName = LoaderConfiguration.SlotId;
                for (int i = 0; i < parameters.Count; i++)
                {
                    slot.ConfigFiles.Add(LoaderConfiguration.FileId(i), LoaderConfiguration.Encode(parameters[i].GetAttribute("Value").AsString()));
                }
                configurations.Add(slot);
            }
            return new object[] { configurations };
        }
    }
}
