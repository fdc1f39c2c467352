/*
 * Keeps a registry of hierarchy device data providers keyed by device id, filled through
 * SetDeviceDataProvider and read back through GetDeviceDataProvider. Releasing and clearing are
 * separate steps. ReleaseDeviceDataProviders calls Release on each stored provider but keeps it
 * registered. Reset empties the registry without releasing anything, so a caller that wants both
 * must release before resetting.
 */
using GroupHierarchyTools.Tools;
using System.Collections.Generic;

namespace RENLAVO.SysDev.SystemTools {

    /// <summary>
	/// Default IHierarchyDataProvidersCollector class.
	/// </summary>
	public class HierarchyDataProvidersCollectorDefault: IHierarchyDataProvidersCollector, IHierarchyDeviceDataProvidersProvider {
        #region Constants

        #region Function Names

        protected const string _FunctionNameSetDeviceDataProvider = "SetDeviceDataProvider";
        protected const string _FunctionNameGetDeviceDataProvider = "GetDeviceDataProvider";

        #endregion

        #region Parameter Names

        protected const string _ParameterNameDeviceId = "deviceId";
        protected const string _ParameterNameDataProvider = "dataProvider";
        
        #endregion

        #region Subscriber Level Error Messages

        protected const string _ErrorMsgParameterCanNotBeNull = "{0}-{1} : parameter \"{2}\" can not be null.";
        protected const string _ErrorMsgParameterCanNotBeNullOrEmpty = "{0}-{1} : parameter \"{2}\" can not be null or empty.";

        #endregion

        #endregion

        #region IHierarchyDataProvidersCollector Members

        /// <summary>
        /// Sets the specified device data provider.
        /// </summary>
        /// <param name="deviceId">Device id.</param>
        /// <param name="deviceDataProvider">Device data provider.</param>
        public void SetDeviceDataProvider(string deviceId, IHierarchyDeviceDataProvider deviceDataProvider) {
            // A null provider or a null or empty id is ignored without error; a known id has its
            // provider replaced, so each id maps to at most one provider.
            bool deviceIdIsNotNull = !string.IsNullOrEmpty(deviceId);
            if ((deviceDataProvider != null) && deviceIdIsNotNull) {
                if (deviceDataProviders.ContainsKey(deviceId)) {
                    deviceDataProviders[deviceId] = deviceDataProvider;
                }
                else {
                    deviceDataProviders.Add(deviceId, deviceDataProvider);
                }
            }
        }

        /// <summary>
        /// Releases the device data providers.
        /// </summary>
        public void ReleaseDeviceDataProviders() {
            // The dictionary is not emptied here, so GetDeviceDataProvider keeps returning the
            // released providers until Reset is called.
            foreach (IHierarchyDeviceDataProvider deviceDataProvider in deviceDataProviders.Values) {
                deviceDataProvider.Release();
            }
        }
        #endregion

        #region IHierarchyDeviceDataProvidersProvider Members

        /// <summary>
        /// Gets from the specified device id, the associated device data provider.
        /// </summary>
        /// <param name="deviceId"> Device id.</param>
        /// <returns> The device data provider, or null if the device id is unknown.</returns>
        public IHierarchyDeviceDataProvider GetDeviceDataProvider(string deviceId) {
            IHierarchyDeviceDataProvider deviceDataProvider = null;
            // Null or empty ids are rejected before the lookup because Dictionary.ContainsKey
            // throws on a null key; an unknown id yields null.
            if (!string.IsNullOrEmpty(deviceId) && deviceDataProviders.ContainsKey(deviceId)) {
                deviceDataProvider = deviceDataProviders[deviceId];
            }

            return deviceDataProvider;
        }
        #endregion

        #region Other publics methods

        public void Reset()
        {
            // Providers are dropped without Release being called on them.
            deviceDataProviders.Clear();
        }
        #endregion

        #region Fields

        private readonly Dictionary<string, IHierarchyDeviceDataProvider> deviceDataProviders                   // Known data providers.
            = new Dictionary<string, IHierarchyDeviceDataProvider>();
        #endregion
    }
}
