// Stand-in for the device library that a drive's maker ships with its device modules: the device-side services that
// the System Device brick runs by id (loaded by DeviceServicesManager from the assemblies that a module context's
// <DeviceServices> names). They act on the simulated drives behind the stand-in protocols manager.
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using ArchitectureLayer.Services;
using Devices.Simulation;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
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
        private readonly int firstAddress;
        private readonly int lastAddress;

        /// <summary>Creates the service for the owning device.</summary>
        protected DeviceServiceBase(string serviceId, IDeviceBrick device)
            : this(serviceId, device, int.MinValue, int.MaxValue)
        {
        }

        /// <summary>Creates the service for the owning device, reaching the drives at the bus addresses [firstAddress, lastAddress].</summary>
        protected DeviceServiceBase(string serviceId, IDeviceBrick device, int firstAddress, int lastAddress)
            : base(serviceId, device)
        {
            this.device = device;
            this.firstAddress = firstAddress;
            this.lastAddress = lastAddress;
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
        /// The drives that answer on the working protocol at the bus addresses the service reaches, ordered by slot.
        /// </summary>
        protected IList<SimulatedDrive> AnsweringDrives()
        {
            List<SimulatedDrive> result = new List<SimulatedDrive>();
            foreach (SimulatedDrive drive in TopologyDrives.AnsweringDrives(device))
            {
                if (drive.Address >= firstAddress && drive.Address <= lastAddress)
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
            return string.IsNullOrEmpty(text) ? null : ReadXml(text, rootName);
        }

        /// <summary>The root element of the XML text when it is named <paramref name="rootName"/>; else null.</summary>
        internal static XmlElement ReadXml(string text, string rootName)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            try
            {
                document.LoadXml(text ?? string.Empty);
            }
            catch (XmlException)
            {
                return null;
            }
            return document.DocumentElement.Name == rootName ? document.DocumentElement : null;
        }

        /// <summary>The XML text (no declaration) that <paramref name="write"/> writes.</summary>
        internal static string WriteXml(Action<XmlWriter> write)
        {
            StringBuilder buffer = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(buffer, settings))
            {
                write(writer);
            }
            return buffer.ToString();
        }

        /// <summary>An attribute of the device's environment (its extra-data parameters manager); null when none.</summary>
        internal static IAttribute EnvironmentAttribute(IDeviceBrick device, string path)
        {
            IParametersManagerPort environment = device.ExtraDataParametersManager;
            return environment != null ? environment.GetAttribute(path) : null;
        }
    }
}
