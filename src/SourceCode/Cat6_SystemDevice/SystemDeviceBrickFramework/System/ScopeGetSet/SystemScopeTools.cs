using System;
using System.Collections.Generic;
using System.Globalization;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Scope.ScopeInterface;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// Helpers shared by the system scope services and the scope synchronization service:
    /// the shared scope interface attributes, the devices of the topology, the reading of device parameter values,
    /// the channel / trace links and the writing of scope model attributes.
    /// </summary>
    internal static class SystemScopeTools
    {
        #region Attributes

        /// <summary>
        /// Name of the value attribute of a parameter
        /// </summary>
        private const string PARAMETER_VALUE_ATTRIBUTE = "value";

        /// <summary>
        /// Unit of the time axis of the traces
        /// </summary>
        internal const string TIME_UNIT_LABEL = "s";

        private static readonly object scopeInterfaceLock = new object();

        #endregion

        #region Scope interface

        /// <summary>
        /// Gives the scope interface attributes of the system device, built once on its extra-data parameters manager
        /// and kept in its ScopeInterface property.
        /// </summary>
        /// <param name="systemDevice">The system device</param>
        /// <returns>The scope interface attributes, null when the system device has no extra-data parameters manager or no scope model</returns>
        internal static ScopeInterfaceAttributes GetScopeInterface(SystemDeviceBrick systemDevice)
        {
            lock (scopeInterfaceLock)
            {
                if (systemDevice.ScopeInterface == null)
                {
                    IParametersManagerPort extraDataPM = systemDevice.ExtraDataParametersManager;
                    if (extraDataPM != null)
                    {
                        ScopeInterfaceAttributes scopeInterface = new ScopeInterfaceAttributes(extraDataPM);
                        if (scopeInterface.ScopeModel != null)
                        {
                            scopeInterface.GetAttributes();
                            systemDevice.ScopeInterface = scopeInterface;
                        }
                    }
                }
                return systemDevice.ScopeInterface;
            }
        }

        #endregion

        #region Topology

        /// <summary>
        /// Gives the devices of the topology under a device (its sub-devices, recursively, parents first)
        /// </summary>
        /// <param name="root">The device whose topology is walked (not included)</param>
        /// <returns>The devices</returns>
        internal static List<IDeviceBrick> GetTopologyDevices(IDeviceBrick root)
        {
            List<IDeviceBrick> devices = new List<IDeviceBrick>();
            AddSubDevices(root, devices);
            return devices;
        }

        private static void AddSubDevices(IDeviceBrick device, List<IDeviceBrick> devices)
        {
            if (device == null || device.SubDevices == null)
            {
                return;
            }
            foreach (IDeviceBrick subDevice in device.SubDevices.Values)
            {
                if (subDevice != null && !devices.Contains(subDevice))
                {
                    devices.Add(subDevice);
                    AddSubDevices(subDevice, devices);
                }
            }
        }

        /// <summary>
        /// Finds the device a scope channel or trigger condition names. The name is the one of the scope devices tree
        /// ("slotId,deviceId"), the device id or the full id of the device.
        /// </summary>
        /// <param name="systemDevice">The system device</param>
        /// <param name="deviceName">The device name</param>
        /// <returns>The device, null if none of the topology has that name</returns>
        internal static IDeviceBrick FindDevice(SystemDeviceBrick systemDevice, string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                return null;
            }
            foreach (IDeviceBrick device in GetTopologyDevices(systemDevice))
            {
                string treeIdent = (device.SlotId ?? string.Empty) + "," + device.DeviceId;
                if (deviceName == treeIdent || deviceName == device.DeviceId || deviceName == device.FullId)
                {
                    return device;
                }
            }
            return null;
        }

        #endregion

        #region Device values

        /// <summary>
        /// Reads the current value of a device parameter as a number.
        /// </summary>
        /// <param name="systemDevice">The system device</param>
        /// <param name="deviceName">The device name (see FindDevice)</param>
        /// <param name="parameterPath">The path of an attribute, or of a parameter (its "value" attribute is read), in the device's parameters manager</param>
        /// <param name="value">The value read</param>
        /// <returns>True if the value could be read and read as a number (booleans give 0 or 1)</returns>
        internal static bool TryReadDeviceValue(SystemDeviceBrick systemDevice, string deviceName, string parameterPath, out double value)
        {
            value = double.NaN;
            if (string.IsNullOrEmpty(parameterPath))
            {
                return false;
            }

            IDeviceBrick device = FindDevice(systemDevice, deviceName);
            if (device == null || device.ParametersManager == null)
            {
                return false;
            }

            IAttribute attribute = device.ParametersManager.GetAttribute(parameterPath);
            if (attribute == null)
            {
                object element = device.ParametersManager.GetElement(parameterPath);
                IParameter parameter = element as IParameter;
                attribute = (parameter != null) ? parameter.GetAttribute(PARAMETER_VALUE_ATTRIBUTE) : element as IAttribute;
            }

            return attribute != null && TryParseNumber(attribute.AsString(), out value);
        }

        /// <summary>
        /// Reads a text as a number: a decimal number (invariant culture), an hexadecimal one ("0x...") or a boolean (0 / 1).
        /// </summary>
        internal static bool TryParseNumber(string text, out double value)
        {
            value = double.NaN;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            string t = text.Trim();
            if (double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return true;
            }

            long hexValue;
            if (t.StartsWith("0x", StringComparison.OrdinalIgnoreCase) &&
                long.TryParse(t.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hexValue))
            {
                value = hexValue;
                return true;
            }

            bool boolValue;
            if (bool.TryParse(t, out boolValue))
            {
                value = boolValue ? 1.0 : 0.0;
                return true;
            }

            value = double.NaN;
            return false;
        }

        #endregion

        #region Channels and traces

        /// <summary>
        /// Tells whether a channel of the selected scope names a device parameter
        /// </summary>
        internal static bool IsChannelConfigured(ChannelAttributes channel)
        {
            return channel != null &&
                   channel.ParameterDeviceName != null && !string.IsNullOrEmpty(channel.ParameterDeviceName.AsString()) &&
                   channel.ParameterPath != null && !string.IsNullOrEmpty(channel.ParameterPath.AsString());
        }

        /// <summary>
        /// Gives the active trace number (1..4) of a channel
        /// </summary>
        /// <param name="scopeInterface">The scope interface attributes</param>
        /// <param name="channelIndex">Index of the channel (0..9)</param>
        internal static int GetActiveTraceNumber(ScopeInterfaceAttributes scopeInterface, int channelIndex)
        {
            ScopeTraceChannelLinkAttributes link = scopeInterface.ScopeTraceChannelLinks.ChannelsLinksArray[channelIndex];
            int active = (link != null && link.ActiveTraceAttr != null) ? link.ActiveTraceAttr.Value : 1;
            if (active < 1 || active > ScopeConstants.TRACE_CHANNEL_LINKS_MAX_TRACE_NUMBER)
            {
                active = 1;
            }
            return active;
        }

        /// <summary>
        /// Gives the trace (TraceDatasK) the active trace of a channel is written in: the trace named by the channel link
        /// (ChannelLinkN.TraceA), or else TraceDatas((N-1)*4 + A).
        /// </summary>
        /// <param name="scopeInterface">The scope interface attributes</param>
        /// <param name="channelIndex">Index of the channel (0..9)</param>
        /// <returns>The trace attributes, null if the trace does not exist</returns>
        internal static ScopeTraceAttributes GetActiveTrace(ScopeInterfaceAttributes scopeInterface, int channelIndex)
        {
            int active = GetActiveTraceNumber(scopeInterface, channelIndex);
            ScopeTraceAttributes trace = null;

            ScopeTraceChannelLinkAttributes link = scopeInterface.ScopeTraceChannelLinks.ChannelsLinksArray[channelIndex];
            StringAttribute traceName = null;
            if (link != null && link.TracesAttrsDic.TryGetValue(active, out traceName) && traceName != null)
            {
                scopeInterface.ScopeTraces.TracesDic.TryGetValue(traceName.AsString(), out trace);
            }
            if (trace == null)
            {
                int traceNumber = channelIndex * ScopeConstants.TRACE_CHANNEL_LINKS_MAX_TRACE_NUMBER + active;
                scopeInterface.ScopeTraces.TracesDic.TryGetValue(ScopeConstants.SCOPE_TRACE_NAME + traceNumber.ToString(), out trace);
            }
            return trace;
        }

        #endregion

        #region Model attributes

        /// <summary>
        /// Changes an attribute from its text form (nothing if the attribute is missing)
        /// </summary>
        internal static void SetString(object sender, IAttribute attribute, string value)
        {
            if (attribute != null && attribute.AsString() != value)
            {
                attribute.ChangeFromString(sender, value);
            }
        }

        /// <summary>
        /// Changes a boolean attribute (nothing if the attribute is missing)
        /// </summary>
        internal static void SetBoolean(object sender, BooleanAttribute attribute, bool value)
        {
            if (attribute != null && attribute.Value != value)
            {
                attribute.ChangeFrom(sender, value);
            }
        }

        /// <summary>
        /// Changes a double attribute (nothing if the attribute is missing)
        /// </summary>
        internal static void SetDouble(object sender, DoubleAttribute attribute, double value)
        {
            if (attribute != null && !attribute.Value.Equals(value))
            {
                attribute.ChangeFrom(sender, value);
            }
        }

        /// <summary>
        /// Changes an integer attribute (nothing if the attribute is missing)
        /// </summary>
        internal static void SetInt32(object sender, Int32Attribute attribute, int value)
        {
            if (attribute != null && attribute.Value != value)
            {
                attribute.ChangeFrom(sender, value);
            }
        }

        /// <summary>
        /// Reads a boolean attribute (false if missing)
        /// </summary>
        internal static bool IsTrue(BooleanAttribute attribute)
        {
            return attribute != null && attribute.Value;
        }

        /// <summary>
        /// Reads a double attribute (the default value if missing)
        /// </summary>
        internal static double GetDouble(DoubleAttribute attribute, double defaultValue)
        {
            return (attribute != null) ? attribute.Value : defaultValue;
        }

        /// <summary>
        /// Reads an attribute's text form (the empty string if missing)
        /// </summary>
        internal static string GetString(IAttribute attribute)
        {
            return (attribute != null) ? attribute.AsString() : string.Empty;
        }

        /// <summary>
        /// Gives the current scope state (ScopeStateCurrent), STATE_NONE if unknown
        /// </summary>
        internal static string GetCurrentState(ScopeInterfaceAttributes scopeInterface)
        {
            string state = GetString(scopeInterface.ScopeAcquisition.ScopeStateCurrentAttr);
            return string.IsNullOrEmpty(state) ? ScopeConstants.STATE_NONE : state;
        }

        /// <summary>
        /// Gives the scope state asked by the services (ScopeStateNew), the current state if unknown
        /// </summary>
        internal static string GetNewState(ScopeInterfaceAttributes scopeInterface)
        {
            string state = GetString(scopeInterface.ScopeAcquisition.ScopeStateNewAttr);
            return string.IsNullOrEmpty(state) ? GetCurrentState(scopeInterface) : state;
        }

        #endregion
    }
}
