using System.Collections.Generic;
using ParametersManager.Valorizations.Attributes;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Scope.ScopeInterface;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// Helpers shared by the system scope services and the scope synchronization service:
    /// the shared scope interface attributes, the devices of the topology and the channel / trace links.
    /// </summary>
    internal static class SystemScopeTools
    {
        #region Attributes

        /// <summary>
        /// Static, so one lock serializes interface creation for all system devices. Two first
        /// callers can never build two interfaces for the same device.
        /// </summary>
        private static readonly object scopeInterfaceLock = new object();

        #endregion

        #region Scope interface

        /// <summary>
        /// Gives the scope interface attributes of the system device, built once on its extra-data parameters manager
        /// and kept in its ScopeInterface property.
        /// </summary>
        /// <param name="systemDevice">The system device</param>
        /// <returns>The scope interface attributes</returns>
        internal static ScopeInterfaceAttributes GetScopeInterface(SystemDeviceBrick systemDevice)
        {
            lock (scopeInterfaceLock)
            {
                if (systemDevice.ScopeInterface == null)
                {
                    ScopeInterfaceAttributes scopeInterface = new ScopeInterfaceAttributes(systemDevice.ExtraDataParametersManager);
                    // The result is ignored: the interface is stored even if some attributes were
                    // not found, and it is never rebuilt for this device.
                    scopeInterface.GetAttributes();
                    systemDevice.ScopeInterface = scopeInterface;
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
            // Depth-first, parents first: a root with children A (child A1) and B gives A, A1, B.
            // The root itself is excluded.
            List<IDeviceBrick> devices = new List<IDeviceBrick>();
            foreach (IDeviceBrick subDevice in root.SubDevices.Values)
            {
                devices.Add(subDevice);
                devices.AddRange(GetTopologyDevices(subDevice));
            }
            return devices;
        }

        /// <summary>
        /// Finds the device a scope channel names by its name in the scope devices tree ("slotId,deviceId").
        /// </summary>
        /// <param name="systemDevice">The system device</param>
        /// <param name="deviceName">The device name</param>
        /// <returns>The device, null if none of the topology has that name</returns>
        internal static IDeviceBrick FindDevice(SystemDeviceBrick systemDevice, string deviceName)
        {
            // Walks the whole topology on every call. With duplicate names the first device in
            // walk order wins.
            return GetTopologyDevices(systemDevice).Find(device => device.SlotId + "," + device.DeviceId == deviceName);
        }

        #endregion

        #region Channels and traces

        /// <summary>
        /// Gives the trace a channel records in: the trace its channel link names for its active trace
        /// (ChannelLinkN.TraceA, A = ChannelLinkN.ActiveTrace).
        /// </summary>
        /// <param name="scopeInterface">The scope interface attributes</param>
        /// <param name="channelIndex">Index of the channel (0..9)</param>
        /// <returns>The trace attributes</returns>
        internal static ScopeTraceAttributes GetActiveTrace(ScopeInterfaceAttributes scopeInterface, int channelIndex)
        {
            ScopeTraceChannelLinkAttributes link = scopeInterface.ScopeTraceChannelLinks.ChannelsLinksArray[channelIndex];
            // The ActiveTrace value must be a key of TracesAttrsDic, and the name found must be a
            // key of TracesDic, or the indexer throws KeyNotFoundException.
            StringAttribute traceName = link.TracesAttrsDic[link.ActiveTraceAttr.Value];
            return scopeInterface.ScopeTraces.TracesDic[traceName.AsString()];
        }

        /// <summary>
        /// Asks a new scope state (ScopeStateNew); the scope synchronization service makes it the current one
        /// </summary>
        internal static void AskState(object sender, ScopeInterfaceAttributes scopeInterface, string state)
        {
            // Only the asked state is written; the current state changes at the next synchronized
            // step.
            scopeInterface.ScopeAcquisition.ScopeStateNewAttr.ChangeFromString(sender, state);
        }

        #endregion
    }
}
