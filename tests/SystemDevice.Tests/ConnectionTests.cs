/*
 * Drives a connection through its whole life on a host with simulated drives. GoOnlineService
 * starts the three loops, takes one protocol lock and sets the synchronized, controlled and ONLINE
 * states. The tests then check that a parameter edit reaches its drive and that pausing freezes
 * the monitored motor state until ContinueConnect. An abort or Disconnect undoes all of this.
 * Refusal cases set environment attributes or silence a drive, and a lost connection is triggered
 * through NotifyCommunicationTimeout. Variant tests start from copies of data/ changed by
 * OnChangedData.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Devices.Simulation;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Properties;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>Connection: connect, the online loops, pause, continue, disconnect, refusals and lost connection (issue 13).</summary>
    public class ConnectionTests
    {
        /// <summary>
        /// States ends in "CFG#" so that the constants below append a configuration, a parameter
        /// and an attribute.
        /// </summary>
        private const string States = "MDL#Environment|CFG#States|CFG#";
        private const string Synchronized = States + "ApplicativeStates|PRM#Synchronized|ATB#value";
        private const string MotorRunning = States + "DeviceStates|PRM#MotorRunning|ATB#value";
        /// <summary>
        /// Acc ends in "ATB#" so that the test can address either its "editing" or its "Value"
        /// attribute.
        /// </summary>
        private const string Acc = "MDL#DeviceParameters|CFG#Settings|PRM#ACC|ATB#";
        private const string ConnexionStatus = States + "ApplicativeStates|PRM#ConnexionStatus|ATB#value";
        private const string ControlledByTool = States + "DeviceStates|PRM#DeviceControledByPS3|ATB#value";
        private const string ControlPanel = "MDL#Environment|CFG#ATVCommandState|PRM#State_IsConnected|ATB#command.state";
        private const string CommandValue = "MDL#DeviceParameters|CFG#Monitoring|PRM#CommandValue|ATB#Value";
        /// <summary>
        /// These service ids must all be running after a connect and all stopped after the
        /// connection aborts.
        /// </summary>
        private static readonly string[] Loops = { "StatesSynchro", "Monitoring", "CheckForDrivePresence" };

        [Fact]
        public void ConnectRunsTheOnlineLoopsWhichPauseContinueAndStopOnDisconnect()
        {
            using (BrickHost host = new BrickHost())
            {
                Assert.True(host.Identify(15000));
                SystemDeviceBrick brick = host.Brick;
                IParametersManagerPort environment = brick.ExtraDataParametersManager;
                // Slot 1 is read back through sub device "1", as the command value check below
                // shows.
                SimulatedDrive drive = host.Protocols.Drives.FindBySlot(1);

                Assert.Equal(new object[] { true }, host.Run("GoOnlineService"));
                Assert.Equal("YES", environment.GetAttribute(Synchronized).AsString());
                Assert.All(Loops, id => Assert.True(host.Kernel.ServicesManager.IsRunning(id), id));
                // A connect takes exactly one protocol lock, and the abort later brings the count
                // back to 0.
                Assert.Equal(1, host.Protocols.LockCount);
                Assert.Equal("true", environment.GetAttribute(ControlledByTool).AsString());
                Assert.Equal("ONLINE", environment.GetAttribute(ConnexionStatus).AsString());
                drive.SetCommandValue(12.5);
                drive.Run();
                // The monitoring loop updates the value asynchronously, so the test polls until it
                // reads "12.5" instead of reading it once.
                Assert.True(BrickHost.WaitUntil(() => brick.SubDevices["1"].ParametersManager.GetAttribute(CommandValue).AsString() == "12.5", 15000));
                Assert.True(BrickHost.WaitUntil(() => environment.GetAttribute(MotorRunning).AsString() == "true", 15000));
                // With the control panel connected, closing the window is refused while the motor runs
                environment.GetAttribute(ControlPanel).ChangeFrom(this, true);
                Assert.Equal("False", host.Execute("CloseDTMWindowService")[0]);
                Assert.Contains("DIALOG MessageBox Warning OkOnly Close window: " + Resources.Message_MotorRunning, host.Output);
                environment.GetAttribute(ControlPanel).ChangeFrom(this, false);

                // A parameter edited while connected is written to its drive
                IParametersManagerPort drivePM = brick.SubDevices["1"].ParametersManager;
                // The value is changed between editing true and editing false. The test then polls
                // the drive until it holds "7.5" and passes the last value it read as the failure
                // message.
                drivePM.GetAttribute(Acc + "editing").ChangeFrom(this, true);
                drivePM.GetAttribute(Acc + "Value").ChangeFromString(this, "7.5");
                drivePM.GetAttribute(Acc + "editing").ChangeFrom(this, false);
                string written = null;
                Assert.True(BrickHost.WaitUntil(() => drive.TryReadParameter("ACC", out written) && written == "7.5", 15000), written);

                // While paused, the stopped drive is not noticed: MotorRunning is still "true"
                // after 1200 ms, and it turns "false" only after ContinueConnect.
                Assert.Equal(new object[] { true }, host.Run("PauseConnect"));
                drive.Stop();
                Thread.Sleep(1200);
                Assert.Equal("true", environment.GetAttribute(MotorRunning).AsString());
                Assert.Equal(new object[] { true }, host.Run("ContinueConnect"));
                Assert.True(BrickHost.WaitUntil(() => environment.GetAttribute(MotorRunning).AsString() == "false", 15000));

                // The drive is running again before the abort, yet MotorRunning is expected to
                // read "false" afterwards.
                drive.Run();
                // The abort must stop every loop, release the lock and the connection, and set
                // OFFLINE.
                host.Run("OnConnectionAborted", "connection1");
                Assert.Equal("NO", environment.GetAttribute(Synchronized).AsString());
                Assert.All(Loops, id => Assert.False(host.Kernel.ServicesManager.IsRunning(id), id));
                Assert.Equal(0, host.Protocols.LockCount);
                Assert.Equal(0, host.Protocols.ConnectionCount);
                Assert.Equal("false", environment.GetAttribute(ControlledByTool).AsString());
                Assert.Equal("false", environment.GetAttribute(MotorRunning).AsString());
                Assert.Equal("OFFLINE", environment.GetAttribute(ConnexionStatus).AsString());

                // Nothing left to disconnect: the function says so
                host.RunLine("Disconnect");
                Assert.True(BrickHost.WaitUntil(() => host.Output.Contains("FINISHED Disconnect"), 15000));
                Assert.Contains("FINISHED Disconnect" + Environment.NewLine + "False", host.Output);

                // A second connection ends once, when all its loops (the scope's too) have ended: another lock holder keeps its lock
                Assert.True(host.Protocols.LockProtocol());
                Assert.Equal(new object[] { true }, host.Run("GoOnlineService"));
                host.RunAndWait("Disconnect");
                // ScopeSynchroService also belongs to the connection. The test waits for it to
                // stop and then sleeps 500 ms before reading the lock count.
                Assert.True(BrickHost.WaitUntil(() => !host.Kernel.ServicesManager.IsRunning("ScopeSynchroService"), 15000));
                Thread.Sleep(500);
                Assert.Equal(1, host.Protocols.LockCount);
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        [Fact]
        public void AConfigurationEditedWhileConnectedMarksTheEditing()
        {
            // data/ whose drives' Settings configuration has an editing attribute
            using (BrickHost host = BrickHost.OnChangedData(Path.Combine("RD100", "Device.PM.xml"), text => text.Replace("<Configuration id=\"Settings\">",
                "<Configuration id=\"Settings\"><Attribute id=\"editing\" type=\"Boolean\" default=\"false\"/>")))
            {
                Assert.True(host.Identify(15000));
                Assert.Equal(new object[] { true }, host.Run("GoOnlineService"));
                // The path has no PRM# part because the attribute sits at configuration level.
                IAttribute editing = host.Brick.SubDevices["1"].ParametersManager.GetAttribute("MDL#DeviceParameters|CFG#Settings|ATB#editing");
                editing.ChangeFrom(this, true);
                // Editing the configuration marks the environment's IsEditing as "true".
                Assert.Equal("true", host.Brick.ExtraDataParametersManager.GetAttribute(States + "ApplicativeStates|ATB#IsEditing").AsString());
                editing.ChangeFrom(this, false);
                host.RunAndWait("Disconnect");
            }
        }

        [Fact]
        public void ConnectIsRefusedBesideAnotherSynchronizedDtmOrASilentDriveAndALostConnectionDisconnects()
        {
            using (BrickHost host = new BrickHost())
            {
                Assert.True(host.Identify(15000));
                IParametersManagerPort environment = host.Brick.ExtraDataParametersManager;
                // A non-empty synchronized DTM name makes the connect return false with a warning.
                // The name is cleared again so that the next connect can proceed.
                environment.GetAttribute(States + "ApplicativeStates|ATB#FDTSynchronizedDTM").ChangeFromString(this, "OtherDtm");
                Assert.Equal(new object[] { false }, host.Run("GoOnlineService"));
                Assert.Contains("ERROR Warning Another DTM is already connected in synchronized mode.", host.Output);
                environment.GetAttribute(States + "ApplicativeStates|ATB#FDTSynchronizedDTM").ChangeFromString(this, "");

                // The function with id 4 is invoked through a function request; the output shows
                // that it is Connect and that it ended with True.
                host.RunLine("InvokeFunctionRequest <InvokeFunctionArgs functionId=\"4\"/>");
                Assert.True(BrickHost.WaitUntil(() => host.Output.Contains("FUNCTION SystemFunctions Connect finished True"), 15000));
                // The timeout leads to a protocol disconnect and a lost connection warning. It
                // also releases the lock, clears the timeout and sets CONNECTION_LOST.
                host.RunLine("NotifyCommunicationTimeout");
                Assert.True(BrickHost.WaitUntil(() => host.Output.Contains("PROTOCOL disconnect 0"), 15000));
                Assert.Contains("ERROR Warning The connection with the device has been lost.", host.Output);
                Assert.Equal("NO", environment.GetAttribute(Synchronized).AsString());
                Assert.True(BrickHost.WaitUntil(() => environment.GetAttribute(ConnexionStatus).AsString() == "CONNECTION_LOST", 15000));
                Assert.Equal(0, host.Protocols.LockCount);
                Assert.False(host.Protocols.IsInTimeout());

                // A silent drive in slot 2 makes the connect return false, and the warning names
                // that slot.
                host.Protocols.Drives.FindBySlot(2).Answering = false;
                Assert.Equal(new object[] { false }, host.Run("GoOnlineService"));
                Assert.Contains("ERROR Warning Connect is not allowed: the drive in slot 2 does not answer.", host.Output);
                Assert.Equal("NO", environment.GetAttribute(Synchronized).AsString());
                // In the connect-to-device use case the checks are left to the entry into connected mode, which refuses too
                environment.GetAttribute(States + "ApplicativeStates|ATB#CurrentUC").ChangeFromString(this, "ConnectToDevice");
                Assert.Equal(new object[] { false }, host.Run("GoOnlineService"));
                Assert.Equal("NO", environment.GetAttribute(Synchronized).AsString());
                Assert.DoesNotContain("ERROR Error", host.Output);
            }
        }

        [Fact]
        public void WithoutAConnectionStatusInTheModelDisconnectIsLetThrough()
        {
            // Singleline lets ".*?" cross line ends, and the lazy match stops at the first closing
            // tag, so only the ConnexionStatus parameter is removed.
            using (BrickHost host = BrickHost.OnChangedData(Path.Combine("SystemDeviceModule", "Environment.PM.xml"),
                text => Regex.Replace(text, "<Parameter id=\"ConnexionStatus\">.*?</Parameter>", "", RegexOptions.Singleline)))
            {
                Assert.True(host.Identify(15000));
                Assert.Equal(new object[] { true }, host.Run("GoOnlineService"));
                host.RunLine("Disconnect");
                // The whole output is passed as the failure message, so a hang shows how far the
                // disconnect went.
                Assert.True(BrickHost.WaitUntil(() => host.Output.Contains("FINISHED Disconnect"), 15000), host.Output);
                Assert.Equal("NO", host.Brick.ExtraDataParametersManager.GetAttribute(Synchronized).AsString());
                Assert.Equal(0, host.Protocols.ConnectionCount);
            }
        }
    }
}
