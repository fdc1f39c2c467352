using System;
using System.IO;
using System.Reflection;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>The brick started as the example host starts it.</summary>
    public class HostTests
    {
        [Fact]
        public void StartRegistersTheProvidedServicesAndGetDeviceInfoReturnsTheDataFile()
        {
            using (BrickHost host = new BrickHost())
            {
                IServicesManager services = host.Kernel.ServicesManager;
                SystemDeviceBrick brick = host.Brick;
                Assert.NotNull(brick);

                int count = 0;
                for (Type type = brick.GetType(); type != typeof(Brick); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        Service service = field.GetValue(brick) as Service;
                        if (service == null || !field.IsDefined(typeof(ProvidedServiceAttribute), false))
                        {
                            continue;
                        }
                        bool registered = service is SynchronousService
                            ? services.SynchronousServiceRegistered(service.Id, service.Owner)
                            : services.AsynchronousServiceRegistered(service.Id, service.Owner);
                        Assert.True(registered, field.Name + " (" + service.Id + ") is not registered");
                        count++;
                    }
                }
                Assert.True(count >= 70, count + " provided services");

                string expected = File.ReadAllText(Path.Combine(host.Root, "data", "SystemDeviceModule", "GetDeviceInfo.xml"))
                    .Replace("{rootPath}", host.Kernel.GetFullAbsoluteBinPath(""));
                Assert.Equal(new object[] { expected }, host.Execute("GetDeviceInfo"));
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }
    }
}
