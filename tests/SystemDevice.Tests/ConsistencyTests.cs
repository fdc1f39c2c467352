/*
 * Runs the installation's consistency check on hosts whose PS3DB.xml is replaced by given keys,
 * and on the shipped data. Check runs the check on its own STA thread, where a WinForms timer
 * finds the report dialog, copies its text and closes it. CheckWith gathers into an Outcome the
 * result, the dialog text, the ConsistencyError attribute, the host output and the GetFunctions
 * answer. Errors must prohibit the functions; warnings alone or clean data must leave them
 * allowed.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using ArchitectureLayer.Architecture;
using ParametersManager.Architecture;
using RENLAVO.SysDev.Architecture;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>The consistency check of the installation's components (SystemDeviceBrick.CheckConsistencyAlgorythm).</summary>
    public class ConsistencyTests
    {
        [Fact]
        public void ErrorsAreShownInTheDialogWhichClosesAndAllFunctionsAreProhibited()
        {
            // Two components share the id Drive1 and the address 1, and the second has no type,
            // which yields errors 003 and 002 and warning 102.
            Outcome outcome = CheckWith("<Key name=\"ComponentsDatas\"><Components>" +
                "<Component id=\"Drive1\" type=\"RD100\" address=\"1\"/><Component id=\"Drive1\" address=\"1\"/></Components></Key>");

            Assert.False(outcome.Result);
            // In the dialog each header is followed by " : " and a "\n" before the message.
            Assert.Contains("Error 003 : \nThe component Drive1 has no type.", outcome.DialogText);
            Assert.Contains("Error 002 : \nThe component id Drive1 is used by 2 components.", outcome.DialogText);
            Assert.Contains("Warning 102 : \nThe components Drive1 and Drive1 use the same address 1 .", outcome.DialogText);
            // The stored ConsistencyError text carries "\b " before the header.
            Assert.Contains("\\b Error 002 :", outcome.ConsistencyError);
            Assert.Contains("FUNCTIONS prohibited", outcome.Output);
            Assert.Contains("prohibited=\"true\"", outcome.Functions);
        }

        /// <summary>Codes from 100 are warnings; no ComponentsDatas at all is reported as error 000.</summary>
        [Theory]
        [InlineData("<Key name=\"ComponentsDatas\"><Components><Component id=\"A\" type=\"T\" address=\"1\"/>" +
            "<Component id=\"B\" type=\"T\" address=\"1\"/></Components></Key>", true, "Warning 102 :")]
        [InlineData("", false, "Error 000 :")]
        public void WarningsLeaveTheFunctionsAllowedAndMissingComponentsDataIsAnError(string keys, bool expected, string header)
        {
            // First row: two distinct ids on one address give only a warning, so the result is
            // true and prohibited="false" appears. Second row: an empty PS3DB root gives error
            // 000, a false result and no prohibited="false".
            Outcome outcome = CheckWith(keys);

            Assert.Equal(expected, outcome.Result);
            Assert.Contains(header, outcome.DialogText);
            Assert.Equal(expected, outcome.Functions.Contains("prohibited=\"false\""));
        }

        [Fact]
        public void ShippedComponentsHaveNoErrorNoDialogAndFunctionsStayAllowed()
        {
            using (BrickHost host = new BrickHost())
            {
                string dialogText;
                // On the shipped data the timer never finds a dialog, so the text stays null and
                // ConsistencyError is an empty string.
                Assert.True(Check(host.Kernel, out dialogText));
                Assert.Null(dialogText);
                Assert.Equal(string.Empty, ConsistencyError(host.Kernel));
                Assert.DoesNotContain("FUNCTIONS prohibited", host.Output);
            }
        }

        /// <summary>
        /// CheckWith fills each field in turn; DialogText is passed as an out argument, which a
        /// field allows.
        /// </summary>
        private sealed class Outcome
        {
            public bool Result;
            public string DialogText;
            public string ConsistencyError;
            public string Output;
            public string Functions;
        }

        /// <summary>Starts the host on a copy of data/ whose PS3DB.xml holds the given keys and runs the check.</summary>
        private static Outcome CheckWith(string ps3DatabaseKeys)
        {
            // The whole file is replaced by a PS3DB root that holds only the given keys.
            using (BrickHost host = BrickHost.OnChangedData("PS3DB.xml", text => "<PS3DB>" + ps3DatabaseKeys + "</PS3DB>"))
            {
                Outcome outcome = new Outcome();
                outcome.Result = Check(host.Kernel, out outcome.DialogText);
                outcome.ConsistencyError = ConsistencyError(host.Kernel);
                // An empty operationPhase asks for the functions as XML, which is searched for the
                // prohibited attributes.
                outcome.Functions = (string)host.Kernel.ServicesManager.ExecuteInternalService(
                    "GetFunctions", new object[] { "<GetFunctionsArgs operationPhase=\"\"/>" })[0];
                // The output is read last, so it includes what the check and GetFunctions wrote.
                outcome.Output = host.Output;
                return outcome;
            }
        }

        /// <summary>
        /// Runs the check on its own thread; a timer of that thread reads the text of the report dialog once it is
        /// shown and presses its button. Null text when no dialog was shown.
        /// </summary>
        private static bool Check(Kernel kernel, out string dialogText)
        {
            SystemDeviceBrick brick = kernel.ElementsProvider.GetElement<SystemDeviceBrick>(
                kernel.DomainId + "#SystemDeviceModule#SystemDevice");
            bool result = false;
            string text = null;
            Exception failure = null;
            // A Forms timer ticks only while a message loop runs on its own thread, so the check
            // runs on a new thread where a dialog shown during the check lets the timer find it.
            Thread thread = new Thread(() =>
            {
                using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
                {
                    // The open forms are polled every 50 ms.
                    timer.Interval = 50;
                    timer.Tick += (sender, e) =>
                    {
                        foreach (Form form in Application.OpenForms)
                        {
                            // Find searches nested controls, and a form counts only when it is
                            // visible with exactly one text box and one button of these names.
                            Control[] boxes = form.Controls.Find("txtBoxErrorMessages", true);
                            Control[] buttons = form.Controls.Find("butClose", true);
                            if (form.Visible && boxes.Length == 1 && buttons.Length == 1)
                            {
                                // The timer is stopped and the text copied before the click, so no
                                // later tick runs and the text is taken while the dialog is still
                                // open.
                                timer.Stop();
                                text = boxes[0].Text;
                                ((Button)buttons[0]).PerformClick();
                                return;
                            }
                        }
                    };
                    timer.Start();
                    try
                    {
                        result = brick.CheckConsistencyAlgorythm();
                    }
                    catch (Exception e)
                    {
                        // The exception is stored and asserted null on the calling thread, because
                        // a failing assert inside the thread would not reach the test runner.
                        failure = e;
                    }
                }
            });
            // A background thread cannot keep the test process alive if the dialog never closes
            // and the join times out.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Joining for at most 60 seconds turns a dialog that is never closed into a failed
            // assert instead of a hang.
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the consistency dialog was not closed");
            Assert.Null(failure);
            dialogText = text;
            return result;
        }

        private static string ConsistencyError(Kernel kernel)
        {
            // The brick id is built from the kernel's DomainId and the extra data parameter
            // model's name.
            return kernel.ElementsProvider.GetElement<ParametersManagerBrick>(
                    kernel.DomainId + "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel")
                .GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#ConsistencyErrorMessages|ATB#ConsistencyError")
                .AsString();
        }
    }
}
