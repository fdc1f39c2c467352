// Stand-in for the physical drives behind the host framework's protocols manager (Devices.Simulation):
// the set of simulated drives on the network, read from the protocols manager's configuration.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Devices.Simulation
{
    /// <summary>
    /// The simulated drives known to a protocols manager.
    /// </summary>
    public class SimulatedDriveSet
    {
        private readonly object syncRoot = new object();
        private readonly List<SimulatedDrive> drives = new List<SimulatedDrive>();

        /// <summary>A copy of the list of drives.</summary>
        public IList<SimulatedDrive> Drives
        {
            get { lock (syncRoot) { return new List<SimulatedDrive>(drives); } }
        }

        /// <summary>Adds a drive.</summary>
        public void Add(SimulatedDrive drive)
        {
            if (drive == null)
            {
                throw new ArgumentNullException("drive");
            }
            lock (syncRoot)
            {
                drives.Add(drive);
            }
        }

        /// <summary>Removes every drive.</summary>
        public void Clear()
        {
            lock (syncRoot)
            {
                drives.Clear();
            }
        }

        /// <summary>Adds the drives of every <c>&lt;Drive&gt;</c> child element of the given element.</summary>
        public void Load(XmlElement parent)
        {
            if (parent == null)
            {
                return;
            }
            foreach (XmlNode node in parent.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child != null && child.Name == "Drive")
                {
                    Add(SimulatedDrive.FromXml(child));
                }
            }
        }

        /// <summary>The drives reachable with the protocol, ordered by slot.</summary>
        public IList<SimulatedDrive> ReachableWith(string protocolId)
        {
            List<SimulatedDrive> result = new List<SimulatedDrive>();
            lock (syncRoot)
            {
                foreach (SimulatedDrive drive in drives)
                {
                    if (drive.IsReachableWith(protocolId))
                    {
                        result.Add(drive);
                    }
                }
            }
            result.Sort((a, b) => a.Slot.CompareTo(b.Slot));
            return result;
        }

        /// <summary>The drives reachable with the protocol that answer, ordered by slot.</summary>
        public IList<SimulatedDrive> AnsweringWith(string protocolId)
        {
            List<SimulatedDrive> result = new List<SimulatedDrive>();
            foreach (SimulatedDrive drive in ReachableWith(protocolId))
            {
                if (drive.Answering)
                {
                    result.Add(drive);
                }
            }
            return result;
        }

        /// <summary>The drive in the slot; null when none.</summary>
        public SimulatedDrive FindBySlot(int slot)
        {
            lock (syncRoot)
            {
                foreach (SimulatedDrive drive in drives)
                {
                    if (drive.Slot == slot)
                    {
                        return drive;
                    }
                }
            }
            return null;
        }
    }
}
