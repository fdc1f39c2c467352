/*
 * Exercises the scope services through the system device's ExtraDataPM attributes, in the way a
 * scope GUI does. A request attribute is set to ExecuteServiceAsked and polled until
 * ExecutionSucceeded, and the acquisition state attribute is polled until it reaches an expected
 * state. Connected builds a host whose slow channel 1 samples drive 1's command value, applies
 * extra settings, goes online and requires ScopeSynchroService to be running. The tests then
 * change the simulated drive's value and read the first trace, check when Disconnect is refused,
 * and compare the System* answers with what the drives answer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>The scope: the System* services on the drives, the scope GUI's requests while connected, the traces (issue 22).</summary>
    public class ScopeTests
    {
        /// <summary>
        /// Common prefix of the slow-scope configuration paths; the attribute name is appended to
        /// the constants built from it.
        /// </summary>
        private const string Slow = "MDL#ExtraDataPM|CFG#ScopeConfig|CFG#SlowScope|";
        private const string Channel1 = Slow + "CFG#SlowChannels|PRM#Channel1|ATB#";
        private const string Acquisition = "MDL#ExtraDataPM|CFG#ScopeAcquisition|ATB#";
        /// <summary>
        /// Channel 1's trace, a queue of double pairs; the tests treat Key as the sample time and
        /// Value as the sampled value.
        /// </summary>
        private const string Trace1 = "MDL#ExtraDataPM|CFG#ScopeTraces|PRM#TraceDatas1|ATB#Trace";
        private const string CommandValue = "MDL#DeviceParameters|CFG#Monitoring|PRM#CommandValue|ATB#Value";

        [Fact]
        public void WhileConnectedTheGuiConfiguresStartsAndStopsTheScopeAndTheDriveValuesLandInTheTrace()
        {
            using (BrickHost host = Connected())
            {
                IParametersManagerPort environment = host.Brick.ExtraDataParametersManager;
                // Configure leaves the scope STOPPED; only a start moves it on to READY.
                Ask(environment, "SystemConfigureScope");
                WaitForState(environment, "STOPPED");
                Ask(environment, "SystemStartAcquisition");
                WaitForState(environment, "READY");
                // Set only after READY, so the trace first records the old value 0.0 and then
                // 12.5.
                Drive(host, 1).SetCommandValue(12.5);

                CircularQueueOfPairDoubleAttribute trace = (CircularQueueOfPairDoubleAttribute)environment.GetAttribute(Trace1);
                // Up to 10 s for the new value to reach the trace; on failure the message shows
                // the trace text.
                Assert.True(BrickHost.WaitUntil(() => trace.ToArray().Any(pair => pair.Value == 12.5), 10000), trace.AsString());
                KeyValuePair<double, double>[] pairs = trace.ToArray();
                Assert.Equal(0.0, pairs[0].Value);
                // Keys grow from the first sample to the last one, as sample times do.
                Assert.True(pairs.Last().Key > pairs[0].Key);

                Ask(environment, "SystemStopAcquisition");
                WaitForState(environment, "STOPPED");
                Assert.False(environment.GetAttribute(Acquisition + "Run").AsBoolean());
                // After the stop the sample count must not change over 200 ms, which shows
                // sampling has ended.
                int kept = trace.Count;
                Thread.Sleep(200);
                Assert.Equal(kept, trace.Count);

                host.RunLine("Disconnect");
                // Disconnect finishes asynchronously; the test waits both for its FINISHED line
                // and for ScopeSynchroService to stop.
                Assert.True(BrickHost.WaitUntil(() => host.Output.Contains("FINISHED Disconnect") && !host.Kernel.ServicesManager.IsRunning("ScopeSynchroService"), 10000));
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        [Fact]
        public void DisconnectIsRefusedWhileTheScopeWaitsForItsTriggerOrRecords()
        {
            // The Single trigger mode makes the scope stay in TRIGGERING after the start until a
            // trigger occurs.
            using (BrickHost host = Connected(Slow + "CFG#SlowTriggers|CFG#SlowStandardTriggers|ATB#SelectedMode", "Single"))
            {
                IParametersManagerPort environment = host.Brick.ExtraDataParametersManager;
                Ask(environment, "SystemConfigureScope");
                Ask(environment, "SystemStartAcquisition");
                WaitForState(environment, "TRIGGERING");
                // The frame asks first: a Disconnect typed or run as a function is not run
                host.RunLine("Disconnect");
                // Both attempts must produce a NOT AUTHORIZED Disconnect ServiceRejected line,
                // which is counted below as exactly two.
                host.RunLine("InvokeFunctionRequest <InvokeFunctionArgs functionId=\"5\"/>");
                Assert.Equal(2, host.Output.Split('\n').Count(l => l.StartsWith("NOT AUTHORIZED Disconnect ServiceRejected")));
                Assert.Contains("DIALOG MessageBox Warning", host.Output);
                // The refusal leaves the device synchronized.
                Assert.Equal("YES", environment.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value").AsString());

                Drive(host, 1).SetCommandValue(20);
                // Forcing the trigger moves the scope to READY, where it records; Disconnect is
                // still refused in that state.
                Ask(environment, "SystemForceTriggerStart");
                WaitForState(environment, "READY");
                Assert.Equal("ServiceRejected", Authorize(host, "Disconnect"));

                Ask(environment, "SystemStopAcquisition");
                WaitForState(environment, "STOPPED");
                // The first recorded value is 20, the value set before the trigger was forced.
                Assert.Equal(20.0, ((CircularQueueOfPairDoubleAttribute)environment.GetAttribute(Trace1)).ToArray()[0].Value);
                // Disconnect is authorized again only once the scope is STOPPED.
                Assert.Equal("ServiceAccepted", Authorize(host, "Disconnect"));
            }
        }

        [Fact]
        public void TheSystemServicesAnswerWhatTheDrivesAnswerAndAFastScopeIsNotSupported()
        {
            using (BrickHost host = new BrickHost())
            {
                // Identify finds the drives without going online.
                Assert.True(host.Identify());
                IParametersManagerPort environment = host.Brick.ExtraDataParametersManager;
                // The answer pairs success with a message, which is empty when every drive
                // accepts.
                Assert.Equal(new object[] { true, "" }, host.Execute("SystemConfigureScope"));

                environment.GetAttribute("MDL#ExtraDataPM|CFG#ScopeConfig|ATB#SelectedScopeType").ChangeFromString(this, "FastScope");
                // Each drive's refusal is prefixed with its device name and joined with "; ", here
                // for the two drives.
                Assert.Equal(new object[] { false, "DEV#1: Fast Scope Not Supported; DEV#2: Fast Scope Not Supported" }, host.Execute("SystemConfigureScope"));
                // The id of the failing service is kept in LastErrorService.
                Assert.Equal("SystemConfigureScope", environment.GetAttribute(Acquisition + "LastErrorService").AsString());
            }
        }

        /// <summary>Channel 1 on drive 1's command value, the given scope settings (path, value pairs), then connected.</summary>
        private static BrickHost Connected(params string[] settings)
        {
            BrickHost host = new BrickHost();
            Assert.True(host.Identify());
            IParametersManagerPort environment = host.Brick.ExtraDataParametersManager;
            // Pairs of path and value: the two fixed pairs point channel 1 at drive 1's command
            // value and come before the caller's own pairs.
            string[] all = new[] { Channel1 + "ParameterDeviceName", "1,DEV#1", Channel1 + "ParameterPath", CommandValue }.Concat(settings).ToArray();
            // Steps by two because each setting takes a path element followed by a value element.
            for (int i = 0; i < all.Length; i += 2)
            {
                environment.GetAttribute(all[i]).ChangeFromString(host, all[i + 1]);
            }
            // Goes online only after every setting is written; the caller disposes the returned
            // host.
            Assert.Equal(new object[] { true }, host.Run("GoOnlineService"));
            Assert.True(host.Kernel.ServicesManager.IsRunning("ScopeSynchroService"));
            return host;
        }

        /// <summary>Asks a System* service as the scope GUI does; it must succeed.</summary>
        private static void Ask(IParametersManagerPort environment, string serviceId)
        {
            IAttribute request = environment.GetAttribute("MDL#ExtraDataPM|CFG#ScopeServices|ATB#" + serviceId);
            request.ChangeFromString(environment, "ExecuteServiceAsked");
            // The result of the wait is ignored; the assertion after it reports the state that was
            // actually reached.
            BrickHost.WaitUntil(() => request.AsString() == "ExecutionSucceeded", 10000);
            Assert.Equal("ExecutionSucceeded", request.AsString());
        }

        private static void WaitForState(IParametersManagerPort environment, string state)
        {
            IAttribute current = environment.GetAttribute(Acquisition + "ScopeStateCurrent");
            BrickHost.WaitUntil(() => current.AsString() == state, 10000);
            Assert.Equal(state, current.AsString());
        }

        private static string Authorize(BrickHost host, string serviceId)
        {
            // The second element of the answer holds the verdict text, such as ServiceAccepted or
            // ServiceRejected.
            return host.Execute("CheckIsServiceAuthorized", serviceId)[1].ToString();
        }

        private static Devices.Simulation.SimulatedDrive Drive(BrickHost host, int slot)
        {
            return host.Protocols.Drives.FindBySlot(slot);
        }
    }
}
