// Stand-in for the host framework's functions manager (DD.FM): one function known to the manager and the reader of
// the function-model files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace DD.FM
{
    /// <summary>
    /// A function of a provider: its numeric id and operation phases (from a model file), the service mapped to it,
    /// and its states.
    /// </summary>
    internal sealed class FunctionEntry
    {
        public const string Enabled = "Status.enabled";
        public const string Hidden = "Status.hidden";
        public const string Checked = "Status.checked";

        private readonly Dictionary<string, bool> states = new Dictionary<string, bool>(StringComparer.Ordinal);

        public FunctionEntry(string providerId, string name)
        {
            ProviderId = providerId;
            Name = name;
            Phases = new List<string>();
            states[Enabled] = true;
            states[Hidden] = false;
            states[Checked] = false;
        }

        /// <summary>Provider the function belongs to (deviceId+"Functions"); empty when only known by name so far.</summary>
        public string ProviderId { get; set; }

        /// <summary>Function id used by the code (e.g. "Connect").</summary>
        public string Name { get; private set; }

        /// <summary>Numeric id from the model file; null for a function only registered by code.</summary>
        public int? NumericId { get; set; }

        /// <summary>Model the function was read from; null for a function only registered by code.</summary>
        public string ModelId { get; set; }

        /// <summary>Operation phases the function can be requested in; empty means every phase.</summary>
        public List<string> Phases { get; private set; }

        /// <summary>Service mapped to the function; null when none.</summary>
        public string ServiceId { get; set; }

        /// <summary>The states of the function (state id, value).</summary>
        public IEnumerable<KeyValuePair<string, bool>> States
        {
            get { return states; }
        }

        /// <summary>The value of a state (default: enabled, not hidden, not checked, other states false).</summary>
        public bool GetState(string stateId)
        {
            bool value;
            return stateId != null && states.TryGetValue(stateId, out value) && value;
        }

        /// <summary>Sets a state; true when the value changed.</summary>
        public bool SetState(string stateId, bool value)
        {
            bool old;
            if (states.TryGetValue(stateId, out old) && old == value)
            {
                return false;
            }
            states[stateId] = value;
            return true;
        }

        /// <summary>Whether the function can be requested in the phase (an empty phase matches every function).</summary>
        public bool InPhase(string operationPhase)
        {
            if (string.IsNullOrEmpty(operationPhase) || Phases.Count == 0)
            {
                return true;
            }
            foreach (string phase in Phases)
            {
                if (string.Equals(phase, operationPhase, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Default value of a state for a function nobody has declared.</summary>
        public static bool DefaultState(string stateId)
        {
            return stateId == Enabled;
        }

        /// <summary>
        /// Reads the functions of a model file:
        /// <c>&lt;FunctionsModel&gt;&lt;Function id="1" name="Connect" operationPhases="Online Offline" enabled="true" hidden="false" checked="false"/&gt;…&lt;/FunctionsModel&gt;</c>.
        /// Functions without a name are skipped; a missing or non-numeric id leaves the function without a numeric id.
        /// </summary>
        public static List<FunctionEntry> ReadModel(string xml, string modelId, string providerId)
        {
            List<FunctionEntry> result = new List<FunctionEntry>();
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(xml);
            foreach (XmlNode node in document.GetElementsByTagName("Function"))
            {
                XmlElement element = (XmlElement)node;
                string name = element.GetAttribute("name");
                if (name.Length == 0)
                {
                    continue;
                }
                FunctionEntry entry = new FunctionEntry(providerId, name);
                entry.ModelId = modelId;
                int numericId;
                if (int.TryParse(element.GetAttribute("id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out numericId))
                {
                    entry.NumericId = numericId;
                }
                entry.Phases.AddRange(element.GetAttribute("operationPhases").Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries));
                ReadState(element, "enabled", Enabled, entry);
                ReadState(element, "hidden", Hidden, entry);
                ReadState(element, "checked", Checked, entry);
                result.Add(entry);
            }
            return result;
        }

        private static void ReadState(XmlElement element, string attributeName, string stateId, FunctionEntry entry)
        {
            bool value;
            if (bool.TryParse(element.GetAttribute(attributeName), out value))
            {
                entry.SetState(stateId, value);
            }
        }
    }
}
