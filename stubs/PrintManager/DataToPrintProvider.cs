// Stand-in for the host print manager's tools (CD.PrintManager.Tools): the dispatcher a brick uses to implement
// IDataToPrintProvider.GetDataToPrint with one function per provider id.
using System.Collections.Generic;
using System.Text;
using CD.PrintManager.Architecture;

namespace CD.PrintManager.Tools
{
    /// <summary>
    /// Dispatches each printable data to the function registered for its provider id and appends the results.
    /// </summary>
    public class DataToPrintProvider
    {
        /// <summary>Makes the data to print of one printable data.</summary>
        public delegate string GetDataToPrintFunction(string title, string dataSourceId, string representationId, Dictionary<string, string> filterSettings);

        private readonly Dictionary<string, GetDataToPrintFunction> functions = new Dictionary<string, GetDataToPrintFunction>();
        private int bufferDefaultLength = 256;

        /// <summary>Initial capacity of the result buffer.</summary>
        public int DatasToPrintBufferDefaultLength
        {
            get { return bufferDefaultLength; }
            set { bufferDefaultLength = value > 0 ? value : 0; }
        }

        /// <summary>Registers (or replaces) the function of a provider id.</summary>
        public void RegisterProvider(string providerId, GetDataToPrintFunction function)
        {
            if (function == null)
            {
                functions.Remove(providerId);
            }
            else
            {
                functions[providerId] = function;
            }
        }

        /// <summary>
        /// For each entry (key: printable data id; value: its description, may be null), calls the function of
        /// value.ProviderId (or of the key when there is none) with the title, source, representation and filters,
        /// and appends its result. Entries without a registered function add nothing.
        /// </summary>
        public string GetDataToPrint(IDictionary<string, PrintableData> dataIds)
        {
            StringBuilder buffer = new StringBuilder(bufferDefaultLength);
            if (dataIds == null)
            {
                return string.Empty;
            }
            foreach (KeyValuePair<string, PrintableData> entry in dataIds)
            {
                PrintableData data = entry.Value;
                string providerId = data != null && !string.IsNullOrEmpty(data.ProviderId) ? data.ProviderId : entry.Key;
                GetDataToPrintFunction function;
                if (providerId == null || !functions.TryGetValue(providerId, out function))
                {
                    continue;
                }
                string title = entry.Key;
                string dataSourceId = null;
                string representationId = null;
                Dictionary<string, string> filters = new Dictionary<string, string>();
                if (data != null)
                {
                    title = data.Title ?? data.TitleId ?? entry.Key;
                    dataSourceId = data.DataSourceId;
                    representationId = data.RepresentationId;
                    filters = new Dictionary<string, string>(data.FilterSettings);
                }
                buffer.Append(function(title, dataSourceId, representationId, filters));
            }
            return buffer.ToString();
        }
    }
}
