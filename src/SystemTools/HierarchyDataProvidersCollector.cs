/*
 * Registers a hierarchy device data provider under a device id and releases the providers.
 */
using GroupHierarchyTools.Tools;

namespace RENLAVO.SysDev.SystemTools
{
    public interface IHierarchyDataProvidersCollector
    {
        void SetDeviceDataProvider(string deviceId, IHierarchyDeviceDataProvider deviceDataProvider);
        void ReleaseDeviceDataProviders();
    }
}
