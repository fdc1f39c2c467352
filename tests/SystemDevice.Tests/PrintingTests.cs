/*
 * Checks printing: the system prints its topology table, and each drive answers parameter tables
 * for one group. The first test runs SelectPrintableData into a temporary file and reads the XML
 * report back. The other tests ask a drive directly, through GetDataToPrint in Table or through
 * the DeviceGetParameterTableToPrint service. Data, NestedTables and Rows flatten the report into
 * strings of labels, background colours and id=value pairs, so a whole table compares in one
 * assertion.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CD.PrintManager.Architecture;
using RENLAVO.SysDev.Architecture;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>Printing the topology table and the drives' parameter tables (issue 20).</summary>
    public class PrintingTests
    {
        private const string ConnexionStatus = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#ConnexionStatus|ATB#value";

        [Fact]
        public void SelectPrintableDataPrintsTheTopologyTableThenTheParameterTablesOfEachDrive()
        {
            // GetTempFileName creates the file, so the finally block deletes it even when an
            // assertion fails.
            string report = Path.GetTempFileName();
            try
            {
                using (BrickHost host = new BrickHost())
                {
                    host.Identify();
                    Assert.Equal(2, host.Brick.SubDevices.Count);
                    host.RunLine("SelectPrintableData " + report);
                    // The log line names the print hierarchy file, the count 5 and the report
                    // path.
                    Assert.Contains("PRINT PrintableHierarchy.xml 5 " + report, host.Output);
                    Assert.DoesNotContain("ERROR", host.Output);
                }
                // The report is read only after the host is disposed.
                XElement print = XElement.Load(report);

                XElement topology = Data(print, "System", "Topology").Element("TopologyTable");
                // One TopologyInfo row per drive, with its descriptor and value joined by '='.
                Assert.Equal(new[] { "Slot 1=RD100 Drive1", "Slot 2=RD100S Drive2" },
                    topology.Elements("TopologyInfo").Select(r => r.Attribute("descriptor").Value + "=" + r.Attribute("value").Value));

                // The Menu group: a nested table per sub-group, in the offline colour; values with their unit, coloured by it
                XElement menu = Data(print, "DEV#1", "Menu").Element("ParameterTable");
                Assert.Equal(new[] { "Code", "Value" }, menu.Element("TableHeader").Elements().Select(c => c.Attribute("id").Value));
                // Offline, both nested tables have the background #B0C4DE.
                Assert.Equal(new[] { "Ramps #B0C4DE: ACC=3 s, DEC=3 s", "Speed #B0C4DE: HSP=50 Hz" }, NestedTables(menu));
                // The last Attribute cell in the table carries its own background, #FFF0D0, apart
                // from the nested tables' colour.
                Assert.Equal("#FFF0D0", menu.Descendants("Attribute").Last().Attribute("bgcolor").Value);

                // The Settings configuration, filtered on the unit "s"
                Assert.Equal("ACC=3 s, DEC=3 s", Rows(Data(print, "DEV#2", "Ramps").Element("ParameterTable")));
            }
            finally
            {
                File.Delete(report);
            }
        }

        [Fact]
        public void TheParameterTableFollowsTheConnectionAndTheSortAndIsEmptyForAnUnknownGroup()
        {
            using (BrickHost host = new BrickHost())
            {
                host.Identify();
                SystemDeviceBrick system = host.Brick;
                Assert.Equal(2, system.SubDevices.Count);
                DeviceBrick drive = (DeviceBrick)system.SubDevices["1"];
                // ONLINE changes the nested tables' colour to #FFA500.
                system.ExtraDataParametersManager.GetAttribute(ConnexionStatus).ChangeFromString(this, "ONLINE");
                drive.ParametersManager.GetAttribute("MDL#DeviceParameters|CFG#Settings|PRM#DEC|ATB#Value").ChangeFromString(this, "2");

                // Once DEC becomes 2 it is listed before ACC=3, so the row order follows the
                // values rather than the earlier ACC, DEC order.
                Assert.Equal(new[] { "Ramps #FFA500: DEC=2 s, ACC=3 s", "Speed #FFA500: HSP=50 Hz" },
                    NestedTables(Table(drive, "Menu", null)));

                // An unknown group gives back a table with id Empty and no Parameter rows instead
                // of failing.
                XElement empty = Table(drive, "NoSuchGroup", null);
                Assert.Equal("Empty", empty.Attribute("id").Value);
                Assert.Empty(empty.Elements("Parameter"));
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        [Fact]
        public void ParametersLackingTheColumnAttributeAreSortedFirstAndKeepTheirGroups()
        {
            using (BrickHost host = new BrickHost())
            {
                host.Identify();
                DeviceBrick drive = (DeviceBrick)host.Brick.SubDevices["1"];
                // A bitmap tree column, sorted, whose Hidden property hides a row; Note has no Value attribute
                drive.ExtraDataParametersManager.LoadModelFromResource("Check", "<Models><Model id='CheckPM'>"
                    + "<Configuration id='Status'><Parameter id='ETA'><Attribute id='Value' type='String' default='RDY'>"
                    + "<Property id='State' type='String' default='ok'/><Property id='Hidden' type='Boolean' default='false'/></Attribute></Parameter>"
                    + "<Parameter id='Note'><Attribute id='Text' type='String' default='n'/></Parameter></Configuration>"
                    + "<Group id='Menu'><Group id='Drive'><ParameterRef path='CFG#Status|PRM#ETA'/><ParameterRef path='CFG#Status|PRM#Note'/></Group>"
                    + "<Group id='Notes'><ParameterRef path='CFG#Status|PRM#Note'/></Group></Group></Model>"
                    + "<Model id='CheckGrid'><Configuration id='GridSetting'><Attribute id='GridMode' type='String' default='Hierarchical'/>"
                    + "<Attribute id='HideNodeWithNoChild' type='String' default='true'/><Parameter id='Value'>"
                    + "<Attribute id='EditParamAttribName' type='String' default='Value'/><Attribute id='ColumnDisplayType' type='String' default='Tree'/>"
                    + "<Attribute id='StyleType' type='String' default='Bitmap'/><Attribute id='StyleElementType' type='String' default='Attribute'/>"
                    + "<Attribute id='StyleElementName' type='String' default='State'/><Attribute id='Styles' type='String' default='ok=ok.bmp'/>"
                    + "<Attribute id='HideRowElementType' type='String' default='Attribute'/><Attribute id='HideRowElementName' type='String' default='Hidden'/>"
                    + "<Attribute id='HideRowElementValue' type='String' default='true'/><Attribute id='SortOrder' type='Int32' default='1'/>"
                    + "</Parameter></Configuration></Model></Models>", null);

                // The service receives the model, a false flag, the name "Check", the group id and
                // the grid model, and answers the table XML as its first result.
                object[] table = drive.ExecuteSynchronousDeviceService("DeviceGetParameterTableToPrint", drive.ExtraDataParametersManager.GetModel("CheckPM"),
                    false, "Check", "Menu", drive.ExtraDataParametersManager.GetModel("CheckGrid"));

                Assert.DoesNotContain("ERROR", host.Output);
                // Note, lacking the Value attribute, is listed before ETA and still appears in
                // both of its groups. ETA's Value cell reads its State property, "ok", instead of
                // its value RDY.
                Assert.Equal(new[] { "Drive: Note=Note, ETA=ok", "Notes: Note=Note" },
                    XElement.Parse((string)table[0]).Elements("NestedTable").Select(n => n.Attribute("label").Value + ": " + Rows(n)));
            }
        }

        /// <summary>The parameters list of an element as the print manager asks the drive for it (filter on the Value column's unit).</summary>
        private static XElement Table(DeviceBrick drive, string elementId, string unit)
        {
            // Asks the ParametersList provider for the SettingsTable of the element; with a null
            // unit, no filter is sent.
            PrintableData data = new PrintableData("Table") { ProviderId = "ParametersList", DataSourceId = elementId, RepresentationId = "SettingsTable" };
            if (unit != null)
            {
                data.FilterSettings["Value"] = unit;
            }
            // The request dictionary is keyed by the printable data's Id.
            return XElement.Parse(drive.GetDataToPrint(new Dictionary<string, PrintableData> { { data.Id, data } }));
        }

        private static XElement Data(XElement print, string model, string id)
        {
            // Single requires exactly one Model and one Data with those ids, so a duplicate or a
            // missing entry fails here.
            return print.Descendants("Model").Single(m => m.Attribute("id").Value == model)
                .Elements("Data").Single(d => d.Attribute("id").Value == id);
        }

        private static IEnumerable<string> NestedTables(XElement table)
        {
            return table.Elements("NestedTable").Select(n => n.Attribute("label").Value + " " + n.Attribute("bgcolor").Value + ": " + Rows(n));
        }

        private static string Rows(XElement table)
        {
            // Each row's value is the Attribute cell whose colId is Value; Single fails if a row
            // has none or several.
            return string.Join(", ", table.Elements("Parameter").Select(p => p.Attribute("id").Value + "="
                + p.Elements("Attribute").Single(a => a.Attribute("colId").Value == "Value").Attribute("value").Value));
        }
    }
}
