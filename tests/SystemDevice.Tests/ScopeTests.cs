using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Devices.Simulation;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ProtocolsManager.Protocols;
using RENLAVO.SysDev.Architecture;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>The scope: the System* services on the drives, the scope GUI's requests while connected, the traces (issue 22).</summary>
    public class ScopeTests
    {
        private const string Config = "MDL#ExtraDataPM|CFG#ScopeConfig|";
        private const string Channel1 = Config + "CFG#SlowScope|CFG#SlowChannels|PRM#Channel1|ATB#";
        private const string Acquisition = "MDL#ExtraDataPM|CFG#ScopeAcquisition|ATB#";
        private const string Services = "MDL#ExtraDataPM|CFG#ScopeServices|ATB#";
        private const string Trace1 = "MDL#ExtraDataPM|CFG#ScopeTraces|PRM#TraceDatas1|ATB#Trace";
        private const string Triggers = Config + "CFG#SlowScope|CFG#SlowTriggers|CFG#SlowStandardTriggers|";
        private const string StartCondition1 = Triggers + "CFG#SlowStandardTrigger1|PRM#Condition1|ATB#";
        private const string CommandValue = "MDL#DeviceParameters|CFG#Monitoring|PRM#CommandValue|ATB#Value";

        [Fact]
        public void WhileConnectedTheGuiConfiguresStartsAndStopsTheScopeAndTheDriveValuesLandInTheTrace()
        {
            using (BrickHost host = new BrickHost())
            {
                IParametersManagerPort environment = Identify(host);
                environment.GetAttribute(Channel1 + "ParameterDeviceName").ChangeFromString(this, "1,DEV#1");
                environment.GetAttribute(Channel1 + "ParameterPath").ChangeFromString(this, CommandValue);
                environment.GetAttribute(Config + "CFG#SlowScope|PRM#Sampling|ATB#SelectedRate").ChangeFromString(this, "50");
                Assert.Equal(new object[] { true }, Run(host, "GoOnlineService"));
                Assert.True(host.Kernel.ServicesManager.IsRunning("ScopeSynchroService"));

                Ask(environment, "SystemConfigureScope", "ExecutionSucceeded");
                Assert.Equal("STOPPED", WaitFor(environment, Acquisition + "ScopeStateCurrent", "STOPPED"));
                Ask(environment, "SystemStartAcquisition", "ExecutionSucceeded");
                Assert.Equal("READY", WaitFor(environment, Acquisition + "ScopeStateCurrent", "READY"));
                Drive(host, 1).SetCommandValue(12.5);

                CircularQueueOfPairDoubleAttribute trace = (CircularQueueOfPairDoubleAttribute)environment.GetAttribute(Trace1);
                Assert.True(WaitUntil(() => trace.ToArray().Any(pair => pair.Value == 12.5)), trace.AsString());
                KeyValuePair<double, double>[] pairs = trace.ToArray();
                Assert.Equal(0.0, pairs[0].Value);
                Assert.Equal(12.5, pairs.Last().Value);
                Assert.True(pairs.Last().Key > pairs[0].Key);

                Ask(environment, "SystemStopAcquisition", "ExecutionSucceeded");
                Assert.Equal("STOPPED", WaitFor(environment, Acquisition + "ScopeStateCurrent", "STOPPED"));
                Assert.False(environment.GetAttribute(Acquisition + "Run").AsBoolean());
                int kept = trace.Count;
                Thread.Sleep(200);
                Assert.Equal(kept, trace.Count);

                host.RunLine("Disconnect");
                Assert.True(WaitUntil(() => host.Output.Contains("FINISHED Disconnect")));
                Assert.True(WaitUntil(() => !host.Kernel.ServicesManager.IsRunning("ScopeSynchroService")));
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        [Fact]
        public void DisconnectIsRefusedWhileTheScopeWaitsForItsTriggerOrRecords()
        {
            using (BrickHost host = new BrickHost())
            {
                IParametersManagerPort environment = Identify(host);
                environment.GetAttribute(Channel1 + "ParameterDeviceName").ChangeFromString(this, "1,DEV#1");
                environment.GetAttribute(Channel1 + "ParameterPath").ChangeFromString(this, CommandValue);
                environment.GetAttribute(Triggers + "ATB#SelectedMode").ChangeFromString(this, "Single");
                environment.GetAttribute(StartCondition1 + "ParameterDeviceName").ChangeFromString(this, "DEV#1");
                environment.GetAttribute(StartCondition1 + "ParameterPath").ChangeFromString(this, CommandValue);
                environment.GetAttribute(StartCondition1 + "Value1").ChangeFromString(this, "10");
                environment.GetAttribute(StartCondition1 + "Selected").ChangeFromString(this, "true");
                Assert.Equal(new object[] { true }, Run(host, "GoOnlineService"));
                Ask(environment, "SystemConfigureScope", "ExecutionSucceeded");
                Ask(environment, "SystemStartAcquisition", "ExecutionSucceeded");

                Assert.Equal("TRIGGERING", WaitFor(environment, Acquisition + "ScopeStateCurrent", "TRIGGERING"));
                Assert.Equal("ServiceRejected", Authorize(host, "Disconnect"));
                Assert.Contains("DIALOG MessageBox Warning", host.Output);
                Drive(host, 1).SetCommandValue(20);
                Assert.Equal("READY", WaitFor(environment, Acquisition + "ScopeStateCurrent", "READY"));
                Assert.True(environment.GetAttribute(StartCondition1 + "Triggered").AsBoolean());
                Assert.Equal("ServiceRejected", Authorize(host, "Disconnect"));

                Ask(environment, "SystemStopAcquisition", "ExecutionSucceeded");
                Assert.Equal("STOPPED", WaitFor(environment, Acquisition + "ScopeStateCurrent", "STOPPED"));
                Assert.Equal(20.0, ((CircularQueueOfPairDoubleAttribute)environment.GetAttribute(Trace1)).ToArray()[0].Value);
                Assert.Equal("ServiceAccepted", Authorize(host, "Disconnect"));
            }
        }

        [Fact]
        public void TheSystemServicesAnswerWhatTheDrivesAnswerAndAFastScopeIsNotSupported()
        {
            using (BrickHost host = new BrickHost())
            {
                IParametersManagerPort environment = Identify(host);
                Assert.Equal(new object[] { false, "SystemStartAcquisition: the scope is not configured" }, host.Execute("SystemStartAcquisition"));
                Assert.Equal(new object[] { true, "" }, host.Execute("SystemConfigureScope"));

                environment.GetAttribute(Config + "ATB#SelectedScopeType").ChangeFromString(this, "FastScope");
                object[] answer = host.Execute("SystemConfigureScope");
                Assert.Equal(false, answer[0]);
                Assert.Equal("DEV#1: Fast Scope Not Supported; DEV#2: Fast Scope Not Supported", answer[1]);
                Assert.Equal("SystemConfigureScope", environment.GetAttribute(Acquisition + "LastErrorService").AsString());
            }
        }

        private static IParametersManagerPort Identify(BrickHost host)
        {
            host.RunLine("SetCurrentProtocol <SetCurrentProtocolArgs protocolId=\"ModbusTCP\"/>");
            host.RunLine("DeepIdentify");
            Assert.True(WaitUntil(() => host.Output.Contains("FINISHED DeepIdentify")));
            return Brick(host).ExtraDataParametersManager;
        }

        /// <summary>Asks a System* service as the scope GUI does and waits for its outcome.</summary>
        private static void Ask(IParametersManagerPort environment, string serviceId, string outcome)
        {
            environment.GetAttribute(Services + serviceId).ChangeFromString(environment, "ExecuteServiceAsked");
            Assert.Equal(outcome, WaitFor(environment, Services + serviceId, outcome));
        }

        private static string WaitFor(IParametersManagerPort environment, string path, string value)
        {
            WaitUntil(() => environment.GetAttribute(path).AsString() == value);
            return environment.GetAttribute(path).AsString();
        }

        private static bool WaitUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>Runs a synchronous service as the frame does, failing instead of hanging.</summary>
        private static object[] Run(BrickHost host, string serviceId, params object[] arguments)
        {
            Task<object[]> run = Task.Run(() => host.Execute(serviceId, arguments));
            Assert.True(run.Wait(TimeSpan.FromSeconds(40)), serviceId + " did not return");
            return run.Result;
        }

        private static string Authorize(BrickHost host, string serviceId)
        {
            return host.Execute("CheckIsServiceAuthorized", serviceId)[1].ToString();
        }

        private static SimulatedDrive Drive(BrickHost host, int slot)
        {
            return host.Kernel.ElementsProvider.GetElement<ProtocolsManagerBrick>(host.Kernel.DomainId + "#Host#ProtocolsManager").Drives.FindBySlot(slot);
        }

        private static SystemDeviceBrick Brick(BrickHost host)
        {
            return host.Kernel.ElementsProvider.GetElement<SystemDeviceBrick>(host.Kernel.DomainId + "#SystemDeviceModule#SystemDevice");
        }
    }
}
