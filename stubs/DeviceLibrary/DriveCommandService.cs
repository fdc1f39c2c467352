// Stand-in for the device library's command panel services: the command loop (CommandSynchroService, CommandService)
// runs them by id with the panel's data components ({Dictionary<string, object> CommandData}, by component id); each
// carries out its command on every drive of the owner's topology and answers {bool}. A drive that refuses or does not
// answer is reported to the user (ERROR Warning line) and the answer is false, so that the loop marks the request failed.
using System;
using System.Collections.Generic;
using System.Globalization;
using Devices.Simulation;
using ParametersManager.Valorizations.Attributes;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Base of the command panel services: one command applied to each drive of the owner's topology.
    /// </summary>
    public abstract class DriveCommandService : DeviceServiceBase
    {
        private const string CommandActivePath = "MDL#Environment|CFG#CommandStates|PRM#Command.Connect|ATB#command.state";

        private readonly Func<SimulatedDrive, bool> command;

        /// <summary>Creates the service for the owning device.</summary>
        protected DriveCommandService(string serviceId, IDeviceBrick device)
            : this(serviceId, device, null)
        {
        }

        /// <summary>Creates the service for the owning device, with the drive's command (true when the drive did it).</summary>
        protected DriveCommandService(string serviceId, IDeviceBrick device, Func<SimulatedDrive, bool> command)
            : base(serviceId, device)
        {
            this.command = command;
        }

        /// <summary>
        /// Carries out the command on one answering drive: null when done, else why the drive refused. By default the
        /// drive's command, refused as not answering when the drive does not do it.
        /// </summary>
        protected virtual string Apply(SimulatedDrive drive, IDictionary<string, object> commandData)
        {
            return command(drive) ? null : "does not answer";
        }

        /// <summary>Applies the command to every drive of the topology; answers {true} when each one did it.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            IDictionary<string, object> commandData = arguments != null && arguments.Length > 0
                ? arguments[0] as IDictionary<string, object> : null;
            Dictionary<int, SimulatedDrive> answering = TopologyDrives.Answering(Device);
            SortedDictionary<int, IDeviceBrick> devices = TopologyDrives.Devices(Device);
            bool done = devices.Count > 0;
            foreach (int slot in devices.Keys)
            {
                SimulatedDrive drive;
                string refusal = answering.TryGetValue(slot, out drive) ? Apply(drive, commandData) : "does not answer";
                if (refusal != null)
                {
                    TopologyDrives.Warn(Device, string.Format(CultureInfo.InvariantCulture,
                        "{0} refused: the drive in slot {1} {2}.", Id, slot, refusal));
                    done = false;
                }
            }
            return new object[] { done };
        }

        /// <summary>The data component of that id in the command data; null when absent or of another type.</summary>
        internal static T Component<T>(IDictionary<string, object> commandData, string componentId) where T : class
        {
            object component;
            return commandData != null && commandData.TryGetValue(componentId, out component) ? component as T : null;
        }

        /// <summary>An attribute of the environment (extra-data parameters) of the device's root device; null when none.</summary>
        internal static IAttribute RootAttribute(IDeviceBrick device, string path)
        {
            return EnvironmentAttribute(TopologyDrives.Root(device), path);
        }

        /// <summary>Marks the command panel as connected to the drives or not (read by CheckIsServiceAuthorized).</summary>
        protected void SetCommandActive(bool active)
        {
            IAttribute attribute = RootAttribute(Device, CommandActivePath);
            if (attribute != null)
            {
                attribute.ChangeFrom(this, active);
            }
        }
    }
}
