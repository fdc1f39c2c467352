using System.Linq;
using System.Threading;
using System.Xml;
using DD.FM;
using ParametersManager.Architecture;
using ProtocolsManager.Protocols;
using RENLAVO.SysDev.Architecture;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>Compare: the project with another instance's data, with another project, with the drives.</summary>
    public class CompareTests
    {
        private const string States = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#";
        private const string DriveAcc = "DEV#2|MDL#DeviceParameters|CFG#Settings|PRM#ACC|ATB#Value";
        private const string Slot1Name = "System|MDL#Topology|CFG#System_Current|CFG#1_Current|PRM#DeviceName|ATB#value";

        [Fact]
        public void InstanceDataComparedWithItselfIsEqualAndWithAChangedCopyDifferent()
        {
            using (BrickHost host = new BrickHost())
            {
                Identify(host);
                string data = (string)host.Execute("GetInstanceData")[0];

                Assert.Equal("True", host.Execute("CompareInstanceData", data)[0]);
                Assert.Equal("False", host.Execute("CompareInstanceData", Changed(data, DriveAcc, "4"))[0]);
                Assert.Equal(false, Functions(host).GetFunctionState("SystemFunctions", "RemoveProjectCompare", "Status.enabled"));
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        [Fact]
        public void ProjectCompareDifferenceShowsRemoveProjectCompareWhichRemovesTheCompareAndHidesItself()
        {
            using (BrickHost host = new BrickHost())
            {
                IParametersManagerPort environment = Brick(host).ExtraDataParametersManager;
                environment.GetAttribute(States + "CompareMode").ChangeFromString(this, "PROJECT_COMPARE");
                environment.GetAttribute(States + "ProjectCompareName").ChangeFromString(this, "Other");
                string data = (string)host.Execute("GetInstanceData")[0];

                Assert.Equal("True", host.Execute("CompareInstanceData", data)[0]);
                Assert.True(RemoveProjectCompareHidden(host));

                Assert.Equal("False", host.Execute("CompareInstanceData", Changed(data, Slot1Name, "Drive9"))[0]);
                Assert.Contains("COMPARE Other " + Slot1Name + "  | Drive9", host.Output);
                Assert.False(RemoveProjectCompareHidden(host));

                RunAndWait(host, "RemoveProjectCompare");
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
                Identify(host);
                string output = Run(host, "OnlineCompare");
                Assert.Contains("<Difference path=\"" + DriveAcc + "\" project=\"3\" drive=\"5\" />", output);
                Assert.DoesNotContain("DEV#1|", output);
                Assert.True(output.IndexOf("FUNCTIONS restored") > output.IndexOf("FUNCTIONS suspended"));

                // No drive answers: the physical reference check fails, nothing is compared
                host.Kernel.ElementsProvider.GetElement<ProtocolsManagerBrick>(host.Kernel.DomainId + "#Host#ProtocolsManager")
                    .Drives.Drives.ToList().ForEach(d => d.Answering = false);
                output = Run(host, "OnlineCompare");
                Assert.DoesNotContain("SystemOnlineCompareRet", output);
                Assert.True(output.IndexOf("FUNCTIONS restored") > output.IndexOf("FUNCTIONS suspended"));
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        private static string Run(BrickHost host, string line)
        {
            int start = host.Output.Length;
            host.RunLine(line);
            return host.Output.Substring(start);
        }

        private static void Identify(BrickHost host)
        {
            host.RunLine("SetCurrentProtocol <SetCurrentProtocolArgs protocolId=\"ModbusTCP\"/>");
            RunAndWait(host, "DeepIdentify");
            Assert.Equal(2, Brick(host).SubDevices.Count);
        }

        private static void RunAndWait(BrickHost host, string serviceId)
        {
            int start = host.Output.Length;
            host.RunLine(serviceId);
            for (int i = 0; i < 200 && !host.Output.Substring(start).Contains("FINISHED " + serviceId); i++)
            {
                Thread.Sleep(50);
            }
            Assert.Contains("FINISHED " + serviceId, host.Output.Substring(start));
        }

        private static string Changed(string data, string path, string value)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(data);
            ((XmlElement)document.SelectSingleNode("//Value[@path='" + path + "']")).SetAttribute("value", value);
            return document.OuterXml;
        }

        private static bool RemoveProjectCompareHidden(BrickHost host)
        {
            FunctionsManagerBrick functions = Functions(host);
            bool hidden = (bool)functions.GetFunctionState("SystemFunctions", "RemoveProjectCompare", "Status.hidden");
            Assert.Equal(!hidden, functions.GetFunctionState("SystemFunctions", "RemoveProjectCompare", "Status.enabled"));
            return hidden;
        }

        private static FunctionsManagerBrick Functions(BrickHost host)
        {
            return host.Kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(host.Kernel.DomainId + "#Host#FunctionsManager");
        }

        private static SystemDeviceBrick Brick(BrickHost host)
        {
            return host.Kernel.ElementsProvider.GetElement<SystemDeviceBrick>(host.Kernel.DomainId + "#SystemDeviceModule#SystemDevice");
        }
    }
}
