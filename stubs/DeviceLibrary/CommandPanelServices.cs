// Stand-in for the device library's command panel services, one per command id run by the command loop
// (CommandService): connect and disconnect the panel, run, stop, forward, reverse, reset and the command value.
using System.Collections.Generic;
using DeviceView.CommandPanel.Commands.Generic.Component;
using Devices.Simulation;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.System;

namespace Devices.Services
{
    /// <summary>Service "ConnectCommandService": the panel takes the drives (none forced to local control).</summary>
    public class ConnectCommandService : DriveCommandService
    {
        /// <summary>Creates the service for the owning device.</summary>
        public ConnectCommandService(IDeviceBrick device)
            : base("ConnectCommandService", device)
        {
        }

        /// <inheritdoc />
        protected override object[] DoExecute(params object[] arguments)
        {
            object[] result = base.DoExecute(arguments);
            if ((bool)result[0])
            {
                SetCommandActive(true);
            }
            return result;
        }

        /// <inheritdoc />
        protected override string Apply(SimulatedDrive drive, IDictionary<string, object> commandData)
        {
            return drive.LocalForced ? "is forced to local control" : null;
        }
    }

    /// <summary>Service "DisconnectCommandService": the panel gives the drives back.</summary>
    public class DisconnectCommandService : DriveCommandService
    {
        /// <summary>Creates the service for the owning device.</summary>
        public DisconnectCommandService(IDeviceBrick device)
            : base("DisconnectCommandService", device, drive => true)
        {
        }

        /// <inheritdoc />
        protected override object[] DoExecute(params object[] arguments)
        {
            SetCommandActive(false);
            return base.DoExecute(arguments);
        }
    }

    /// <summary>Service "RunCommandService": the motors start; when a drive refuses, none is left running.</summary>
    public class RunCommandService : DriveCommandService
    {
        /// <summary>Creates the service for the owning device.</summary>
        public RunCommandService(IDeviceBrick device)
            : base("RunCommandService", device)
        {
        }

        /// <inheritdoc />
        protected override object[] DoExecute(params object[] arguments)
        {
            object[] result = base.DoExecute(arguments);
            if (!(bool)result[0])
            {
                Dictionary<int, SimulatedDrive> answering = TopologyDrives.Answering(Device);
                foreach (int slot in TopologyDrives.Devices(Device).Keys)
                {
                    SimulatedDrive drive;
                    if (answering.TryGetValue(slot, out drive))
                    {
                        drive.Stop();
                    }
                }
            }
            return result;
        }

        /// <inheritdoc />
        protected override string Apply(SimulatedDrive drive, IDictionary<string, object> commandData)
        {
            if (drive.Run())
            {
                return null;
            }
            return drive.Fault.Length > 0 ? "is in fault " + drive.Fault : "does not answer";
        }
    }

    /// <summary>Service "StopCommandService": the motors stop.</summary>
    public class StopCommandService : DriveCommandService
    {
        /// <summary>Creates the service for the owning device.</summary>
        public StopCommandService(IDeviceBrick device)
            : base("StopCommandService", device, drive => drive.Stop())
        {
        }
    }

    /// <summary>Service "ForwardCommandService": the motors turn forward.</summary>
    public class ForwardCommandService : DriveCommandService
    {
        /// <summary>Creates the service for the owning device.</summary>
        public ForwardCommandService(IDeviceBrick device)
            : base("ForwardCommandService", device, drive => drive.SetDirection(DriveDirection.Forward))
        {
        }
    }

    /// <summary>Service "ReverseCommandService": the motors turn in reverse.</summary>
    public class ReverseCommandService : DriveCommandService
    {
        /// <summary>Creates the service for the owning device.</summary>
        public ReverseCommandService(IDeviceBrick device)
            : base("ReverseCommandService", device, drive => drive.SetDirection(DriveDirection.Reverse))
        {
        }
    }

    /// <summary>Service "ResetCommandService": the drives' faults are cleared.</summary>
    public class ResetCommandService : DriveCommandService
    {
        /// <summary>Creates the service for the owning device.</summary>
        public ResetCommandService(IDeviceBrick device)
            : base("ResetCommandService", device, drive => drive.Reset())
        {
        }
    }

    /// <summary>Service "CommandValueService": the drives take the panel's command value (CommandValueComponent).</summary>
    public class CommandValueService : DriveCommandService
    {
        /// <summary>Creates the service for the owning device.</summary>
        public CommandValueService(IDeviceBrick device)
            : base("CommandValueService", device)
        {
        }

        /// <inheritdoc />
        protected override string Apply(SimulatedDrive drive, IDictionary<string, object> commandData)
        {
            UnsignedShortDataComponentDefault value =
                Component<UnsignedShortDataComponentDefault>(commandData, CommandService._CommandValueDataComponentId);
            if (value == null)
            {
                return "has no command value";
            }
            return drive.SetCommandValue(value.GetValue()) ? null : "does not answer";
        }
    }
}
