/*
 * Exercises three kinds of comparison through the host's services. The first compares instance
 * data with itself and with an XML copy that has one value changed. The second sets project
 * compare mode through environment attributes and follows the RemoveProjectCompare function as it
 * is shown, run and hidden again. The third runs an online compare against the simulated drives,
 * first with every drive answering and then with none. Run returns only the output of one command
 * line, Changed rewrites a single Value element by its path, and RemoveProjectCompareHidden reads
 * the hidden state while asserting that the enabled state is always its opposite.
 */
using System.Linq;
using System.Xml;
using ParametersManager.Architecture;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>Compare: the project with another instance's data, with another project, with the drives.</summary>
    public class CompareTests
    {
        /// <summary>
        /// The prefix ends with "ATB#" so that callers append the attribute name, as in States +
        /// "CompareMode".
        /// </summary>
        private const string States = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#";
        /// <summary>
        /// The online compare expects this path to differ, with project value 3 and drive value 5;
        /// the instance data test changes it to "4".
        /// </summary>
        private const string DriveAcc = "DEV#2|MDL#DeviceParameters|CFG#Settings|PRM#ACC|ATB#Value";
        private const string Slot1Name = "System|MDL#Topology|CFG#System_Current|CFG#1_Current|PRM#DeviceName|ATB#value";

        [Fact]
        public void InstanceDataComparedWithItselfIsEqualAndWithAChangedCopyDifferent()
        {
            using (BrickHost host = new BrickHost())
            {
                // Identification must succeed first so that both sub devices exist before their
                // data is taken.
                Assert.True(host.Identify());
                Assert.Equal(2, host.Brick.SubDevices.Count);
                // The result is an XML string whose Value elements carry a path and a value
                // attribute, which is the form Changed relies on.
                string data = (string)host.Execute("GetInstanceData")[0];

                Assert.Equal("True", host.Execute("CompareInstanceData", data)[0]);
                // Even with a difference, RemoveProjectCompare stays disabled because no project
                // compare mode has been set in this test.
                Assert.Equal("False", host.Execute("CompareInstanceData", Changed(data, DriveAcc, "4"))[0]);
                Assert.Equal(false, host.Functions.GetFunctionState("SystemFunctions", "RemoveProjectCompare", "Status.enabled"));
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        [Fact]
        public void ProjectCompareDifferenceShowsRemoveProjectCompareWhichRemovesTheCompareAndHidesItself()
        {
            using (BrickHost host = new BrickHost())
            {
                IParametersManagerPort environment = host.Brick.ExtraDataParametersManager;
                // The mode and name are set before the data is taken, so every later compare runs
                // as a project compare against "Other".
                environment.GetAttribute(States + "CompareMode").ChangeFromString(this, "PROJECT_COMPARE");
                environment.GetAttribute(States + "ProjectCompareName").ChangeFromString(this, "Other");
                string data = (string)host.Execute("GetInstanceData")[0];

                // Identical data gives "True" and leaves RemoveProjectCompare hidden and disabled.
                Assert.Equal("True", host.Execute("CompareInstanceData", data)[0]);
                Assert.True(RemoveProjectCompareHidden(host));

                // A changed name for slot 1 makes the compare fail and shows the remove function.
                Assert.Equal("False", host.Execute("CompareInstanceData", Changed(data, Slot1Name, "Drive9"))[0]);
                // The expected output line contains the compare name, the changed path and the new
                // value.
                Assert.Contains("COMPARE Other " + Slot1Name + "  | Drive9", host.Output);
                Assert.False(RemoveProjectCompareHidden(host));

                // Running the function clears CompareMode to an empty string and hides the
                // function again, as the next asserts check.
                host.RunAndWait("RemoveProjectCompare");
                Assert.Contains("COMPARE Other removed", host.Output);
                Assert.Equal(string.Empty, environment.GetAttribute(States + "CompareMode").AsString());
                Assert.True(RemoveProjectCompareHidden(host));
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        [Fact]
        public void OnlineCompareShowsTheParametersThatDifferFromTheDrivesAndRestoresUserActions()
        {
            using (BrickHost host = new BrickHost())
            {
                Assert.True(host.Identify());
                Assert.Equal(2, host.Brick.SubDevices.Count);
                // Only the output of this command is searched, so text left by earlier commands
                // cannot satisfy the asserts.
                string output = Run(host, "OnlineCompare");
                Assert.Contains("<Difference path=\"" + DriveAcc + "\" project=\"3\" drive=\"5\" />", output);
                // No difference path for drive 1 may appear in the result.
                Assert.DoesNotContain("DEV#1|", output);
                // IndexOf gives -1 when a text is absent, so this fails if "FUNCTIONS restored" is
                // missing or comes before "FUNCTIONS suspended".
                Assert.True(output.IndexOf("FUNCTIONS restored") > output.IndexOf("FUNCTIONS suspended"));

                // No drive answers: the physical reference check fails, nothing is compared
                host.Protocols.Drives.Drives.ToList().ForEach(d => d.Answering = false);
                output = Run(host, "OnlineCompare");
                // With no answering drive, no compare result is written, yet the functions are
                // still suspended and restored.
                Assert.DoesNotContain("SystemOnlineCompareRet", output);
                Assert.True(output.IndexOf("FUNCTIONS restored") > output.IndexOf("FUNCTIONS suspended"));
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        private static string Run(BrickHost host, string line)
        {
            // The output length is recorded before the command so that Substring yields only the
            // text this command appended.
            int start = host.Output.Length;
            host.RunLine(line);
            return host.Output.Substring(start);
        }

        private static string Changed(string data, string path, string value)
        {
            // The path goes into the XPath literal between apostrophes, so it must contain none. A
            // path that matches no element makes the cast yield null and SetAttribute throw.
            XmlDocument document = new XmlDocument();
            document.LoadXml(data);
            ((XmlElement)document.SelectSingleNode("//Value[@path='" + path + "']")).SetAttribute("value", value);
            return document.OuterXml;
        }

        private static bool RemoveProjectCompareHidden(BrickHost host)
        {
            // The enabled state is asserted to be the negation of the hidden state, so each call
            // also checks that the two stay consistent.
            bool hidden = (bool)host.Functions.GetFunctionState("SystemFunctions", "RemoveProjectCompare", "Status.hidden");
            Assert.Equal(!hidden, host.Functions.GetFunctionState("SystemFunctions", "RemoveProjectCompare", "Status.enabled"));
            return hidden;
        }
    }
}
