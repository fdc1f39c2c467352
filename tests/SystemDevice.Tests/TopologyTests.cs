/*
 * Tests of the system device's topology against a simulated host with two drives. Identification
 * loads one device module per answering drive; an edit written into the temporary configuration
 * and applied with ApplyTopology reloads only the slots that changed. Identifications that get no
 * answer, or get a type no module loads, show error dialogs, and the predefined topology is
 * applied only when no project file was opened. Each test builds a BrickHost, runs commands such
 * as DeepIdentify, and checks the brick's SubDevices, its parameter tree and the host's text
 * output. A TopologyRecorder captures the arguments of the before and after hooks so the tests can
 * see which modules were unloaded and loaded.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ArchitectureLayer.Services;
using Devices.Simulation;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.System;
using ScopeGUI.tools;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>Topology: identify the drives, load their device modules, edit and apply the topology.</summary>
    public class TopologyTests
    {
        /// <summary>
        /// Path prefix of the temporary topology configuration; a slot number and "_Temp" follow
        /// it, so Temp + "3_Temp|..." addresses slot 3.
        /// </summary>
        private const string Temp = "MDL#Topology|CFG#System_Temp|CFG#";

        [Fact]
        public void IdentifyLoadsADeviceModulePerDriveAndEditingUnloadsAndLoadsThem()
        {
            using (BrickHost host = new BrickHost())
            {
                SystemDeviceBrick brick = host.Brick;
                // Registered before Identify so that the first topology application is already
                // captured in Calls.
                TopologyRecorder recorder = Record(host, brick);
                int applied = 0;
                brick.TopologyApplied += () => applied++;

                Assert.True(host.Identify());

                // Keys are sorted so the check does not depend on the order in which SubDevices
                // enumerates them.
                Assert.Equal(new[] { "1", "2" }, brick.SubDevices.Keys.OrderBy(k => k));
                foreach (KeyValuePair<string, IDeviceBrick> slot in brick.SubDevices)
                {
                    Assert.Equal("DEV#" + slot.Key, slot.Value.DeviceId);
                    Assert.Same(brick, slot.Value.ParentDevice);
                    Assert.Equal(slot.Key, slot.Value.SlotId);
                }
                // Identification runs each hook once, with nothing unloaded and each drive mapped
                // to its device module's data path.
                Assert.Equal(new[] { "Before {} {DEV#1=data\\RD100, DEV#2=data\\RD100}", "After {} {DEV#1=data\\RD100, DEV#2=data\\RD100}" }, recorder.Calls);
                Assert.Equal(1, applied);
                // The name read from slot 2's current configuration shows that the identified
                // drive data reached the parameters.
                Assert.Equal("Drive2", brick.ParametersManager.GetAttribute("MDL#Topology|CFG#System_Current|CFG#2_Current|PRM#DeviceName|ATB#value").AsString());

                host.RunAndWait("EditTopologyDialogService");
                Assert.Contains("GUI EditTopologyDialog MODE Update", host.Output);
                Assert.Contains("DIALOG EditTopologyDialog", host.Output);

                // The dialog's part: drive 2 taken out, a drive put in slot 3
                IDeviceBrick first = brick.SubDevices["1"];
                // Cleared so that Calls[0] below is the edit's Before call and not
                // identification's.
                recorder.Calls.Clear();
                brick.PrepareForEditTopology(false);
                // After PrepareForEditTopology the edits go into the temporary configuration: an
                // empty device type takes slot 2 out and RD100 puts a drive in slot 3.
                brick.ParametersManager.GetAttribute(Temp + "2_Temp|PRM#DeviceType|ATB#value").ChangeFromString(this, "");
                brick.ParametersManager.GetAttribute(Temp + "3_Temp|PRM#DeviceType|ATB#value").ChangeFromString(this, "RD100");
                brick.ApplyTopology(true);

                Assert.Equal(new[] { "1", "3" }, brick.SubDevices.Keys.OrderBy(k => k));
                // Slot 1 did not change, so it keeps the very same IDeviceBrick instance and is
                // not reloaded.
                Assert.Same(first, brick.SubDevices["1"]);
                // The removed drive's domain element is gone from the kernel's elements.
                Assert.Null(host.Kernel.ElementsProvider.GetElement("Domain#DEV#2"));
                Assert.Equal(new[] { "DEV#1", "DEV#3" }, ((TreeElement)brick.DevicePMTree).ChildKeys.OrderBy(k => k));
                // Only the changed slots show up: slot 2 as unloaded and slot 3 as loaded, slot 1
                // in neither.
                Assert.Equal("Before {DEV#2=data\\RD100} {DEV#3=data\\RD100}", recorder.Calls[0]);
                Assert.Equal(2, applied);
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        [Fact]
        public void IdentifyShowsTheErrorDialogWhenNoDriveAnswersOrNoneHasADeviceModule()
        {
            using (BrickHost host = new BrickHost())
            {
                SystemDeviceBrick brick = host.Brick;
                Assert.True(host.Identify());
                IList<SimulatedDrive> drives = host.Protocols.Drives.Drives;

                // Still connected, the drives stop answering: the topology is kept
                drives.ToList().ForEach(d => d.Answering = false);
                host.RunAndWait("DeepIdentify");
                Assert.Contains("DIALOG ErrorMessageDisplayPanel Error2002", host.Output);
                Assert.Equal(2, brick.SubDevices.Count);

                // They answer again with a type no device module loads: the drives are unloaded
                drives.ToList().ForEach(d => { d.Answering = true; d.DeviceType = "XY"; });
                host.RunAndWait("DeepIdentify");
                Assert.Contains("DIALOG ErrorMessageDisplayPanel Error2003", host.Output);
                Assert.Empty(brick.SubDevices);
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        [Fact]
        public void LoadPredefinedTopolgyAppliesTheDataFileOnlyWhenNoProjectWasOpened()
        {
            // A temporary file serves as the project path; the finally block deletes it even when
            // an assertion fails.
            string project = Path.GetTempFileName();
            try
            {
                using (BrickHost host = new BrickHost())
                {
                    // The project is saved before the predefined topology is loaded, so it holds
                    // no drives; this host was not opened from a project, so the load then applies
                    // two slots.
                    host.Kernel.SaveProject(project);
                    host.Brick.LoadPredefinedTopolgy();
                    Assert.Equal(new[] { "1", "2" }, host.Brick.SubDevices.Keys.OrderBy(k => k));
                }
                // Opened from the saved project, the host skips the predefined topology and keeps
                // the project's empty one.
                using (BrickHost host = new BrickHost(project))
                {
                    host.Brick.LoadPredefinedTopolgy();
                    Assert.Empty(host.Brick.SubDevices);
                    Assert.DoesNotContain("ERROR", host.Output);
                }
            }
            finally
            {
                File.Delete(project);
            }
        }

        private static TopologyRecorder Record(BrickHost host, SystemDeviceBrick brick)
        {
            TopologyRecorder recorder = new TopologyRecorder(brick);
            // Registering with the kernel's service manager is what routes the brick's topology
            // hooks to the recorder.
            host.Kernel.ServicesManager.RegisterSynchronousService(recorder);
            return recorder;
        }

        /// <summary>A TopologyService that records its hooks' calls (registered last, so the one the brick runs).</summary>
        private sealed class TopologyRecorder : TopologyService
        {
            /// <summary>
            /// One entry per hook call, in call order, as "Before {unloaded} {loaded}" or "After
            /// {unloaded} {loaded}".
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            public TopologyRecorder(IServiceOwner owner) : base(owner)
            {
            }

            protected override void BeforeTopologyUpdate(Dictionary<string, string> unloaded, Dictionary<string, string> loaded)
            {
                Calls.Add("Before " + Text(unloaded) + " " + Text(loaded));
            }

            protected override void AfterTopologyUpdate(Dictionary<string, string> unloaded, Dictionary<string, string> loaded)
            {
                Calls.Add("After " + Text(unloaded) + " " + Text(loaded));
            }

            private static string Text(Dictionary<string, string> modules)
            {
                // Sorted by key so the text is deterministic; two drives give "{DEV#1=data\RD100,
                // DEV#2=data\RD100}" and an empty dictionary gives "{}".
                return "{" + string.Join(", ", modules.OrderBy(m => m.Key).Select(m => m.Key + "=" + m.Value)) + "}";
            }
        }
    }
}
