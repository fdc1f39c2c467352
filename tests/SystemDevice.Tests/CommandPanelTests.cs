/*
 * Drives a simulated host end to end through its command panel: each test identifies the simulated
 * drives, connects with the panel in use, then works the panel's request components and checks the
 * effect on the drives and the host output. Connected does the shared setup. Request copies the
 * panel's order of steps: set the command flags, raise the request, then wait for the result. The
 * panel components and the simulated drives are polled with WaitUntil, so each wait fails after
 * its time limit instead of hanging.
 */
using DeviceView.CommandPanel.Commands.Generic.Component;
using DeviceView.CommandPanel.Panels.Generic;
using Devices.Simulation;
using RENLAVO.SysDev.Architecture;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>The command panel's commands through CommandService ("CommandSynchroService") while connected (issue 14).</summary>
    public class CommandPanelTests
    {
        /// <summary>
        /// Attribute naming the panel in use; Connected writes "CommandPanel" into it before going
        /// online.
        /// </summary>
        private const string PanelUses = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#CommandPanelUses|ATB#Name";
        /// <summary>
        /// Reads "true" while the panel holds the drives and "false" once it disconnects; the first
        /// test checks both.
        /// </summary>
        private const string CommandActive = "MDL#Environment|CFG#CommandStates|PRM#Command.Connect|ATB#command.state";
        /// <summary>
        /// Result values a request component holds once it leaves 1; Request compares against one
        /// of these.
        /// </summary>
        private const int Failed = -1;
        private const int Executed = 2;

        [Fact]
        public void ThePanelRunsTheDrivesChangesTheValueReversesAndStops()
        {
            using (BrickHost host = new BrickHost())
            {
                Assert.True(host.Identify(15000));
                SystemDeviceBrick brick = host.Brick;
                SimulatedDriveSet drives = host.Protocols.Drives;
                // The panel opened after a first connection: the next connection runs the command loop
                Assert.Equal(new object[] { true }, host.Run("GoOnlineService"));
                // Going online without the panel in use does not start the command loop.
                Assert.False(host.Kernel.ServicesManager.IsRunning("CommandSynchroService"));
                // Drops that first connection so that the GoOnlineService call in Connected starts
                // again, this time with the loop.
                host.Run("OnConnectionAborted", "connection1");
                ComponentManager panel = Connected(host);
                Assert.Equal("true", brick.ExtraDataParametersManager.GetAttribute(CommandActive).AsString());
                // Disconnect is refused while the panel is connected; element 1 of the service
                // result holds the verdict.
                Assert.Equal("ServiceRejected", host.Execute("CheckIsServiceAuthorized", "Disconnect")[1].ToString());

                Request(panel, "RunStopRequestComponent", Executed, "RunCommandComponent", "StopCommandComponent");
                Assert.All(drives.Drives, d => Assert.True(d.Running));
                // The value is written before its request, which then sends it to every drive.
                Value(panel).SetValue(this, 40);
                Request(panel, "CommandValueRequestComponent", Executed);
                Assert.All(drives.Drives, d => Assert.Equal(40.0, d.CommandValue));
                Request(panel, "ForwardReverseRequestComponent", Executed, "ReverseCommandComponent", "ForwardCommandComponent");
                Assert.All(drives.Drives, d => Assert.Equal(DriveDirection.Reverse, d.Direction));
                Request(panel, "RunStopRequestComponent", Executed, "StopCommandComponent", "RunCommandComponent");
                Assert.All(drives.Drives, d => Assert.False(d.Running));

                Request(panel, "ConnectDisconnectRequestComponent", Executed, "DisconnectCommandComponent", "ConnectCommandComponent");
                Assert.True(Flag(panel, "NotConnectedStateComponent"));
                Assert.Equal("false", brick.ExtraDataParametersManager.GetAttribute(CommandActive).AsString());
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        [Fact]
        public void ARefusedCommandFailsItsRequestAndDrivesStoppedOrForcedLocallyTakeThePanelBack()
        {
            using (BrickHost host = new BrickHost())
            {
                Assert.True(host.Identify(15000));
                SimulatedDrive first = host.Protocols.Drives.FindBySlot(1);
                SimulatedDrive second = host.Protocols.Drives.FindBySlot(2);
                ComponentManager panel = Connected(host);

                first.RaiseFault("OHF");
                Request(panel, "RunStopRequestComponent", Failed, "RunCommandComponent", "StopCommandComponent");
                Assert.Contains("ERROR Warning RunCommandService refused: the drive in slot 1 is in fault OHF.", host.Output);
                // The refusal covers the whole run: the healthy drive in slot 2 is not started
                // either.
                Assert.False(second.Running);
                Request(panel, "ResetRequestComponent", Executed, "ResetCommandComponent");
                Assert.Equal("", first.Fault);
                Request(panel, "RunStopRequestComponent", Executed, "RunCommandComponent", "StopCommandComponent");

                // Stopped on the drive: local stop, the loop stops every drive
                first.Stop();
                // A local stop on one drive shows on the panel's Stop flag, and the loop stops the
                // other drive too.
                Assert.True(BrickHost.WaitUntil(() => Flag(panel, "StopCommandComponent"), 15000));
                Assert.False(second.Running);

                // Forced to local control: the panel is disconnected and cannot connect again
                second.LocalForced = true;
                Assert.True(BrickHost.WaitUntil(() => Flag(panel, "NotConnectedStateComponent"), 15000));
                Assert.True(Flag(panel, "LocalForcedComponent"));
                // While slot 2 stays forced to local control, a new connect request ends in
                // Failed.
                Request(panel, "ConnectDisconnectRequestComponent", Failed, "ConnectCommandComponent", "DisconnectCommandComponent");
                Assert.Contains("ERROR Warning ConnectCommandService refused: the drive in slot 2 is forced to local control.", host.Output);
            }
        }

        /// <summary>Connects with the command panel in use and connects the panel to the drives; the panel's components.</summary>
        private static ComponentManager Connected(BrickHost host)
        {
            SystemDeviceBrick brick = host.Brick;
            // The panel must be set as in use before going online, or CommandSynchroService is not
            // started.
            brick.ExtraDataParametersManager.GetAttribute(PanelUses).ChangeFromString(host, "CommandPanel");
            Assert.Equal(new object[] { true }, host.Run("GoOnlineService"));
            Assert.True(host.Kernel.ServicesManager.IsRunning("CommandSynchroService"));
            // The panel's components must show "not connected" before the connect request below.
            ComponentManager panel = ComponentManager.ForCommandPanelOwner(brick);
            Assert.True(Flag(panel, "NotConnectedStateComponent"));
            Request(panel, "ConnectDisconnectRequestComponent", Executed, "ConnectCommandComponent", "DisconnectCommandComponent");
            Assert.True(Flag(panel, "ConnectedStateComponent"));
            Assert.False(Flag(panel, "NotConnectedStateComponent"));
            return panel;
        }

        /// <summary>As the panel does: sets the command flag (and clears its opposite), then the request; waits for the outcome.</summary>
        private static void Request(ComponentManager panel, string requestId, int expected, string onId = null, string offId = null)
        {
            // Either flag can be left out: Reset passes only its on flag, and CommandValue passes
            // neither.
            if (onId != null)
            {
                ((BoolDataComponentDefault)panel[onId]).SetValue(panel, true);
            }
            if (offId != null)
            {
                ((BoolDataComponentDefault)panel[offId]).SetValue(panel, false);
            }
            // Setting 1 raises the request; the loop replaces 1 with its result. For example, a
            // run order that is carried out leaves 2 (Executed), and a refused one leaves -1
            // (Failed).
            IntegerDataComponentDefault request = (IntegerDataComponentDefault)panel[requestId];
            request.SetValue(panel, 1);
            // Waits at most 15 s for the value to move off 1, then checks which result it holds.
            Assert.True(BrickHost.WaitUntil(() => request.GetValue() != 1, 15000));
            Assert.Equal(expected, request.GetValue());
        }

        private static bool Flag(ComponentManager panel, string id)
        {
            // The cast throws when the component with that id does not hold a bool.
            return ((DataComponentBase<bool>)panel[id]).GetValue();
        }

        private static UnsignedShortDataComponentDefault Value(ComponentManager panel)
        {
            // The command value the panel sends with CommandValueRequestComponent.
            return (UnsignedShortDataComponentDefault)panel["CommandValueComponent"];
        }
    }
}
