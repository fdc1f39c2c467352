// Stand-in for the device conversion module's services (DeviceConversion.*): their shared base.
using System.Collections.Generic;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.System;

namespace Devices.Services
{
    /// <summary>
    /// Base of the DeviceConversion.* services: the conversion brick owning them and its system device. Built with another
    /// owner (the device services manager builds every service of this library for each device), a service has no brick
    /// and answers false.
    /// </summary>
    public abstract class DeviceConversionService : SynchronousService
    {
        private readonly DeviceConversionBrick brick;

        /// <summary>Creates the service for its owner (a DeviceConversionBrick).</summary>
        protected DeviceConversionService(string serviceId, IServiceOwner owner)
            : base(serviceId, owner)
        {
            brick = owner as DeviceConversionBrick;
        }

        /// <summary>The conversion brick owning the service, or null.</summary>
        protected DeviceConversionBrick Brick
        {
            get { return brick; }
        }

        /// <summary>The system device converted into, or null.</summary>
        protected IDeviceBrick SystemDevice
        {
            get { return brick != null ? brick.SystemDevice : null; }
        }

        /// <summary>The saved models of the arguments {string sourceDtmId, Version, Guid, List&lt;DeviceSavedPMStructure&gt;}; null when absent.</summary>
        protected static List<DeviceSavedPMStructure> SavedModels(object[] arguments)
        {
            return arguments != null && arguments.Length > 3 ? arguments[3] as List<DeviceSavedPMStructure> : null;
        }
    }
}
