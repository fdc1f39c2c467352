// Stand-in for the device library's command panel background service: run by the command loop (CommandService) at
// the end of each of its steps with the panel's data components ({Dictionary<string, object> CommandData}); it shows
// the tool's connected mode and the drives' local states in the components and answers {bool}: false when a drive of
// the owner's topology does not answer (the loop then stops the motors).
using System.Collections.Generic;
using DeviceView.CommandPanel.Commands.Generic.Component;
using Devices.Simulation;
using ParametersManager.Valorizations.Attributes;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.System;

namespace Devices.Services
{
    /// <summary>
    /// Service "CommandBackgroundService": SoMoveConnectedModeComponent is YES while the root device is synchronized
    /// (connected mode); LocalForcedComponent is true while a drive is forced to local control; LocalStopComponent is
    /// true when a drive that ran under a run command (RunCommandComponent true, StopCommandComponent false) stopped
    /// by itself (stopped on the drive, or tripped in fault).
    /// </summary>
    public class CommandBackgroundService : DeviceServiceBase
    {
        private const string SynchronizedPath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value";

        private bool ranBefore;

        /// <summary>Creates the service for the owning device.</summary>
        public CommandBackgroundService(IDeviceBrick device)
            : base("CommandBackgroundService", device)
        {
        }

        /// <summary>Updates the components from the device and the drives; answers {bool}.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            IDictionary<string, object> commandData = arguments != null && arguments.Length > 0
                ? arguments[0] as IDictionary<string, object> : null;
            IAttribute synchronized = DriveCommandService.RootAttribute(Device, SynchronizedPath);
            Set(commandData, CommandService._SoMoveConnectedModeComponentId, synchronized != null && synchronized.AsString() == "YES");

            Dictionary<int, SimulatedDrive> answering = TopologyDrives.Answering(Device);
            bool allAnswer = true;
            bool forced = false;
            bool allRun = true;
            foreach (int slot in TopologyDrives.Devices(Device).Keys)
            {
                SimulatedDrive drive;
                if (!answering.TryGetValue(slot, out drive))
                {
                    allAnswer = false;
                    continue;
                }
                forced |= drive.LocalForced;
                allRun &= drive.Running;
            }
            BoolDataComponentDefault run = DriveCommandService.Component<BoolDataComponentDefault>(commandData, CommandService._RunCommandComponentId);
            BoolDataComponentDefault stop = DriveCommandService.Component<BoolDataComponentDefault>(commandData, CommandService._StopCommandComponentId);
            bool commanded = run != null && stop != null && run.GetValue() && !stop.GetValue();
            Set(commandData, CommandService._LocalForcedComponentId, forced);
            Set(commandData, CommandService._LocalStopComponentId, commanded && ranBefore && !allRun);
            ranBefore = commanded && allRun;
            return new object[] { allAnswer };
        }

        private void Set(IDictionary<string, object> commandData, string componentId, bool value)
        {
            DataComponentBase<bool> component = DriveCommandService.Component<DataComponentBase<bool>>(commandData, componentId);
            if (component != null)
            {
                component.SetValue(this, value);
            }
        }
    }
}
