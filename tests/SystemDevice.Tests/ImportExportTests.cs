/*
 * Checks the system brick's import and export: a Loader-format round trip, a nested sub-device,
 * rejected files and buffers, and the PS2 and conversion imports. Each test starts its own
 * BrickHost. The round trips export or save in one host and import into a second one, so the
 * import starts from an empty project. Results are compared through Topology, which flattens each
 * loaded drive's slot, id, current type and ACC, DEC and HSP settings into one string. Import and
 * export go through Execute, whose answers are small XML elements with a success attribute.
 */
using System.Linq;
using System.Xml;
using RENLAVO.SysDev.Architecture;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>Import and export: the loader configuration file of the topology, its format and its round trip (issue 17).</summary>
    public class ImportExportTests
    {
        private const string Settings = "MDL#DeviceParameters|CFG#Settings|PRM#";
        /// <summary>
        /// Namespace of the loader file's root element, used to build a file by hand below.
        /// </summary>
        private const string LoaderNamespace = "http://schemas.devicevendor.example/ML/configuration/1.0";

        [Fact]
        public void ExportThenImportIntoANewProjectRebuildsTheTopologyAndTheDriveSettings()
        {
            string file;
            string exported;
            using (BrickHost host = new BrickHost())
            {
                host.Identify();
                // Drive 2's ACC gets a non-default value that the round trip must bring back.
                host.Brick.SubDevices["2"].ParametersManager.GetAttribute(Settings + "ACC|ATB#Value").ChangeFromString(this, "4.5");
                XmlDocument answer = new XmlDocument();
                answer.LoadXml((string)host.Execute("Export", "<ExportArg formatId=\"Loader\"/>")[0]);
                Assert.Equal("True", answer.DocumentElement.GetAttribute("success"));
                // The answer element wraps the file; its inner XML is the file itself, reused
                // later as import input.
                file = answer.DocumentElement.InnerXml;
                // Read before the host is disposed, for comparison with the topology the second
                // host rebuilds.
                exported = Topology(host.Brick);

                host.RunLine("GetFunctions <GetFunctionsArgs operationPhase=\"\"/>");
                foreach (string function in new[] { "Import", "Export", "ImportLoaderData", "ExportLoaderData", "ImportPS2Data", "ImportConversionData" })
                {
                    Assert.Contains("name=\"" + function + "\" provider=\"SystemFunctions\" serviceId=\"" + function + "\"", host.Output);
                }
            }
            // Each drive reads slot, id, type, then ACC, DEC and HSP: 4.5 is the value set above,
            // while 3, 3 and 50 are unchanged.
            Assert.Equal("1 DEV#1 RD100 3 3 50 | 2 DEV#2 RD100S 4.5 3 50", exported);

            using (BrickHost host = new BrickHost())
            {
                // The format is detected from the file content alone, with no formatId given.
                Assert.Equal("<ImportFormat success=\"Loader\" />", host.Execute("GetImportExportFormat", "<ImportArg>" + file + "</ImportArg>")[0]);
                // A configuration slot the drive does not have fails the import, whatever slots follow it
                string badSlotFirst = file.Replace("<ConfigurationSlot ", "<ConfigurationSlot ConfigurationSlotID=\"9\"><CfgFile DataSize=\"2\" CfgFileID=\"009.001\"><Data>33</Data></CfgFile></ConfigurationSlot><ConfigurationSlot ");
                // The whole import answers False, not only the bad slot.
                Assert.Equal("<ImportRet success=\"False\" />", host.Execute("Import", "<ImportArg formatId=\"Loader\">" + badSlotFirst + "</ImportArg>")[0]);
                // The same host then imports the untouched file successfully, so the failed
                // attempt left nothing in the way.
                Assert.Equal("<ImportRet success=\"True\" />", host.Execute("Import", "<ImportArg formatId=\"Loader\">" + file + "</ImportArg>")[0]);
                Assert.Equal(exported, Topology(host.Brick));
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        [Fact]
        public void ADrivesSubDeviceIsExportedInsideItAndItsSettingsAreNotImportedIntoTheDrive()
        {
            string file;
            using (BrickHost host = new BrickHost())
            {
                host.Identify();
                IDeviceBrick second = host.Brick.SubDevices["2"];
                second.ParametersManager.GetAttribute(Settings + "ACC|ATB#Value").ChangeFromString(this, "4.5");
                // Moves drive 2 out of the system's slots and sets it as drive 1's sub-device in
                // slot 2.
                host.Brick.SetSubDevice(null, second.DeviceId, null);
                host.Brick.SubDevices["1"].SetSubDevice("2", second.DeviceId, second);
                XmlDocument answer = new XmlDocument();
                answer.LoadXml((string)host.Execute("Export", "<ExportArg formatId=\"Loader\"/>")[0]);
                Assert.Equal("True", answer.DocumentElement.GetAttribute("success"));
                // The XPath matches only a DEV#2 Device nested inside DEV#1, and it checks the
                // data that the nested drive carries.
                Assert.Equal("342E35", answer.SelectSingleNode("//Device[@DeviceID='DEV#1']/Device[@DeviceID='DEV#2']//Data").InnerText);
                file = answer.DocumentElement.InnerXml;
            }

            // The new project has no sub-device in the drive: the file's one is skipped
            using (BrickHost host = new BrickHost())
            {
                Assert.Equal("<ImportRet success=\"True\" />", host.Execute("Import", "<ImportArg formatId=\"Loader\">" + file + "</ImportArg>")[0]);
                // Only drive 1 is loaded, and its settings stay 3, 3 and 50, so the nested drive's
                // data did not reach it.
                Assert.Equal("1 DEV#1 RD100 3 3 50", Topology(host.Brick));
            }
        }

        [Fact]
        public void AFileWithADriveTypeNoModuleLoadsIsRejectedAndChangesNothing()
        {
            using (BrickHost host = new BrickHost())
            {
                // The system's compatibility data lists RD100 and XY, and XY is the drive type
                // that no module loads.
                string file = "<n1:SystemConfigurationFile xmlns:n1=\"" + LoaderNamespace + "\"><Device DeviceSlot=\"\" DeviceID=\"System\">"
                    + "<DeviceCompatibilityData>RD100,XY</DeviceCompatibilityData><Device DeviceSlot=\"1\" DeviceID=\"DEV#1\">"
                    + "<DeviceCompatibilityData>RD100</DeviceCompatibilityData></Device></Device></n1:SystemConfigurationFile>";

                Assert.Equal("<ImportRet success=\"False\" />", host.Execute("Import", "<ImportArg formatId=\"Loader\">" + file + "</ImportArg>")[0]);
                // The import fails before changing anything: no sub-device exists, and the
                // temporary topology's slot 1 type is still empty.
                Assert.Empty(host.Brick.SubDevices);
                Assert.Equal("", host.Brick.ParametersManager.GetAttribute("MDL#Topology|CFG#System_Temp|CFG#1_Temp|PRM#DeviceType|ATB#value").AsString());
            }
        }

        [Fact]
        public void ABufferThatIsNotXmlOrAnotherExportFormatIsAnsweredFalse()
        {
            using (BrickHost host = new BrickHost())
            {
                Assert.Equal("<ImportFormat success=\"\" />", host.Execute("GetImportExportFormat", "not xml")[0]);
                Assert.Equal("<ImportRet success=\"False\" />", host.Execute("Import", "not xml")[0]);
                // Each non-XML call shows one error message box, so exactly two such lines appear.
                Assert.Equal(2, host.Output.Split('\n').Count(l => l.StartsWith("DIALOG MessageBox Error")));
                // An export format the brick does not know is answered False.
                Assert.Equal("<ExportRet success=\"False\" />", host.Execute("Export", "<ExportArg formatId=\"Other\"/>")[0]);
                // An export buffer naming no format has the default one
                Assert.Equal("DefaultFormat", typeof(SystemDeviceBrick).Assembly.GetType("RENLAVO.SysDev.System.GetImportExportFormat")
                    .GetMethod("GetExportFormat").Invoke(null, new object[] { "<ExportArg/>" }));
            }
        }

        [Fact]
        public void PS2AndConversionImportsEndWithTheConvertedTopologyApplied()
        {
            string[] saved = new string[2];
            string imported;
            using (BrickHost host = new BrickHost())
            {
                Assert.Equal("<ImportRet success=\"True\" />", host.Execute("Import", "<ImportArg formatId=\"PS2Import\"><PS2Configuration>"
                    + "<Drive slot=\"1\" type=\"RD100S\" name=\"Mixer\"><Parameter id=\"ACC\" value=\"9\"/></Drive></PS2Configuration></ImportArg>")[0]);
                // The project is saved after each PS2 import, and both saves become conversion
                // sources later.
                saved[0] = host.Kernel.SaveProject().DocumentElement.OuterXml;
                // The second PS2 import replaces the first: slot 1 becomes an RD100 with ACC 7,
                // and slot 3 an RD100S with unchanged values.
                Assert.Equal("<ImportRet success=\"True\" />", host.Execute("Import", "<ImportArg formatId=\"PS2Import\"><PS2Configuration>"
                    + "<Drive slot=\"1\" type=\"RD100\" name=\"Pump\"><Parameter id=\"ACC\" value=\"7\"/></Drive>"
                    + "<Drive slot=\"3\" type=\"RD100S\" name=\"Fan\"/></PS2Configuration></ImportArg>")[0]);
                imported = Topology(host.Brick);
                saved[1] = host.Kernel.SaveProject().DocumentElement.OuterXml;
            }
            Assert.Equal("1 DEV#1 RD100 7 3 50 | 3 DEV#3 RD100S 3 3 50", imported);

            using (BrickHost host = new BrickHost())
            {
                // A second conversion in the session converts its own project only
                foreach (string project in saved)
                {
                    Assert.Equal("<ImportRet success=\"True\" />", host.Execute("Import", "<ImportArg formatId=\"Conversion\"><DeviceConversion>"
                        + "<SourceDTMInformation>" + project + "</SourceDTMInformation></DeviceConversion></ImportArg>")[0]);
                }
                Assert.Equal(imported, Topology(host.Brick));
                // The drive name from the PS2 file survives into the current topology.
                Assert.Equal("Fan", host.Brick.ParametersManager.GetAttribute("MDL#Topology|CFG#System_Current|CFG#3_Current|PRM#DeviceName|ATB#value").AsString());
                // After the conversions, no DeviceConversionModule element remains in the kernel's
                // domain.
                Assert.Null(host.Kernel.ElementsProvider.GetElement(host.Kernel.DomainId + "#DeviceConversionModule"));
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        /// <summary>Each loaded drive: slot, id, type (current topology) and settings, ordered by slot.</summary>
        private static string Topology(SystemDeviceBrick brick)
        {
            // Slots are sorted by their string keys, so "10" would come before "2". The type comes
            // from the system's Current topology and the settings from each drive's own
            // parameters.
            return string.Join(" | ", brick.SubDevices.OrderBy(s => s.Key).Select(s => string.Join(" ", s.Key, s.Value.DeviceId,
                brick.ParametersManager.GetAttribute("MDL#Topology|CFG#System_Current|CFG#" + s.Key + "_Current|PRM#DeviceType|ATB#value").AsString(),
                string.Join(" ", new[] { "ACC", "DEC", "HSP" }.Select(p => s.Value.ParametersManager.GetAttribute(Settings + p + "|ATB#Value").AsString())))));
        }
    }
}
