/*
 * Tests of configuration transfer between the system device and its simulated drives. Download
 * writes the devices' settings into each drive, upload reads them back, and refresh reads the
 * drives again while connected. Transfers are refused while connected, and they also fail when the
 * device library lacks the transfer services. Expected gives each slot and parameter a distinct
 * value, SetSettings writes those values and Value reads them, both through the attribute path
 * built by Setting. Because transfers finish asynchronously, the tests wait on the protocol lock
 * count and on service state, and they check the host output for finished notifications and error
 * messages.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Devices.Simulation;
using ParametersManager.Valorizations.Attributes;
using ProtocolsManager.Protocols;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Properties;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>Upload, download and refresh of the drives' configuration.</summary>
    public class TransferTests
    {
        /// <summary>
        /// Parameter ids set on each slot; the position in this array adds to Expected, so ACC adds
        /// 0, DEC adds 1 and HSP adds 2.
        /// </summary>
        private static readonly string[] Settings = { "ACC", "DEC", "HSP" };

        [Fact]
        public void DownloadWritesTheDevicesValuesIntoTheDrivesAndUploadReadsThemBack()
        {
            using (BrickHost host = new BrickHost())
            {
                Assert.True(host.Identify(), "DeepIdentify");
                SystemDeviceBrick brick = host.Brick;
                Assert.Equal(2, brick.SubDevices.Count);
                ProtocolsManagerBrick protocols = host.Protocols;
                // Values built from basis 7.5 are put into the devices before the download.
                SetSettings(brick, 7.5);

                Assert.Contains("success=\"True\"", host.RunAndWait("Download <DownloadArgs invokeId=\"8\"/>", "OnDownloadFinished"));
                foreach (SimulatedDrive drive in protocols.Drives.Drives)
                {
                    foreach (string id in Settings)
                    {
                        string value;
                        Assert.True(drive.TryReadParameter(id, out value));
                        // Each drive holds the value for its own slot, e.g. slot 2 DEC is 7.5 + 20
                        // + 1 = 28.5.
                        Assert.Equal(Expected(drive.Slot, id, 7.5), double.Parse(value, CultureInfo.InvariantCulture));
                    }
                }

                // Overwritten with basis 0.25 so that, after the upload, any 7.5-based value can
                // only have come from the drives.
                SetSettings(brick, 0.25);
                Assert.Contains("<UploadFinished invokeId=\"7\" success=\"True\" />",
                    host.RunAndWait("Upload <UploadArgs invokeId=\"7\"/>", "OnUploadFinished"));
                foreach (string slot in new[] { "1", "2" })
                {
                    foreach (string id in Settings)
                    {
                        Assert.Equal(Expected(int.Parse(slot), id, 7.5), Value(brick, slot, id));
                    }
                }
                // The upload gives the protocol lock back asynchronously, so the test waits until
                // the count reaches zero.
                Assert.True(BrickHost.WaitUntil(() => protocols.LockCount == 0, 10000));

                // After an upload that found the same topology, a later identification applies the drives' topology again
                host.Execute("Import", "<ImportArg formatId=\"Loader\"><n1:SystemConfigurationFile xmlns:n1=\"http://schemas.devicevendor.example/ML/configuration/1.0\">"
                    + "<Device DeviceSlot=\"\" DeviceID=\"System\"><DeviceCompatibilityData>RD100</DeviceCompatibilityData><Device DeviceSlot=\"3\" DeviceID=\"DEV#3\">"
                    + "<DeviceCompatibilityData>RD100</DeviceCompatibilityData></Device></Device></n1:SystemConfigurationFile></ImportArg>");
                // The import replaces the topology with a single drive in slot 3; the DeepIdentify
                // below then restores slots 1 and 2 from the drives.
                Assert.Equal(new[] { "3" }, brick.SubDevices.Keys);
                host.RunAndWait("DeepIdentify");
                Assert.Equal(new[] { "1", "2" }, brick.SubDevices.Keys.OrderBy(k => k));
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        [Fact]
        public void WhileConnectedTransfersAreRefusedAndRefreshReadsTheDrivesAgain()
        {
            using (BrickHost host = new BrickHost())
            {
                Assert.True(host.Identify(), "DeepIdentify");
                SystemDeviceBrick brick = host.Brick;
                Assert.Equal(2, brick.SubDevices.Count);
                ProtocolsManagerBrick protocols = host.Protocols;

                // Offline, refresh only reports that it needs the connection
                Assert.Contains("ERROR Warning " + Resources.SUPPORTED_ONLY_IN_SYNCHRONIZED, host.RunAndWait("RefreshConfiguration", "FINISHED"));

                // Connecting takes one protocol lock and holds it for as long as the connection
                // lasts.
                host.RunAndWait("Connect", "FINISHED Connect");
                Assert.Equal(1, protocols.LockCount);
                string refused = host.RunAndWait("Download <DownloadArgs invokeId=\"8\"/>", "OnDownloadFinished")
                    + host.RunAndWait("Upload <UploadArgs invokeId=\"7\"/>", "OnUploadFinished");
                // A refusal is reported both as user information and as a fatal error, and each
                // transfer still finishes with success False.
                Assert.Contains("ERROR NOTIFY_USER_INFORMATION " + Resources.NOT_SUPPORTED_IN_SYNCHRONIZED, refused);
                Assert.Contains("ERROR Fatal " + Resources.NOT_SUPPORTED_IN_SYNCHRONIZED, refused);
                Assert.Contains("<DownloadFinished invokeId=\"8\" success=\"False\" />", refused);
                Assert.Contains("<UploadFinished invokeId=\"7\" success=\"False\" />", refused);
                // A refused transfer leaves the connection's protocol lock and the user actions as they were
                Assert.True(BrickHost.WaitUntil(() => !host.Kernel.ServicesManager.IsRunning("DownloadServiceAsync"), 10000));
                Thread.Sleep(200);
                Assert.Equal(1, protocols.LockCount);
                Assert.DoesNotContain("DeviceViewPanel ENABLED", refused);

                SimulatedDrive second = protocols.Drives.Drives[1];
                // Written straight into the second drive, so the only way 42.5 can reach the
                // device is through the refresh.
                second.WriteParameter("HSP", "42.5");
                host.RunAndWait("RefreshConfiguration", "FINISHED");
                // Refresh updates the attribute asynchronously, hence the polling wait instead of
                // a direct check.
                Assert.True(BrickHost.WaitUntil(() => Value(brick, second.Slot.ToString(CultureInfo.InvariantCulture), "HSP") == 42.5, 10000));
            }
        }

        [Fact]
        public void ATransferTheDeviceLibraryCannotStartEndsUnsuccessfullyAndGivesTheProtocolBack()
        {
            // A device library that ships no download or upload service
            using (BrickHost host = BrickHost.OnChangedData(Path.Combine("SystemDeviceModule", "module.context"),
                text => Regex.Replace(text, "<Service serviceId=\"(Up|Down)loadSystem\"[^>]*>", "")))
            {
                // Identification still succeeds, because only the UploadSystem and DownloadSystem
                // service entries were stripped from module.context.
                Assert.True(host.Identify(), "DeepIdentify");
                Assert.Contains("<DownloadFinished invokeId=\"8\" success=\"False\" />", host.RunAndWait("Download <DownloadArgs invokeId=\"8\"/>", "OnDownloadFinished"));
                // Each transfer must end with success False rather than hang; the wait below also
                // requires every "FUNCTIONS suspended" in the output to be matched by a "FUNCTIONS
                // restored".
                Assert.Contains("<UploadFinished invokeId=\"7\" success=\"False\" />", host.RunAndWait("Upload <UploadArgs invokeId=\"7\"/>", "OnUploadFinished"));
                // The user actions come back as the drives' lock is given back
                Assert.True(BrickHost.WaitUntil(() => host.Protocols.LockCount == 0
                    && Regex.Matches(host.Output, "FUNCTIONS restored").Count == Regex.Matches(host.Output, "FUNCTIONS suspended").Count, 10000));
            }
        }

        /// <summary>A distinct value per slot and parameter.</summary>
        private static double Expected(int slot, string id, double basis)
        {
            // basis + 10 × slot + position, e.g. slot 1 HSP with basis 7.5 gives 7.5 + 10 + 2 =
            // 19.5; an id not in Settings gives -1 as its position.
            return basis + 10 * slot + Array.IndexOf(Settings, id);
        }

        private static void SetSettings(SystemDeviceBrick brick, double basis)
        {
            foreach (string slot in new[] { "1", "2" })
            {
                foreach (string id in Settings)
                {
                    // Formatted with the invariant culture so that Value parses it the same way
                    // whatever the machine's locale; the brick is passed as the source of the
                    // change.
                    Setting(brick, slot, id).ChangeFromString(brick, Expected(int.Parse(slot), id, basis).ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        private static IAttribute Setting(SystemDeviceBrick brick, string slot, string id)
        {
            // Each slot's setting lives in that sub-device's own parameters manager, under the
            // Value attribute of the Settings configuration.
            return brick.SubDevices[slot].ParametersManager.GetAttribute("MDL#DeviceParameters|CFG#Settings|PRM#" + id + "|ATB#Value");
        }

        private static double Value(SystemDeviceBrick brick, string slot, string id)
        {
            // Parsed with the invariant culture, matching the format SetSettings writes and the
            // format the drives hold.
            return double.Parse(Setting(brick, slot, id).AsString(), CultureInfo.InvariantCulture);
        }
    }
}
