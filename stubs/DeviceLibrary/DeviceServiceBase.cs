// Stand-in for the device library that a drive's maker ships with its device modules: the device-side services that
// the System Device brick runs by id (loaded by DeviceServicesManager from the assemblies that a module context's
// <DeviceServices> names). They act on the simulated drives behind the stand-in protocols manager.
using System.Collections.Generic;
using System.Xml;
using ArchitectureLayer.Services;
using Devices.Simulation;
using ProtocolsManager.Protocols;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Base of the synchronous device services: the owning device and the drives its protocols manager reaches with
    /// the working protocol. A service takes one XML string argument and answers one XML string.
    /// </summary>
    public abstract class DeviceServiceBase : SynchronousService
    {
        private readonly IDeviceBrick device;

        /// <summary>Creates the service for the owning device.</summary>
        protected DeviceServiceBase(string serviceId, IDeviceBrick device)
            : base(serviceId, device)
        {
            this.device = device;
        }

        /// <summary>The device owning the service.</summary>
        protected IDeviceBrick Device
        {
            get { return device; }
        }

        /// <summary>The working protocol of the device's protocols manager; empty when none.</summary>
        protected string WorkingProtocol
        {
            get
            {
                string protocol = device.ProtocolsManager != null ? device.ProtocolsManager.GetWorkingPhysicalProtocol() : null;
                return protocol ?? string.Empty;
            }
        }

        /// <summary>
        /// The drives that answer on the working protocol with a bus address in [first, last], ordered by slot.
        /// </summary>
        protected IList<SimulatedDrive> AnsweringDrives(int first, int last)
        {
            List<SimulatedDrive> result = new List<SimulatedDrive>();
            ProtocolsManagerBrick manager = device.ProtocolsManager as ProtocolsManagerBrick;
            if (manager == null || WorkingProtocol.Length == 0)
            {
                return result;
            }
            foreach (SimulatedDrive drive in manager.Drives.AnsweringWith(WorkingProtocol))
            {
                if (drive.Address >= first && drive.Address <= last)
                {
                    result.Add(drive);
                }
            }
            return result;
        }

        /// <summary>The root element of the XML string argument when it is named <paramref name="rootName"/>; else null.</summary>
        protected static XmlElement ReadArguments(object[] arguments, string rootName)
        {
            string text = arguments != null && arguments.Length > 0 ? arguments[0] as string : null;
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            try
            {
                document.LoadXml(text);
            }
            catch (XmlException)
            {
                return null;
            }
            return document.DocumentElement.Name == rootName ? document.DocumentElement : null;
        }
    }
}
