using System;
using System.Threading;
using System.Threading.Tasks;
using Devices.Simulation;
using ParametersManager.Architecture;
using ProtocolsManager.Protocols;
using RENLAVO.SysDev.Architecture;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>Connection: connect, the online loops, pause, continue, disconnect, refusals and lost connection (issue 13).</summary>
    public class ConnectionTests
    {
        private const string States = "MDL#Environment|CFG#States|CFG#";
        private const string Synchronized = States + "ApplicativeStates|PRM#Synchronized|ATB#value";
        private const string MotorRunning = States + "DeviceStates|PRM#MotorRunning|ATB#value";
        private const string ConnexionStatus = States + "ApplicativeStates|PRM#ConnexionStatus|ATB#value";
        private const string CommandActive = "MDL#Environment|CFG#CommandStates|PRM#Command.Connect|ATB#command.state";
        private const string ControlledByTool = States + "DeviceStates|PRM#DeviceControledByPS3|ATB#value";
        private const string CommandValue = "MDL#DeviceParameters|CFG#Monitoring|PRM#CommandValue|ATB#Value";
        private static readonly string[] Loops = { "StatesSynchro", "Monitoring", "CheckForDrivePresence" };

        [Fact]
        public void ConnectRunsTheOnlineLoopsWhichPauseContinueAndStopOnDisconnect()
        {
            using (BrickHost host = Identified())
            {
                SystemDeviceBrick brick = Brick(host);
                IParametersManagerPort environment = brick.ExtraDataParametersManager;
                SimulatedDrive drive = Manager(host).Drives.FindBySlot(1);

                Assert.Equal(new object[] { true }, Run(host, "GoOnlineService"));
                Assert.Equal("YES", environment.GetAttribute(Synchronized).AsString());
                Assert.All(Loops, id => Assert.True(host.Kernel.ServicesManager.IsRunning(id), id));
                Assert.Equal(1, Manager(host).LockCount);
                Assert.Equal("true", environment.GetAttribute(ControlledByTool).AsString());
                Assert.Equal("ONLINE", environment.GetAttribute(ConnexionStatus).AsString());
                environment.GetAttribute(CommandActive).ChangeFrom(this, true);
                Assert.Equal("ServiceRejected", host.Execute("CheckIsServiceAuthorized", "Disconnect")[1].ToString());
                environment.GetAttribute(CommandActive).ChangeFrom(this, false);
                drive.SetCommandValue(12.5);
                drive.Run();
                WaitUntil(() => brick.SubDevices["1"].ParametersManager.GetAttribute(CommandValue).AsString() == "12.5");
                WaitUntil(() => environment.GetAttribute(MotorRunning).AsString() == "true");

                Assert.Equal(new object[] { true }, Run(host, "PauseConnect"));
                drive.Stop();
                Thread.Sleep(1200);
                Assert.Equal("true", environment.GetAttribute(MotorRunning).AsString());
                Assert.Equal(new object[] { true }, Run(host, "ContinueConnect"));
                WaitUntil(() => environment.GetAttribute(MotorRunning).AsString() == "false");

                drive.Run();
                Run(host, "OnConnectionAborted", "connection1");
                Assert.Equal("NO", environment.GetAttribute(Synchronized).AsString());
                Assert.All(Loops, id => Assert.False(host.Kernel.ServicesManager.IsRunning(id), id));
                Assert.Equal(0, Manager(host).LockCount);
                Assert.Equal(0, Manager(host).ConnectionCount);
                Assert.Equal("false", environment.GetAttribute(ControlledByTool).AsString());
                Assert.Equal("false", environment.GetAttribute(MotorRunning).AsString());
                Assert.Equal("OFFLINE", environment.GetAttribute(ConnexionStatus).AsString());

                // Nothing left to disconnect: the function says so
                host.RunLine("Disconnect");
                WaitUntil(() => host.Output.Contains("FINISHED Disconnect"));
                Assert.Contains("FINISHED Disconnect" + Environment.NewLine + "False", host.Output);
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        [Fact]
        public void ConnectIsRefusedBesideAnotherSynchronizedDtmOrASilentDriveAndALostConnectionDisconnects()
        {
            using (BrickHost host = Identified())
            {
                IParametersManagerPort environment = Brick(host).ExtraDataParametersManager;
                environment.GetAttribute(States + "ApplicativeStates|ATB#FDTSynchronizedDTM").ChangeFromString(this, "OtherDtm");
                Assert.Equal(new object[] { false }, Run(host, "GoOnlineService"));
                Assert.Contains("ERROR Warning Another DTM is already connected in synchronized mode.", host.Output);
                environment.GetAttribute(States + "ApplicativeStates|ATB#FDTSynchronizedDTM").ChangeFromString(this, "");

                host.RunLine("InvokeFunctionRequest <InvokeFunctionArgs functionId=\"4\"/>");
                WaitUntil(() => host.Output.Contains("FUNCTION SystemFunctions Connect finished True"));
                host.RunLine("NotifyCommunicationTimeout");
                WaitUntil(() => host.Output.Contains("PROTOCOL disconnect 0"));
                Assert.Contains("ERROR Warning The connection with the device has been lost.", host.Output);
                Assert.Equal("NO", environment.GetAttribute(Synchronized).AsString());
                WaitUntil(() => environment.GetAttribute(ConnexionStatus).AsString() == "CONNECTION_LOST");
                Assert.Equal(0, Manager(host).LockCount);
                Assert.False(Manager(host).IsInTimeout());

                Manager(host).Drives.FindBySlot(2).Answering = false;
                Assert.Equal(new object[] { false }, Run(host, "GoOnlineService"));
                Assert.Contains("ERROR Warning Connect is not allowed: the drive in slot 2 does not answer.", host.Output);
                Assert.Equal("NO", environment.GetAttribute(Synchronized).AsString());
                Assert.DoesNotContain("ERROR Error", host.Output);
            }
        }

        private static BrickHost Identified()
        {
            BrickHost host = new BrickHost();
            host.RunLine("SetCurrentProtocol <SetCurrentProtocolArgs protocolId=\"ModbusTCP\"/>");
            host.RunLine("DeepIdentify");
            WaitUntil(() => host.Output.Contains("FINISHED DeepIdentify"));
            return host;
        }

        /// <summary>Runs a synchronous service as the frame does, failing instead of hanging.</summary>
        private static object[] Run(BrickHost host, string serviceId, params object[] arguments)
        {
            Task<object[]> run = Task.Run(() => host.Execute(serviceId, arguments));
            Assert.True(run.Wait(TimeSpan.FromSeconds(40)), serviceId + " did not return");
            return run.Result;
        }

        private static void WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        private static SystemDeviceBrick Brick(BrickHost host)
        {
            return host.Kernel.ElementsProvider.GetElement<SystemDeviceBrick>(host.Kernel.DomainId + "#SystemDeviceModule#SystemDevice");
        }

        private static ProtocolsManagerBrick Manager(BrickHost host)
        {
            return host.Kernel.ElementsProvider.GetElement<ProtocolsManagerBrick>(host.Kernel.DomainId + "#Host#ProtocolsManager");
        }
    }
}
