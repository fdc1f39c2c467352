// Stand-in for the device conversion module's service converting the saved data of a project into the loaded devices.
using System;
using System.Collections.Generic;
using ArchitectureLayer.Services;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.System;

namespace Devices.Services
{
    /// <summary>
    /// Service "DeviceConversion.SystemConvert": given {source DTM id, version, target type, saved models}, copies every
    /// value of each saved model into the model of the same id of its target parameters manager: the loaded device whose
    /// id is the saved device id without its domain ("Domain#DEV#1" → DEV#1), else the brick of that "module#brick" id
    /// in this domain. Values with no attribute at the same path are skipped. Answers <c>{bool}</c>, whether every saved
    /// model found its target.
    /// </summary>
    public class ConversionSystemConvertService : DeviceConversionService
    {
        /// <summary>Creates the service for its owner.</summary>
        public ConversionSystemConvertService(IServiceOwner owner)
            : base("DeviceConversion.SystemConvert", owner)
        {
        }

        /// <summary>Copies the saved values.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            List<DeviceSavedPMStructure> saved = SavedModels(arguments);
            if (SystemDevice == null || saved == null)
            {
                return new object[] { false };
            }
            bool success = true;
            foreach (DeviceSavedPMStructure model in saved)
            {
                IParametersManagerPort target = Target(model.DeviceId);
                success = success && target != null && model.Model != null;
                if (target != null && model.Model != null)
                {
                    foreach (IConfiguration configuration in model.Model.GetRootConfigurations())
                    {
                        Copy(configuration, "MDL#" + model.ModelId + "|CFG#" + configuration.Id, target);
                    }
                    Brick.ConvertedModels++;
                }
            }
            return new object[] { success };
        }

        private IParametersManagerPort Target(string savedDeviceId)
        {
            string id = savedDeviceId.Substring(savedDeviceId.IndexOf('#') + 1);
            foreach (IDeviceBrick device in SystemDevice.SubDevices.Values)
            {
                if (device.DeviceId == id)
                {
                    return device.ParametersManager;
                }
            }
            return SystemDevice.Kernel.ElementsProvider.GetElement(SystemDevice.Kernel.DomainId + "#" + id) as IParametersManagerPort;
        }

        private void Copy(IConfiguration source, string path, IParametersManagerPort target)
        {
            Copy(source.GetAttributes(), path, target);
            foreach (IParameter parameter in source.GetParameters())
            {
                Copy(parameter.GetAttributes(), path + "|PRM#" + parameter.Id, target);
            }
            foreach (IConfiguration sub in source.GetSubConfigurations())
            {
                Copy(sub, path + "|CFG#" + sub.Id, target);
            }
        }

        private void Copy(Dictionary<string, IExtendedAttribute> attributes, string path, IParametersManagerPort target)
        {
            foreach (KeyValuePair<string, IExtendedAttribute> attribute in attributes)
            {
                IAttribute copy = target.GetAttribute(path + "|ATB#" + attribute.Key);
                if (copy != null)
                {
                    try
                    {
                        copy.ChangeFromString(SystemDevice, attribute.Value.AsString());
                    }
                    catch (FormatException)
                    {
                    }
                }
            }
        }
    }
}
