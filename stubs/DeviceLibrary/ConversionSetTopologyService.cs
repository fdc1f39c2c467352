// Stand-in for the device conversion module's service setting the topology of a converted project (run by
// ImportConversionData before it applies the topology).
using System.Collections.Generic;
using ArchitectureLayer.Services;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;
using RENLAVO.SysDev.System;

namespace Devices.Services
{
    /// <summary>
    /// Service "DeviceConversion.SetTopology": given {source DTM id, version, target type, saved Topology models}, sets
    /// each slot of the system's temporary topology to the drive type and name of the same slot of the first saved
    /// model's current topology (an absent slot is emptied). Answers <c>{bool}</c>; false, and nothing set, when there is
    /// no saved Topology model or no device module loads one of its types.
    /// </summary>
    public class ConversionSetTopologyService : DeviceConversionService
    {
        /// <summary>Creates the service for its owner.</summary>
        public ConversionSetTopologyService(IServiceOwner owner)
            : base("DeviceConversion.SetTopology", owner)
        {
        }

        /// <summary>Sets the temporary topology.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            List<DeviceSavedPMStructure> saved = SavedModels(arguments);
            DeviceSavedPMStructure topology = saved != null ? saved.Find(s => s.Model != null) : null;
            if (SystemDevice == null || topology == null)
            {
                return new object[] { false };
            }
            bool success = true;
            Dictionary<string, KeyValuePair<string, string>> slots = new Dictionary<string, KeyValuePair<string, string>>();
            foreach (string slot in TopologyData.Slots(SystemDevice))
            {
                IConfiguration source = topology.Model.GetConfiguration(slot + "_Current");
                string type = Value(source, "DeviceType");
                success = success && (type.Length == 0 || TopologyData.IsSupported(SystemDevice, type));
                slots[slot] = new KeyValuePair<string, string>(type, Value(source, "DeviceName"));
            }
            if (success)
            {
                TopologyData.SetTemporary(SystemDevice, slots);
            }
            return new object[] { success };
        }

        private static string Value(IConfiguration slot, string parameterId)
        {
            IParameter parameter = slot != null ? slot.GetParameter(parameterId) : null;
            IAttribute value = parameter != null ? parameter.GetAttribute("value") : null;
            return value != null ? value.AsString() : string.Empty;
        }
    }
}
