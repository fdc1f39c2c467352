// Stand-in for the device library that a drive's maker ships with its device modules: the device-side services that
// the System Device brick runs by id (loaded by DeviceServicesManager from the assemblies that a module context's
// <DeviceServices> names). They act on the simulated drives behind the stand-in protocols manager.
namespace Devices.Services
{
}
