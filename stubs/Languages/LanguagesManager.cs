// Stand-in for the host framework's languages manager (ArchitectureLayer.Languages): the languages port and a brick that
// keeps the supported languages (from its context), the current language and the activation.
//
// Context format (the brick's context element, or a file in the brick's data folder named by <LanguagesFile file="…"/>):
//   <Languages current="1033"> <Language id="1033"/> <Language id="1036"/> … </Languages>
//   (Language elements anywhere below the context; "current" on a Languages element, else the first language.)
// Output lines: "LANGUAGE <lcid> activated" on Activate, "LANGUAGE <lcid>" when the current language changes once activated.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

namespace ArchitectureLayer.Languages
{
    /// <summary>
    /// Port of the languages manager (provided under the port name "LanguagesManager").
    /// </summary>
    public interface ILanguagesManager : IFunctionalPort
    {
        /// <summary>Applies the current language to the application (again).</summary>
        void Activate();

        /// <summary>Changes the current language (a Windows LCID); unsupported ids are refused.</summary>
        void SetCurrentLanguage(int languageId);

        /// <summary>The supported languages (Windows LCIDs).</summary>
        IEnumerable<int> GetSupportedLanguages();
    }

    /// <summary>
    /// Languages manager brick providing the port "LanguagesManager".
    /// </summary>
    public class LanguagesManagerBrick : Brick, ILanguagesManager
    {
        /// <summary>The provided port (this brick).</summary>
        [ProvidedPort("LanguagesManager")]
        public ILanguagesManager port;

        private readonly object stateLock = new object();
        private readonly List<int> supportedLanguages = new List<int>();
        private int currentLanguage;
        private int activationCount;

        /// <summary>Current language (LCID; 0 when no language is known).</summary>
        public int CurrentLanguage
        {
            get
            {
                lock (stateLock)
                {
                    return currentLanguage;
                }
            }
        }

        /// <summary>Sets the provided port.</summary>
        protected override void Loading(XmlDocument architectureElementConfiguration)
        {
            port = this;
        }

        /// <summary>Reads the languages from the context (or the file it names).</summary>
        protected override void OnLoadContext(XmlElement elementContext)
        {
            if (elementContext == null)
            {
                return;
            }
            XmlElement source = elementContext;
            XmlElement fileElement = elementContext.SelectSingleNode(".//LanguagesFile") as XmlElement;
            if (fileElement != null && fileElement.GetAttribute("file").Length > 0)
            {
                string path = kernel != null ? kernel.GetFullAbsoluteDataPath(this, fileElement.GetAttribute("file")) : fileElement.GetAttribute("file");
                try
                {
                    XmlDocument document = new XmlDocument();
                    document.XmlResolver = null;
                    document.Load(path);
                    source = document.DocumentElement;
                }
                catch (Exception e)
                {
                    NotifyError("cannot read " + path + ": " + e.Message);
                }
            }
            Configure(source);
        }

        /// <summary>Replaces the supported languages with those of a Languages element (format in the file header).</summary>
        public void Configure(XmlElement languages)
        {
            List<int> ids = new List<int>();
            int current = 0;
            foreach (XmlNode node in languages.SelectNodes("descendant-or-self::Language"))
            {
                int id;
                if (int.TryParse(((XmlElement)node).GetAttribute("id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out id) && !ids.Contains(id))
                {
                    ids.Add(id);
                }
            }
            XmlElement currentHolder = languages.SelectSingleNode("descendant-or-self::Languages[@current]") as XmlElement;
            if (currentHolder == null || !int.TryParse(currentHolder.GetAttribute("current"), NumberStyles.Integer, CultureInfo.InvariantCulture, out current) || !ids.Contains(current))
            {
                current = ids.Count > 0 ? ids[0] : 0;
            }
            lock (stateLock)
            {
                supportedLanguages.Clear();
                supportedLanguages.AddRange(ids);
                currentLanguage = current;
            }
        }

        /// <summary>Marks the languages active and applies the current one.</summary>
        public void Activate()
        {
            int language;
            lock (stateLock)
            {
                activationCount++;
                language = currentLanguage;
            }
            ApplyCulture(language);
            WriteOutput("LANGUAGE " + language.ToString(CultureInfo.InvariantCulture) + " activated");
        }

        /// <summary>Changes the current language when it is supported (otherwise a warning is notified).</summary>
        public void SetCurrentLanguage(int languageId)
        {
            bool supported;
            bool activated;
            lock (stateLock)
            {
                supported = supportedLanguages.Contains(languageId);
                if (supported)
                {
                    currentLanguage = languageId;
                }
                activated = activationCount > 0;
            }
            if (!supported)
            {
                NotifyError("language " + languageId.ToString(CultureInfo.InvariantCulture) + " not supported");
                return;
            }
            if (activated)
            {
                ApplyCulture(languageId);
                WriteOutput("LANGUAGE " + languageId.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>Copy of the supported languages.</summary>
        public IEnumerable<int> GetSupportedLanguages()
        {
            lock (stateLock)
            {
                return new List<int>(supportedLanguages);
            }
        }

        // The services manager reports the current language as the UI culture of the bricks.
        private void ApplyCulture(int languageId)
        {
            ServicesManager servicesManager = kernel == null ? null : kernel.ServicesManager as ServicesManager;
            if (servicesManager == null || languageId <= 0)
            {
                return;
            }
            try
            {
                servicesManager.UICulture = CultureInfo.GetCultureInfo(languageId);
            }
            catch (CultureNotFoundException)
            {
                NotifyError("no culture for language " + languageId.ToString(CultureInfo.InvariantCulture));
            }
        }

        private void NotifyError(string message)
        {
            if (kernel != null && kernel.ServicesManager != null)
            {
                kernel.ServicesManager.NotifyError(ErrorLevel.Warning, "LanguagesManager: " + message);
            }
        }

        private void WriteOutput(string line)
        {
            Kernel concreteKernel = kernel as Kernel;
            if (concreteKernel != null)
            {
                concreteKernel.WriteOutput(line);
            }
        }
    }
}
