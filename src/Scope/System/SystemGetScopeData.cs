using System.Globalization;
using ArchitectureLayer.Architecture.Attributes;
using ParametersManager.Valorizations.Attributes;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Scope.ScopeInterface;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// System service that gets the scope data: runs DeviceGetScopeData on each device of the topology; given the time of
    /// the sample (arguments[0], double, s since the recording start), it then lands the (time, value) pair of the device
    /// attribute of each channel of the selected scope in the channel's trace (a channel whose attribute can not be read
    /// as a number gets no pair). Polled by ScopeSynchroService while recording.
    /// </summary>
    [DefaultServiceAttribute(true)]
    public class SystemGetScopeData : SystemScopeService
    {
        #region Attributes

        protected const string SERVICE_ID = ScopeConstants.SERVICE_ID_SYSTEM_GET_SCOPE_DATA;

        #endregion

        #region constructor

        public SystemGetScopeData(SystemDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            this.checkAuthorization = false;
        }

        #endregion

        #region service execution method

        protected override object[] DoExecute(params object[] arguments)
        {
            object[] retour = ExecuteOnDevices(ScopeConstants.SERVICE_ID_DEVICE_GET_SCOPE_DATA);
            // Without a time argument the devices still run, but no pair is recorded.
            if ((bool)retour[0] && arguments.Length > 0)
            {
                ScopeInterfaceAttributes scopeInterfaceAttrs = GetScopeInterface();
                for (int i = 0; i < ScopeConstants.SCOPE_CHANNELS_NUMBER; i++)
                {
                    // One channel per index 0..SCOPE_CHANNELS_NUMBER-1, matching the channel link
                    // at the same index.
                    ChannelAttributes channel = scopeInterfaceAttrs.SelectedSubConfig.ChannelsConfig.ChannelsArray[i];
                    // The name has the form "slotId,deviceId"; an unknown device yields no pair
                    // for that channel.
                    IDeviceBrick device = SystemScopeTools.FindDevice(systemDevice, channel.ParameterDeviceName.AsString());
                    IAttribute attribute = (device != null) ? device.ParametersManager.GetAttribute(channel.ParameterPath.AsString()) : null;
                    double value;
                    // InvariantCulture makes "1.5" parse the same on every machine.
                    // NumberStyles.Float accepts exponents such as "1e3" but not thousands
                    // separators.
                    if (attribute != null && double.TryParse(attribute.AsString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    {
                        // arguments[0] must be a boxed double, or the cast throws.
                        SystemScopeTools.GetActiveTrace(scopeInterfaceAttrs, i).TraceAttr.Enqueue(this, (double)arguments[0], value);
                    }
                }
            }
            return retour;
        }

        #endregion
    }
}
