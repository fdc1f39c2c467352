/*
 * Checks the system brick's factory-settings and macro-configuration hierarchies after two drives
 * are identified. The first test reads the hierarchy XML and checks its labels and that nothing is
 * selected. It then marks a drive and a group with Select and hands the edited XML back to an
 * apply method. Offline, only the parameters manager changes; with Synchronized set to YES, the
 * macro values also reach the simulated drive. The second test breaks the schema and expects both
 * apply methods to throw before any drive value changes.
 */
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using Devices.Simulation;
using GroupHierarchyTools.Tools;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.System;
using RENLAVO.SysDev.SystemTools;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>Factory settings and macro configurations of the drives: hierarchy, choice, apply (issue 19).</summary>
    public class FactorySettingsTests
    {
        /// <summary>
        /// Path prefix of a drive's settings parameters; the helpers append an id and "|ATB#Value",
        /// so "HSP" becomes "...|PRM#HSP|ATB#Value".
        /// </summary>
        private const string Settings = "MDL#DeviceParameters|CFG#Settings|PRM#";

        [Fact]
        public void TheChosenGroupsOfTheChosenDrivesGetTheirValuesOfflineAndOnTheDriveOnline()
        {
            using (BrickHost host = new BrickHost())
            {
                // Identify must run first so the brick has its sub-devices; the count check guards
                // the later lookups by slot keys "1" and "2".
                host.Identify();
                SystemDeviceBrick brick = host.Brick;
                Assert.Equal(2, brick.SubDevices.Count);
                IDeviceBrick first = brick.SubDevices["1"];
                IDeviceBrick second = brick.SubDevices["2"];
                HierarchyDataProvidersCollectorDefault collector = new HierarchyDataProvidersCollectorDefault();

                // Each drive with its groups; labels are ids its data provider resolves; nothing selected yet
                XDocument factory = XDocument.Parse(brick.GetFactorySettings(collector));
                // The root holds one DeviceGroupHierarchy per drive, in slot order, each tagged
                // with the drive's deviceId.
                Assert.Equal(new[] { first.FullId, second.FullId }, factory.Root.Elements("DeviceGroupHierarchy").Select(d => (string)d.Attribute("deviceId")));
                Assert.Equal("System", collector.GetDeviceDataProvider(brick.FullId).GetLabel((string)factory.Root.Attribute("label")));
                IHierarchyDeviceDataProvider labels = collector.GetDeviceDataProvider(first.FullId);
                Assert.Equal(new[] { "Factory settings", "Ramps", "Speed" }, Device(factory, first).Descendants("Group").Select(g => labels.GetLabel((string)g.Attribute("label"))));
                // Every element starts as selected="false", so only the Select calls below decide
                // what an apply touches.
                Assert.All(factory.Descendants(), e => Assert.Equal("false", (string)e.Attribute("selected")));
                string labelChanged = null;
                string speedLabel = (string)Group(factory, first, "Speed").Attribute("label");
                labels.SubscribeToLabelValueChanged(speedLabel, (device, label, value) => labelChanged = value);
                // The label's text after its first '|' is a parameter attribute path; writing "Top
                // speed" there must fire the subscribed callback with that value.
                first.ParametersManager.GetAttribute(speedLabel.Substring(speedLabel.IndexOf('|') + 1)).ChangeFromString(this, "Top speed");
                Assert.Equal("Top speed", labelChanged);

                // Offline: drive 2's ramps only; the PM changes, the drive does not
                Value(first, "ACC", "8");
                // Both drives get a non-default value first, so the checks can tell which values
                // the apply overwrote.
                Value(second, "HSP", "70");
                Select(factory, second, "Ramps");
                // Only drive 2's Ramps group is selected, so drive 1 keeps ACC 8, drive 2's ACC
                // goes to 3 and its HSP 70 survives because Speed was not selected.
                brick.ApplyFactorySettings(factory.ToString());
                Assert.Equal(new[] { "8", "3", "50" }, Values(first));
                Assert.Equal(new[] { "3", "3", "70" }, Values(second));
                // The offline apply leaves the simulated drive alone: its ACC still reads 5.
                Assert.Equal("5", Drive(host, 2, "ACC"));

                // Online: drive 1's pump macro configuration, written to the drive too
                XDocument macro = XDocument.Parse(brick.GetMacroConfigurations(collector));
                // Synchronized set to YES is the online state in which the macro apply must also
                // write to the simulated drive.
                brick.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value").ChangeFromString(this, "YES");
                Select(macro, first, "Pump");
                brick.ApplyMacroConfigurations(macro.ToString());
                // The Pump macro sets all three values of drive 1 (10, 10, 45) and replaces its
                // earlier ACC 8, while drive 2 keeps its offline result.
                Assert.Equal(new[] { "10", "10", "45" }, Values(first));
                Assert.Equal(new[] { "3", "3", "70" }, Values(second));
                Assert.Equal("45", Drive(host, 1, "HSP"));
                // Drive 2 was not selected, so its simulated HSP stays 60 even though its
                // parameters manager holds 70.
                Assert.Equal("60", Drive(host, 2, "HSP"));
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        [Fact]
        public void AHierarchyNotValidAgainstTheSchemaIsRefusedBeforeItsDriveChanges()
        {
            using (BrickHost host = new BrickHost())
            {
                host.Identify();
                SystemDeviceBrick brick = host.Brick;
                Assert.Equal(2, brick.SubDevices.Count);
                IDeviceBrick first = brick.SubDevices["1"];
                XDocument factory = XDocument.Parse(brick.GetFactorySettings(new HierarchyDataProvidersCollectorDefault()));
                Value(first, "HSP", "70");
                Select(factory, first, "Speed");
                // "yes" is not a form the schema accepts for selected, so the whole document is
                // invalid even though Speed was selected correctly.
                Group(factory, first, "Ramps").SetAttributeValue("selected", "yes");

                XmlSchemaValidationException refused = Assert.Throws<XmlSchemaValidationException>(() => brick.ApplyFactorySettings(factory.ToString()));
                Assert.Contains("selected", refused.Message);
                // Validation comes before any apply, so HSP keeps the 70 set above.
                Assert.Equal("70", first.ParametersManager.GetAttribute(Settings + "HSP|ATB#Value").AsString());
                // A lone DeviceGroupHierarchy root is refused by the macro apply's schema as well.
                Assert.Throws<XmlSchemaValidationException>(() => brick.ApplyMacroConfigurations("<DeviceGroupHierarchy label=\"x\" deviceId=\"y\"/>"));
            }
        }

        private static XElement Device(XDocument hierarchy, IDeviceBrick device)
        {
            // Single throws when no drive element, or more than one, has the id, so a missing or
            // duplicated drive fails the test here.
            return hierarchy.Root.Elements("DeviceGroupHierarchy").Single(d => (string)d.Attribute("deviceId") == device.FullId);
        }

        private static XElement Group(XDocument hierarchy, IDeviceBrick device, string groupId)
        {
            // Searches every nested Group of the drive, not only its direct children.
            return Device(hierarchy, device).Descendants("Group").Single(g => (string)g.Attribute("groupId") == groupId);
        }

        private static void Select(XDocument hierarchy, IDeviceBrick device, string groupId)
        {
            // Marks the drive's element as well as the group; all other drives and groups keep
            // selected="false".
            Device(hierarchy, device).SetAttributeValue("selected", "true");
            Group(hierarchy, device, groupId).SetAttributeValue("selected", "true");
        }

        private void Value(IDeviceBrick device, string parameterId, string value)
        {
            device.ParametersManager.GetAttribute(Settings + parameterId + "|ATB#Value").ChangeFromString(this, value);
        }

        private static string[] Values(IDeviceBrick device)
        {
            // The values come back in the fixed order ACC, DEC, HSP, which is the order the
            // expected arrays use.
            return new[] { "ACC", "DEC", "HSP" }.Select(p => device.ParametersManager.GetAttribute(Settings + p + "|ATB#Value").AsString()).ToArray();
        }

        private static string Drive(BrickHost host, int slot, string parameterId)
        {
            SimulatedDrive drive = host.Protocols.Drives.FindBySlot(slot);
            string value;
            // Returns null when the simulated drive in that slot has no such parameter.
            return drive.TryReadParameter(parameterId, out value) ? value : null;
        }
    }
}
