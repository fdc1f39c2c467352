/*
 * Starts the brick in a host and checks that GetDeviceInfo returns the GetDeviceInfo.xml data
 * file, with its {rootPath} placeholder replaced by the kernel's absolute bin path, and that
 * nothing is logged as ERROR.
 */
using System.IO;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>The brick started as the example host starts it.</summary>
    public class HostTests
    {
        [Fact]
        public void StartedBrickAnswersGetDeviceInfoWithTheDataFile()
        {
            using (BrickHost host = new BrickHost())
            {
                Assert.NotNull(host.Brick);

                string expected = File.ReadAllText(Path.Combine(host.Root, "data", "SystemDeviceModule", "GetDeviceInfo.xml"))
                    .Replace("{rootPath}", host.Kernel.GetFullAbsoluteBinPath(""));
                Assert.Equal(new object[] { expected }, host.Execute("GetDeviceInfo"));
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }
    }
}
