// Stand-in for the device library's service ending a compare of the project with another project.
using ArchitectureLayer.Architecture;
using ParametersManager.Valorizations.Attributes;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Service "RemoveProjectCompare_DTM": leaves the "PROJECT_COMPARE" mode of the owning device: clears the compare
    /// mode and the compared project's name in its extra-data parameters manager and shows
    /// <c>COMPARE &lt;project&gt; removed</c>. Answers <c>{bool}</c>, false when no project compare was in progress.
    /// </summary>
    public class RemoveProjectCompareService : DeviceServiceBase
    {
        private const string States = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#";

        /// <summary>Creates the service for the owning device.</summary>
        public RemoveProjectCompareService(IDeviceBrick device)
            : base("RemoveProjectCompare_DTM", device)
        {
        }

        /// <summary>Clears the compare mode; the arguments are ignored.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            IAttribute mode = EnvironmentAttribute(Device, States + "CompareMode");
            IAttribute project = EnvironmentAttribute(Device, States + "ProjectCompareName");
            if (mode == null || mode.AsString() != "PROJECT_COMPARE")
            {
                return new object[] { false };
            }
            string projectName = project != null ? project.AsString() : string.Empty;
            mode.ChangeFromString(this, string.Empty);
            if (project != null)
            {
                project.ChangeFromString(this, string.Empty);
            }
            Kernel kernel = Device.Kernel as Kernel;
            if (kernel != null)
            {
                kernel.WriteOutput("COMPARE " + projectName + " removed");
            }
            return new object[] { true };
        }
    }
}
