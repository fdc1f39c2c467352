// Stand-in for the physical drives behind the host framework's protocols manager (Devices.Simulation):
// one simulated drive with its identity, parameter memory, command state and security settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Devices.Simulation
{
    /// <summary>
    /// Direction of rotation of a simulated drive.
    /// </summary>
    public enum DriveDirection
    {
        Forward,
        Reverse
    }

    /// <summary>
    /// A simulated drive: identity, parameter memory (id to value), command state, security settings and an
    /// <see cref="Answering"/> flag. Every read or write fails while the drive does not answer.
    /// </summary>
    public class SimulatedDrive
    {
        private readonly object syncRoot = new object();
        private readonly Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly List<string> protocols = new List<string>();
        private bool answering = true;
        private bool running;
        private DriveDirection direction = DriveDirection.Forward;
        private double commandValue;
        private string fault = string.Empty;
        private bool localForced;

        /// <summary>Creates a drive with an empty identity that answers.</summary>
        public SimulatedDrive()
        {
            Name = string.Empty;
            DeviceType = string.Empty;
            Version = string.Empty;
            Security = new DriveSecurity();
        }

        /// <summary>Slot of the drive in the topology (0 for the head device).</summary>
        public int Slot { get; set; }

        /// <summary>Bus address of the drive.</summary>
        public int Address { get; set; }

        /// <summary>Device type (commercial reference).</summary>
        public string DeviceType { get; set; }

        /// <summary>Name of the drive.</summary>
        public string Name { get; set; }

        /// <summary>Firmware version of the drive.</summary>
        public string Version { get; set; }

        /// <summary>Security settings used by secure connection and login.</summary>
        public DriveSecurity Security { get; private set; }

        /// <summary>Whether the drive answers requests (false simulates an unplugged or silent drive).</summary>
        public bool Answering
        {
            get { lock (syncRoot) { return answering; } }
            set { lock (syncRoot) { answering = value; } }
        }

        /// <summary>Whether the drive can be reached with the given physical protocol.</summary>
        public bool IsReachableWith(string protocolId)
        {
            if (protocolId == null)
            {
                return false;
            }
            if (protocols.Count == 0)
            {
                return true;
            }
            foreach (string protocol in protocols)
            {
                if (string.Equals(protocol, protocolId, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Ids of the parameters held in memory.</summary>
        public ICollection<string> ParameterIds
        {
            get { lock (syncRoot) { return new List<string>(parameters.Keys); } }
        }

        /// <summary>Reads a parameter; false when the drive does not answer or has no such parameter.</summary>
        public bool TryReadParameter(string parameterId, out string value)
        {
            lock (syncRoot)
            {
                value = null;
                return answering && parameterId != null && parameters.TryGetValue(parameterId, out value);
            }
        }

        /// <summary>Writes a parameter (creating it if needed); false when the drive does not answer.</summary>
        public bool WriteParameter(string parameterId, string value)
        {
            lock (syncRoot)
            {
                if (!answering || parameterId == null)
                {
                    return false;
                }
                parameters[parameterId] = value ?? string.Empty;
                return true;
            }
        }

        /// <summary>Whether the motor runs.</summary>
        public bool Running
        {
            get { lock (syncRoot) { return running; } }
        }

        /// <summary>Direction of rotation.</summary>
        public DriveDirection Direction
        {
            get { lock (syncRoot) { return direction; } }
        }

        /// <summary>Command value (reference) set by the command panel.</summary>
        public double CommandValue
        {
            get { lock (syncRoot) { return commandValue; } }
        }

        /// <summary>Active fault code; empty when the drive is not in fault.</summary>
        public string Fault
        {
            get { lock (syncRoot) { return fault; } }
        }

        /// <summary>Whether the drive is forced to local control (its own terminals), out of the command panel's reach.</summary>
        public bool LocalForced
        {
            get { lock (syncRoot) { return localForced; } }
            set { lock (syncRoot) { localForced = value; } }
        }

        /// <summary>Starts the motor; refused while in fault or not answering.</summary>
        public bool Run()
        {
            lock (syncRoot)
            {
                if (!answering || fault.Length != 0)
                {
                    return false;
                }
                running = true;
                return true;
            }
        }

        /// <summary>Stops the motor; false when the drive does not answer.</summary>
        public bool Stop()
        {
            lock (syncRoot)
            {
                if (!answering)
                {
                    return false;
                }
                running = false;
                return true;
            }
        }

        /// <summary>Sets the direction of rotation; false when the drive does not answer.</summary>
        public bool SetDirection(DriveDirection newDirection)
        {
            lock (syncRoot)
            {
                if (!answering)
                {
                    return false;
                }
                direction = newDirection;
                return true;
            }
        }

        /// <summary>Sets the command value; false when the drive does not answer.</summary>
        public bool SetCommandValue(double value)
        {
            lock (syncRoot)
            {
                if (!answering)
                {
                    return false;
                }
                commandValue = value;
                return true;
            }
        }

        /// <summary>Puts the drive in fault (the motor stops); an empty code clears nothing, use <see cref="Reset"/>.</summary>
        public void RaiseFault(string faultCode)
        {
            lock (syncRoot)
            {
                if (!string.IsNullOrEmpty(faultCode))
                {
                    fault = faultCode;
                    running = false;
                }
            }
        }

        /// <summary>Clears the fault; false when the drive does not answer.</summary>
        public bool Reset()
        {
            lock (syncRoot)
            {
                if (!answering)
                {
                    return false;
                }
                fault = string.Empty;
                return true;
            }
        }

        /// <summary>
        /// Reads a drive from its configuration element:
        /// <c>&lt;Drive slot="0" address="1" type="…" name="…" version="…" protocols="…" answering="true" fault=""&gt;</c>
        /// with <c>&lt;Parameter id="…" value="…"/&gt;</c> children and an optional <c>&lt;Security …/&gt;</c> child (see <see cref="DriveSecurity"/>).
        /// </summary>
        public static SimulatedDrive FromXml(XmlElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            SimulatedDrive drive = new SimulatedDrive();
            drive.Slot = ReadInt(element, "slot", 0);
            drive.Address = ReadInt(element, "address", drive.Slot);
            drive.DeviceType = element.GetAttribute("type");
            drive.Name = element.GetAttribute("name");
            drive.Version = element.GetAttribute("version");
            drive.answering = ReadBool(element, "answering", true);
            drive.fault = element.GetAttribute("fault");
            foreach (string protocol in element.GetAttribute("protocols").Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                drive.protocols.Add(protocol);
            }
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child == null)
                {
                    continue;
                }
                if (child.Name == "Parameter" && child.HasAttribute("id"))
                {
                    drive.parameters[child.GetAttribute("id")] = child.GetAttribute("value");
                }
                else if (child.Name == "Security")
                {
                    drive.Security = DriveSecurity.FromXml(child);
                }
            }
            return drive;
        }

        internal static int ReadInt(XmlElement element, string name, int defaultValue)
        {
            int value;
            return int.TryParse(element.GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        internal static bool ReadBool(XmlElement element, string name, bool defaultValue)
        {
            bool value;
            return bool.TryParse(element.GetAttribute(name), out value) ? value : defaultValue;
        }
    }
}
