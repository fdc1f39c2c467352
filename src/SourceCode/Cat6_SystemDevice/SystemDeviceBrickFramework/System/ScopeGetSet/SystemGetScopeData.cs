using System;
using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Scope.ScopeInterface;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// System service that gets the scope data: runs DeviceGetScopeData on each device of the topology; given the time of
    /// the sample (arguments[0], double, s since the recording start), it then samples the device parameter of each
    /// configured channel of the selected scope and lands the (time, value) pair in the channel's active TraceDatasN
    /// (a channel whose parameter can not be read gets no pair). Answers object[]{ bool ok, string message }.
    /// Polled by ScopeSynchroService while recording.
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
            ScopeInterfaceAttributes scopeInterfaceAttrs = GetScopeInterface();
            if (scopeInterfaceAttrs == null)
            {
                return ScopeNotAvailable();
            }

            lock (scopeInterfaceAttrs)
            {
                object[] retour = ExecuteOnDevices(ScopeConstants.SERVICE_ID_DEVICE_GET_SCOPE_DATA, scopeInterfaceAttrs);
                if (!Succeeded(retour))
                {
                    return Failure(scopeInterfaceAttrs, MessageOf(retour));
                }

                if (arguments != null && arguments.Length > 0 && arguments[0] is double)
                {
                    LandChannels(scopeInterfaceAttrs, (double)arguments[0]);
                }
                return retour;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Lands the current value of the parameter of each configured channel of the selected scope in its active trace
        /// </summary>
        private void LandChannels(ScopeInterfaceAttributes scopeInterfaceAttrs, double time)
        {
            ScopeSubConfigAttributes subConfig = scopeInterfaceAttrs.SelectedSubConfig;
            for (int i = 0; subConfig != null && i < ScopeConstants.SCOPE_CHANNELS_NUMBER; i++)
            {
                ChannelAttributes channel = subConfig.ChannelsConfig.ChannelsArray[i];
                ScopeTraceAttributes trace = SystemScopeTools.GetActiveTrace(scopeInterfaceAttrs, i);
                double value;
                if (SystemScopeTools.IsChannelConfigured(channel) && trace != null && trace.TraceAttr != null &&
                    SystemScopeTools.TryReadDeviceValue(systemDevice, channel.ParameterDeviceName.AsString(),
                                                        channel.ParameterPath.AsString(), out value))
                {
                    trace.TraceAttr.Enqueue(this, time, value);
                }
            }
        }

        #endregion
    }
}
