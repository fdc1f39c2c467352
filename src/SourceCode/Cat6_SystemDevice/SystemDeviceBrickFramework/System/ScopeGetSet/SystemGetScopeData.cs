using System;
using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Scope.ScopeInterface;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// System service that gets the scope data: runs DeviceGetScopeData on each device of the topology, then samples the
    /// device parameter of each channel of the selected scope.
    /// Answers object[]{ bool ok, string message, double[] values } where values[i] is the value of channel i+1
    /// (NaN when the channel is not configured or its parameter can not be read). Polled by ScopeSynchroService.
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
                    retour = Failure(scopeInterfaceAttrs, MessageOf(retour));
                }

                return new object[3] { retour[0], retour[1], ReadChannels(scopeInterfaceAttrs) };
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Reads the current value of the parameter of each channel of the selected scope
        /// </summary>
        private double[] ReadChannels(ScopeInterfaceAttributes scopeInterfaceAttrs)
        {
            double[] values = new double[ScopeConstants.SCOPE_CHANNELS_NUMBER];
            ScopeSubConfigAttributes subConfig = scopeInterfaceAttrs.SelectedSubConfig;

            for (int i = 0; i < values.Length; i++)
            {
                values[i] = double.NaN;
                ChannelAttributes channel = (subConfig != null) ? subConfig.ChannelsConfig.ChannelsArray[i] : null;
                if (SystemScopeTools.IsChannelConfigured(channel))
                {
                    double value;
                    if (SystemScopeTools.TryReadDeviceValue(systemDevice, channel.ParameterDeviceName.AsString(),
                                                            channel.ParameterPath.AsString(), out value))
                    {
                        values[i] = value;
                    }
                }
            }
            return values;
        }

        #endregion
    }
}
