// Stand-in for the device library's instance data: the project data of a system and its devices (the persisted
// parameters of each device's parameters manager), as the compare services read, write and compare it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Instance data: every attribute of a persisted parameter of the device's and its sub-devices' parameters
    /// managers, keyed <c>deviceId|MDL#model|CFG#…|PRM#parameter|ATB#attribute</c>. XML form:
    /// <c>&lt;InstanceData&gt;&lt;Value path="DEV#1|MDL#…" value="3"/&gt;*&lt;/InstanceData&gt;</c>.
    /// </summary>
    internal static class InstanceData
    {
        /// <summary>The current instance data of the device and of its sub-devices, at any depth.</summary>
        public static SortedDictionary<string, string> Read(IDeviceBrick device)
        {
            SortedDictionary<string, string> values = new SortedDictionary<string, string>(StringComparer.Ordinal);
            Add(device, values);
            return values;
        }

        /// <summary>The XML form of instance data.</summary>
        public static string Write(IDictionary<string, string> values)
        {
            return DeviceServiceBase.WriteXml(writer =>
            {
                writer.WriteStartElement("InstanceData");
                foreach (KeyValuePair<string, string> value in values)
                {
                    writer.WriteStartElement("Value");
                    writer.WriteAttributeString("path", value.Key);
                    writer.WriteAttributeString("value", value.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            });
        }

        /// <summary>Instance data read from its XML form; null when the text is not instance data.</summary>
        public static SortedDictionary<string, string> Parse(string text)
        {
            XmlElement data = DeviceServiceBase.ReadXml(text, "InstanceData");
            if (data == null)
            {
                return null;
            }
            SortedDictionary<string, string> values = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (XmlElement value in data.SelectNodes("Value[@path]"))
            {
                values[value.GetAttribute("path")] = value.GetAttribute("value");
            }
            return values;
        }

        /// <summary>Whether two values are the same: equal texts, or equal numbers (e.g. "3" and "3.0").</summary>
        public static bool SameValue(string first, string second)
        {
            double a;
            double b;
            if (string.Equals(first, second, StringComparison.Ordinal))
            {
                return true;
            }
            return double.TryParse(first, NumberStyles.Float, CultureInfo.InvariantCulture, out a)
                && double.TryParse(second, NumberStyles.Float, CultureInfo.InvariantCulture, out b)
                && a == b;
        }

        /// <summary>The value attribute of a parameter ("Value" or "value"), or null.</summary>
        public static IAttribute ValueOf(IParameter parameter)
        {
            return (IAttribute)parameter.GetAttribute("Value") ?? parameter.GetAttribute("value");
        }

        /// <summary>
        /// The persisted parameters of the device's parameters manager (not of its sub-devices), each with the path of its
        /// configuration (<c>MDL#model|CFG#…</c>), in model order.
        /// </summary>
        public static List<KeyValuePair<string, IParameter>> PersistedParameters(IDeviceBrick device)
        {
            List<KeyValuePair<string, IParameter>> parameters = new List<KeyValuePair<string, IParameter>>();
            IParametersManagerPort manager = device.ParametersManager;
            if (manager != null)
            {
                foreach (IModel model in manager.GetModels())
                {
                    foreach (IConfiguration configuration in model.GetRootConfigurations())
                    {
                        Add(configuration, "MDL#" + model.Id + "|CFG#" + configuration.Id, parameters);
                    }
                }
            }
            return parameters;
        }

        private static void Add(IDeviceBrick device, IDictionary<string, string> values)
        {
            foreach (KeyValuePair<string, IParameter> parameter in PersistedParameters(device))
            {
                foreach (KeyValuePair<string, IExtendedAttribute> attribute in parameter.Value.GetAttributes())
                {
                    values[device.DeviceId + "|" + parameter.Key + "|PRM#" + parameter.Value.Id + "|ATB#" + attribute.Key] = attribute.Value.AsString();
                }
            }
            if (device.SubDevices != null)
            {
                foreach (IDeviceBrick subDevice in device.SubDevices.Values)
                {
                    Add(subDevice, values);
                }
            }
        }

        private static void Add(IConfiguration configuration, string path, List<KeyValuePair<string, IParameter>> parameters)
        {
            foreach (IParameter parameter in configuration.GetParameters())
            {
                if (parameter.Persisted)
                {
                    parameters.Add(new KeyValuePair<string, IParameter>(path, parameter));
                }
            }
            foreach (IConfiguration subConfiguration in configuration.GetSubConfigurations())
            {
                Add(subConfiguration, path + "|CFG#" + subConfiguration.Id, parameters);
            }
        }
    }
}
