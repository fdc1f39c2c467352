/*
 * Checks how the brick lists, looks up and runs its functions, and how service authorization
 * reacts to environment parameters. Commands go in as text lines through RunLine or as calls
 * through Execute. Results are read from the host's Output log, which records dialogs, function
 * ends, events and errors. The authorization tests set the connection, command-panel and
 * compare-mode attributes on the extra-data parameters manager, or queue dialog answers, before
 * asking CheckIsServiceAuthorized. Authorize and AuthorizeSilently wrap that call, and WaitFor
 * polls Output for functions that finish later.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using DD.FM;
using GUILibraryInterfaces.DialogBox;
using ParametersManager.Architecture;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.System;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>Functions, their services and who may run them (issue 18).</summary>
    public class FunctionsTests
    {
        /// <summary>
        /// Attribute paths in the extra-data parameters manager: the connection status, the command
        /// panel's active state and the compare mode.
        /// </summary>
        private const string ConnexionStatus = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#ConnexionStatus|ATB#value";
        private const string CommandActive = "MDL#Environment|CFG#CommandStates|PRM#Command.Connect|ATB#command.state";
        private const string CompareMode = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CompareMode";
        /// <summary>
        /// Dialog id that the queued answers are matched against.
        /// </summary>
        private const string FirstActivation = "SafetyPopup.FirstActivationDangerScreen";

        [Fact]
        public void TheFunctionsAreListedLookedUpAndRunThroughTheFunctionsManager()
        {
            using (BrickHost host = new BrickHost())
            {
                host.RunLine("GetFunctions <GetFunctionsArgs operationPhase=\"\"/>");
                Assert.Contains("<Function id=\"3\" name=\"EditTopologyDialog\" provider=\"SystemFunctions\" serviceId=\"EditTopologyDialogService\"", host.Output);
                Assert.Contains("<Function id=\"14\" name=\"Oscilloscope\" provider=\"SystemFunctions\" serviceId=\"Oscilloscope\"", host.Output);
                // With an empty operationPhase the list still includes Disconnect, but as disabled
                // and hidden.
                Assert.Contains("name=\"Disconnect\" provider=\"SystemFunctions\" serviceId=\"Disconnect\" enabled=\"false\" hidden=\"true\"", host.Output);
                // Reads the private functionServices field by reflection to prove that exactly one
                // EditTopologyService is loaded.
                FieldInfo loaded = typeof(DeviceBrick).GetField("functionServices", BindingFlags.Instance | BindingFlags.NonPublic);
                Assert.Single(((IEnumerable)loaded.GetValue(host.Brick)).OfType<EditTopologyService>());

                host.RunLine("GetServiceId <GetServiceIdArgs functionId=\"3\"/>");
                Assert.Contains("<GetServiceIdRet functionId=\"3\" found=\"true\" name=\"EditTopologyDialog\" serviceId=\"EditTopologyDialogService\" />", host.Output);

                host.RunLine("InvokeFunctionRequest <InvokeFunctionArgs functionId=\"3\"/>");
                // The invoke answers PENDING and the end line arrives later, so WaitFor polls
                // Output before the checks.
                WaitFor(host, "FUNCTION SystemFunctions EditTopologyDialog finished True");
                Assert.Contains("result=\"PENDING\"", host.Output);
                Assert.Contains("DIALOG EditTopologyDialog (owner System)", host.Output);
                host.RunLine("InvokeFunctionRequest <InvokeFunctionArgs functionId=\"15\"/>");
                // Function 15 finishes asynchronously too, reporting that the command panel
                // display is now checked.
                WaitFor(host, "FUNCTION SystemFunctions CommandPanelDisplay Status.checked true");
                host.RunLine("InvokeFunctionRequest <InvokeFunctionArgs functionId=\"14\"/>");
                Assert.Contains("DIALOG Oscilloscope", host.Output);
                Assert.DoesNotContain("ERROR", host.Output);

                // A function whose service throws (no file to import) is reported and answers its failure
                host.RunLine("InvokeFunctionRequest <InvokeFunctionArgs functionId=\"18\"/>");
                Assert.Contains("ERROR Error ImportLoaderData: IndexOutOfRangeException", host.Output);
                // Both the ERROR line and the False end must appear for the same invoke.
                Assert.Contains("FUNCTION SystemFunctions ImportLoaderData finished False", host.Output);

                // Arguments with no functionId are answered with the string "False".
                Assert.Equal(new object[] { "False" }, host.Execute("GetServiceId", "<GetServiceIdArgs/>"));
                Assert.Equal(new object[] { "False" }, host.Execute("InvokeFunctionRequest", "<InvokeFunctionArgs operationPhase=\"Online\"/>"));
            }
        }

        [Fact]
        public void DisconnectIsRefusedOnlyWhileOnlineWithTheCommandPanelActive()
        {
            using (BrickHost host = new BrickHost())
            {
                IParametersManagerPort environment = host.Brick.ExtraDataParametersManager;
                environment.GetAttribute(CommandActive).ChangeFrom(this, true);
                // The command panel is active but the status is not ONLINE, so Disconnect is still
                // accepted.
                Assert.Equal("ServiceAccepted", Authorize(host, "Disconnect"));

                environment.GetAttribute(ConnexionStatus).ChangeFromString(this, "ONLINE");
                // ONLINE together with the active panel rejects Disconnect and opens the safety
                // danger dialog.
                Assert.Equal("ServiceRejected", Authorize(host, "Disconnect"));
                Assert.Contains("DIALOG SafetyPopup.SafetyCommandActiveDanger", host.Output);

                environment.GetAttribute(CommandActive).ChangeFrom(this, false);
                // Turning the panel off while still ONLINE makes Disconnect accepted again.
                Assert.Equal("ServiceAccepted", Authorize(host, "Disconnect"));
            }
        }

        [Fact]
        public void TheFirstActivationScreenGuardsConnectUploadAndDownloadUntilTheUserAcceptsIt()
        {
            using (BrickHost host = new BrickHost())
            {
                FunctionsManagerBrick functions = host.Functions;
                // Two Cancel answers are queued for the first-activation screen, one for the
                // Connect check and one for the Upload check.
                functions.QueueDialogAnswer(FirstActivation, DialogBoxResult.Cancel);
                functions.QueueDialogAnswer(FirstActivation, DialogBoxResult.Cancel);
                Assert.Equal("ServiceRejected", Authorize(host, "Connect"));
                Assert.Equal("ServiceRejected", Authorize(host, "Upload", "task7"));
                // Even the rejected Upload raises OnUploadFinished for its invoke id task7, with
                // success True.
                Assert.Contains("EVENT OnUploadFinished", host.Output);
                Assert.Contains("invokeId=\"task7\" success=\"True\"", host.Output);

                IParametersManagerPort environment = host.Brick.ExtraDataParametersManager;
                environment.GetAttribute(CompareMode).ChangeFrom(this, "DOWNLOAD_COMPARE");
                // In DOWNLOAD_COMPARE mode, Download is accepted without showing any dialog.
                Assert.Equal("ServiceAccepted", AuthorizeSilently(host, "Download", "task8"));
                // Clearing the mode restores the normal Download path for the checks below.
                environment.GetAttribute(CompareMode).ChangeFrom(this, "");

                // With both Cancel answers used, Connect and Download now pass; an unknown service
                // id is accepted as well.
                Assert.Equal("ServiceAccepted", Authorize(host, "Connect"));
                Assert.Equal("ServiceAccepted", AuthorizeSilently(host, "Download", "task9"));
                Assert.Equal("ServiceAccepted", Authorize(host, "NoSuchService"));
            }
        }

        [Fact]
        public void TheObserverLevelAndTransfersTakeTheFunctionsAwayUntilTheyAreAllowedAgain()
        {
            using (BrickHost host = new BrickHost())
            {
                host.Brick.ChangeUserActionsStateDuringTransfer(true);
                // During a transfer, invoking a function answers reason "suspended" and the device
                // view panel is disabled.
                Assert.Contains("reason=\"suspended\"", InvokeEditTopology(host));
                Assert.Contains("GUI DeviceViewPanel ENABLED False", host.Output);
                host.Brick.ChangeUserActionsStateDuringTransfer(false);
                // Ending the transfer lists the functions with suspended="false" and enables the
                // panel again.
                Assert.Contains("suspended=\"false\"", (string)host.Execute("GetFunctions", "<GetFunctionsArgs operationPhase=\"\"/>")[0]);
                Assert.Contains("GUI DeviceViewPanel ENABLED True", host.Output);

                host.RunLine("SetUserInfo <SetUserInfoArgs projectName=\"P\" userName=\"U\" userLevel=\"observer\"/>");
                // At the observer level the refusal reason is "disabled" instead of "suspended".
                Assert.Contains("reason=\"disabled\"", InvokeEditTopology(host));
            }
        }

        private static string InvokeEditTopology(BrickHost host)
        {
            return (string)host.Execute("InvokeFunctionRequest", "<InvokeFunctionArgs functionId=\"3\"/>")[0];
        }

        private static string Authorize(BrickHost host, string serviceId, params object[] serviceArgs)
        {
            // A bare service id is sent on its own; any extra arguments go as a second element
            // holding the array, which is how Upload gets its invoke id.
            object[] arguments = serviceArgs.Length == 0 ? new object[] { serviceId } : new object[] { serviceId, serviceArgs };
            object[] result = host.Execute("CheckIsServiceAuthorized", arguments);
            // The first result must be true; the second is the verdict, such as ServiceAccepted or
            // ServiceRejected.
            Assert.Equal(true, result[0]);
            return result[1].ToString();
        }

        private static string AuthorizeSilently(BrickHost host, string serviceId, params object[] serviceArgs)
        {
            // The Output length before the call marks where this call's own log lines start.
            int before = host.Output.Length;
            string answer = Authorize(host, serviceId, serviceArgs);
            Assert.DoesNotContain("DIALOG", host.Output.Substring(before));
            return answer;
        }

        private static void WaitFor(BrickHost host, string line)
        {
            // Polls until the line appears or 10000 runs out; the assert then reports a timeout as
            // a missing line.
            BrickHost.WaitUntil(() => host.Output.Contains(line), 10000);
            Assert.Contains(line, host.Output);
        }
    }
}
