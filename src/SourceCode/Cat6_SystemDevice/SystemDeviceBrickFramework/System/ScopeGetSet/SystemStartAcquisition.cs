using System;
using System.Globalization;
using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Scope.ScopeInterface;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// System service that starts a scope acquisition: runs DeviceStartAcquisition on each device of the topology,
    /// prepares the active trace of each configured channel (moving to the next kept trace when KeepTraceActivated or
    /// ProcessKeepTrace is set), then asks the WAITING state (Run = true). ScopeSynchroService arms the start trigger
    /// and records the traces. Refused when the scope is not configured or an acquisition is running.
    /// </summary>
    [DefaultServiceAttribute(true)]
    public class SystemStartAcquisition : SystemScopeService
    {
        #region Attributes

        protected const string SERVICE_ID = ScopeConstants.SERVICE_ID_SYSTEM_START_ACQUISITION;

        private const string STATUS_STARTED = "Waiting for the start trigger";

        #endregion

        #region constructor

        public SystemStartAcquisition(SystemDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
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
                ScopeAcquisitionAttributes acquisition = scopeInterfaceAttrs.ScopeAcquisition;
                ScopeSubConfigAttributes subConfig = scopeInterfaceAttrs.SelectedSubConfig;

                if (SystemScopeTools.IsTrue(acquisition.RunAttr))
                {
                    return Failure(scopeInterfaceAttrs, SERVICE_ID + ": an acquisition is already running");
                }
                if (subConfig == null ||
                    SystemScopeTools.IsTrue(acquisition.ScopeConfigChangedAttr) ||
                    SystemScopeTools.GetNewState(scopeInterfaceAttrs) == ScopeConstants.STATE_NONE)
                {
                    return Failure(scopeInterfaceAttrs, SERVICE_ID + ": the scope is not configured");
                }

                object[] retour = ExecuteOnDevices(ScopeConstants.SERVICE_ID_DEVICE_START_ACQUISITION, scopeInterfaceAttrs);
                if (!Succeeded(retour))
                {
                    return Failure(scopeInterfaceAttrs, MessageOf(retour));
                }

                PrepareTraces(scopeInterfaceAttrs, subConfig);

                double duration = SystemScopeTools.GetDouble(subConfig.SelectedDurationAttr, 0.0);
                SystemScopeTools.SetDouble(this, acquisition.StartRecordingTimeAttr, 0.0);
                SystemScopeTools.SetDouble(this, acquisition.RemainingRecordingTimeAttr, duration);
                SystemScopeTools.SetString(this, acquisition.StatusAttr, STATUS_STARTED);
                SystemScopeTools.SetBoolean(this, acquisition.RunAttr, true);
                SystemScopeTools.SetString(this, acquisition.ScopeStateNewAttr, ScopeConstants.STATE_WAITING);
                return retour;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Selects the trace of each channel to record in, empties it and describes in it what is recorded
        /// </summary>
        private void PrepareTraces(ScopeInterfaceAttributes scopeInterfaceAttrs, ScopeSubConfigAttributes subConfig)
        {
            if (SystemScopeTools.IsTrue(scopeInterfaceAttrs.ScopeAcquisition.KeepTraceActivatedAttr) ||
                SystemScopeTools.IsTrue(scopeInterfaceAttrs.ScopeServices.SystemStartAcquisitionProcessKeepTracePrt))
            {
                MoveToNextTrace(scopeInterfaceAttrs);
            }

            string description = GetConfigDescription(scopeInterfaceAttrs, subConfig);

            for (int i = 0; i < ScopeConstants.SCOPE_CHANNELS_NUMBER; i++)
            {
                ChannelAttributes channel = subConfig.ChannelsConfig.ChannelsArray[i];
                ScopeTraceAttributes trace = SystemScopeTools.GetActiveTrace(scopeInterfaceAttrs, i);
                if (!SystemScopeTools.IsChannelConfigured(channel) || trace == null)
                {
                    continue;
                }

                if (trace.TraceAttr != null)
                {
                    trace.TraceAttr.Clear(this);
                }
                SystemScopeTools.SetString(this, trace.ParameterDeviceNameAttr, channel.ParameterDeviceName.AsString());
                SystemScopeTools.SetString(this, trace.ParameterPathAttr, channel.ParameterPath.AsString());
                SystemScopeTools.SetString(this, trace.UnitXLabelAttr, SystemScopeTools.TIME_UNIT_LABEL);
                SystemScopeTools.SetString(this, trace.ConfigDescriptionAttr, description);
                SystemScopeTools.SetString(this, trace.ParametersSettingsDeviceNamesAttr,
                                           SystemScopeTools.GetString(subConfig.ParametersSettingsDeviceNamesAttr));
                SystemScopeTools.SetString(this, trace.ParametersSettingsPathsAttr,
                                           SystemScopeTools.GetString(subConfig.ParametersSettingsPathsAttr));
                SystemScopeTools.SetString(this, trace.ParametersSettingsValuesAttr,
                                           SystemScopeTools.GetString(subConfig.ParametersSettingsValuesAttr));
            }
        }

        /// <summary>
        /// Keeps the traces of the last acquisition: every channel records in its next trace (NextActiveTrace, 1..4)
        /// </summary>
        private void MoveToNextTrace(ScopeInterfaceAttributes scopeInterfaceAttrs)
        {
            ScopeAcquisitionAttributes acquisition = scopeInterfaceAttrs.ScopeAcquisition;
            int maxTrace = ScopeConstants.TRACE_CHANNEL_LINKS_MAX_TRACE_NUMBER;

            int next = (acquisition.NextActiveTraceAttr != null) ? acquisition.NextActiveTraceAttr.Value : 0;
            if (next < 1 || next > maxTrace)
            {
                next = (SystemScopeTools.GetActiveTraceNumber(scopeInterfaceAttrs, 0) % maxTrace) + 1;
            }

            foreach (ScopeTraceChannelLinkAttributes link in scopeInterfaceAttrs.ScopeTraceChannelLinks.ChannelsLinksArray)
            {
                if (link != null)
                {
                    SystemScopeTools.SetInt32(this, link.ActiveTraceAttr, next);
                }
            }
            SystemScopeTools.SetInt32(this, acquisition.NextActiveTraceAttr, (next % maxTrace) + 1);

            ResetKeepTraceRequest(scopeInterfaceAttrs);
        }

        /// <summary>
        /// The keep trace request of the GUI has been processed
        /// </summary>
        private void ResetKeepTraceRequest(ScopeInterfaceAttributes scopeInterfaceAttrs)
        {
            SystemScopeTools.SetBoolean(this, scopeInterfaceAttrs.ScopeServices.SystemStartAcquisitionProcessKeepTracePrt, false);
        }

        /// <summary>
        /// Describes the configuration an acquisition is recorded with
        /// </summary>
        private static string GetConfigDescription(ScopeInterfaceAttributes scopeInterfaceAttrs, ScopeSubConfigAttributes subConfig)
        {
            ScopeTriggersSubConfigAttributes triggers = scopeInterfaceAttrs.SelectedTriggersSubConfig;
            return string.Format(CultureInfo.InvariantCulture,
                "{0}; duration {1} s; sampling period {2} ms; trigger mode {3}",
                SystemScopeTools.GetString(scopeInterfaceAttrs.ScopeConfig.SelectedScopeAttr),
                SystemScopeTools.GetDouble(subConfig.SelectedDurationAttr, 0.0),
                SystemScopeTools.GetDouble(subConfig.SelectedRateAttr, 0.0),
                (triggers != null) ? SystemScopeTools.GetString(triggers.SelectedModeAttr) : string.Empty);
        }

        #endregion
    }
}
