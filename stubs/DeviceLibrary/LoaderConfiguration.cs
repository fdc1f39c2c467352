// Stand-in for the device library's loader configuration of a drive: which parameters a drive's loader configuration
// file holds and how their values are coded (shared by the export and import of the loader configuration file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using ParametersManager.Valorizations.Parameters;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.System;

namespace Devices.Services
{
    /// <summary>
    /// A drive's loader configuration: one configuration slot "1" whose file "1.i" holds the value of the i-th persisted
    /// parameter (with a Value attribute) of the drive's models, in model order, as the hexadecimal text of its UTF-8 bytes.
    /// </summary>
    internal static class LoaderConfiguration
    {
        /// <summary>Id of the only configuration slot.</summary>
        public const string SlotId = "1";

        /// <summary>The persisted parameters with a Value attribute of the device's models, in model order.</summary>
        public static List<IParameter> Parameters(IDeviceBrick device)
        {
            List<IParameter> parameters = new List<IParameter>();
            foreach (KeyValuePair<string, IParameter> parameter in InstanceData.PersistedParameters(device))
            {
                if (parameter.Value.GetAttribute("Value") != null)
                {
                    parameters.Add(parameter.Value);
                }
            }
            return parameters;
        }

        /// <summary>Sets the parameter's Value attribute from text; false when it does not take the text.</summary>
        public static bool SetValue(IParameter parameter, object sender, string value)
        {
            try
            {
                parameter.GetAttribute("Value").ChangeFromString(sender, value);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>The file id of the parameter at that index (0-based).</summary>
        public static string FileId(int index)
        {
            return SlotId + "." + (index + 1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The parameter index (0-based) a file id names ("1.2" or "001.002"), or -1.</summary>
        public static int Index(string fileId)
        {
            string[] parts = (fileId ?? string.Empty).Split('.');
            int slot;
            int file;
            if (parts.Length == 2 && int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out slot)
                && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out file)
                && slot.ToString(CultureInfo.InvariantCulture) == SlotId && file > 0)
            {
                return file - 1;
            }
            return -1;
        }

        /// <summary>Codes a value as file data.</summary>
        public static string Encode(string value)
        {
            return HexaTool.ByteArrayToHexaString(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>Decodes file data into a value; null when the data is not hexadecimal text.</summary>
        public static string Decode(string data)
        {
            try
            {
                return Encoding.UTF8.GetString(HexaTool.HexaStringToByteArray(data));
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
