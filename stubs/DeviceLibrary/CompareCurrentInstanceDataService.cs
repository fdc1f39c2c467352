// Stand-in for the device library's service comparing a system's instance data with the data of another instance.
using System.Collections.Generic;
using ArchitectureLayer.Architecture;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "CompareCurrentInstanceData". Arguments <c>{string otherData, string compareMode, string projectName, int}</c>;
    /// answers <c>{bool}</c>, true when the other data (see <see cref="InstanceData"/>) equals the current instance data,
    /// and writes the compare result into the fourth argument: 2 identical, 1 different, 0 not instance data.
    /// In "PROJECT_COMPARE" mode each difference is shown: <c>COMPARE &lt;project&gt; &lt;path&gt; &lt;current&gt; | &lt;other&gt;</c>.
    /// </summary>
    public class CompareCurrentInstanceDataService : DeviceServiceBase
    {
        /// <summary>Creates the service for the owning device.</summary>
        public CompareCurrentInstanceDataService(IDeviceBrick device)
            : base("CompareCurrentInstanceData", device)
        {
        }

        /// <summary>Compares the other data with the current instance data.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            SortedDictionary<string, string> other = InstanceData.Parse(arguments != null && arguments.Length > 0 ? arguments[0] as string : null);
            bool projectCompare = arguments != null && arguments.Length > 1 && (arguments[1] as string) == "PROJECT_COMPARE";
            string projectName = arguments != null && arguments.Length > 2 ? arguments[2] as string : null;
            List<string> differences = new List<string>();
            if (other != null)
            {
                SortedDictionary<string, string> current = InstanceData.Read(Device);
                foreach (KeyValuePair<string, string> value in current)
                {
                    string otherValue;
                    if (!other.TryGetValue(value.Key, out otherValue) || !InstanceData.SameValue(value.Value, otherValue))
                    {
                        differences.Add(value.Key + " " + value.Value + " | " + (otherValue ?? "(none)"));
                    }
                }
                foreach (KeyValuePair<string, string> value in other)
                {
                    if (!current.ContainsKey(value.Key))
                    {
                        differences.Add(value.Key + " (none) | " + value.Value);
                    }
                }
            }

            if (arguments != null && arguments.Length > 3)
            {
                arguments[3] = other == null ? 0 : differences.Count == 0 ? 2 : 1;
            }
            Kernel output = Device.Kernel as Kernel;
            if (projectCompare && output != null)
            {
                foreach (string difference in differences)
                {
                    output.WriteOutput("COMPARE " + projectName + " " + difference);
                }
            }
            return new object[] { other != null && differences.Count == 0 };
        }
    }
}
