// Stand-in for the host framework's informations manager (ArchitectureLayer.Architecture): the informations of the
// kernel's own domain (published by the bricks) and of the remote domains (read from data/Informations.xml, visible
// once the host announces the domain).
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ArchitectureLayer.Informations;

namespace ArchitectureLayer.Architecture
{
    /// <summary>
    /// Informations manager of the stand-in kernel. Settings file layout:
    /// <code>
    /// &lt;Informations domainId="..." dtmId="..." systemTag="..."&gt;
    ///   &lt;Domain id="FDT"&gt;
    ///     &lt;Information id="IsPS3Fdt" value="false"/&gt;            (value attribute, or else the element content as XML)
    ///   &lt;/Domain&gt;
    /// &lt;/Informations&gt;
    /// </code>
    /// </summary>
    public class InformationsManager
    {
        private readonly Kernel kernel;
        private readonly object informationsLock = new object();
        private readonly Dictionary<string, Dictionary<string, string>> remoteDomains = new Dictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<string, List<string>> remoteDomainOrder = new Dictionary<string, List<string>>();
        private readonly HashSet<string> announcedDomains = new HashSet<string>();
        private readonly List<Information> localInformations = new List<Information>();
        private readonly string dtmId;

        internal InformationsManager(Kernel kernel, string settingsPath)
        {
            this.kernel = kernel;
            if (File.Exists(settingsPath))
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(settingsPath);
                XmlElement root = document.DocumentElement;
                DomainIdSetting = AttributeOrNull(root, "domainId");
                dtmId = AttributeOrNull(root, "dtmId");
                SystemTagSetting = AttributeOrNull(root, "systemTag");
                foreach (XmlNode domainNode in root.SelectNodes("Domain"))
                {
                    XmlElement domain = (XmlElement)domainNode;
                    string domainId = domain.GetAttribute("id");
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    List<string> order = new List<string>();
                    foreach (XmlNode informationNode in domain.SelectNodes("Information"))
                    {
                        XmlElement information = (XmlElement)informationNode;
                        string informationId = information.GetAttribute("id");
                        string value = information.HasAttribute("value")
                            ? information.GetAttribute("value")
                            : information.InnerXml.Trim();
                        if (!values.ContainsKey(informationId))
                        {
                            order.Add(informationId);
                        }
                        values[informationId] = value;
                    }
                    remoteDomains[domainId] = values;
                    remoteDomainOrder[domainId] = order;
                }
            }
        }

        internal string DomainIdSetting { get; private set; }

        internal string SystemTagSetting { get; private set; }

        /// <summary>Id of the DTM this kernel runs (dtmId of the settings file); null when not set.</summary>
        public string GetDtmId()
        {
            return dtmId;
        }

        /// <summary>
        /// Value of an information: of the kernel's own domain (published by a brick), or of an announced remote
        /// domain; null when unknown.
        /// </summary>
        public string GetDomainInformation(string domainId, string informationId)
        {
            lock (informationsLock)
            {
                if (domainId == kernel.DomainId)
                {
                    foreach (Information information in localInformations)
                    {
                        if (information.Id == informationId)
                        {
                            return information.Value;
                        }
                    }
                    return null;
                }
                Dictionary<string, string> values;
                string value;
                if (announcedDomains.Contains(domainId)
                    && remoteDomains.TryGetValue(domainId, out values)
                    && values.TryGetValue(informationId, out value))
                {
                    return value;
                }
                return null;
            }
        }

        /// <summary>Makes a remote domain of the settings file visible; returns the ids of its informations (null when the file has no such domain).</summary>
        internal List<string> AnnounceDomain(string domainId)
        {
            lock (informationsLock)
            {
                List<string> order;
                if (!remoteDomainOrder.TryGetValue(domainId, out order))
                {
                    return null;
                }
                announcedDomains.Add(domainId);
                return new List<string>(order);
            }
        }

        internal void RegisterInformation(Information information)
        {
            lock (informationsLock)
            {
                localInformations.Add(information);
            }
        }

        internal void UnregisterInformations(IArchitectureElement owner)
        {
            lock (informationsLock)
            {
                localInformations.RemoveAll(i => ReferenceEquals(i.Owner, owner));
            }
        }

        private static string AttributeOrNull(XmlElement element, string name)
        {
            return element.HasAttribute(name) ? element.GetAttribute(name) : null;
        }
    }
}
