// Stand-in for the host print manager's architecture (CD.PrintManager.Architecture): the print manager port the bricks
// register their printable data models on, the provider interface a brick implements to give the data to print, and the
// description of one printable data.
using System.Collections.Generic;
using ArchitectureLayer.Architecture;

namespace CD.PrintManager.Architecture
{
    /// <summary>
    /// Port of the print manager (provided under the port name "PrintManager").
    /// </summary>
    public interface IPrintManagerPort : IFunctionalPort
    {
        /// <summary>
        /// Registers the printable data listed in a model file (given by its path) for a model id; several files may be
        /// registered for one model id, each with its context.
        /// </summary>
        void RegisterPrintableDataModelFromBuffer(string modelId, string ownerId, IDataToPrintProvider provider, string filePath, string context);

        /// <summary>Forgets every file registered for the model id.</summary>
        void UnregisterPrintableDataModel(string modelId);

        /// <summary>Loads the hierarchy of printable data (file path; empty to clear it).</summary>
        void SetPrintableDataHierarchy(string filePath);
    }

    /// <summary>
    /// Gives the data to print of a brick.
    /// </summary>
    public interface IDataToPrintProvider
    {
        /// <summary>Data to print for the printable data given, keyed by printable data id, appended in the dictionary's order.</summary>
        string GetDataToPrint(IDictionary<string, PrintableData> dataIds);

        /// <summary>Title (localized) of a printable data title id.</summary>
        string GetDataToPrintTitle(string titleId);
    }

    /// <summary>
    /// One printable data of a model file: which provider function makes it, with which title, source, representation and filters.
    /// </summary>
    public class PrintableData
    {
        private readonly Dictionary<string, string> filterSettings = new Dictionary<string, string>();

        /// <summary>Creates a printable data with its id.</summary>
        public PrintableData(string id)
        {
            Id = id;
        }

        /// <summary>Id of the printable data within its model.</summary>
        public string Id { get; private set; }

        /// <summary>Id of the provider function that makes the data (e.g. "ParametersList"); defaults to Id.</summary>
        public string ProviderId { get; set; }

        /// <summary>Title id, resolved through IDataToPrintProvider.GetDataToPrintTitle.</summary>
        public string TitleId { get; set; }

        /// <summary>Resolved title given to the provider function (TitleId when not resolved).</summary>
        public string Title { get; set; }

        /// <summary>Data source (e.g. a group or configuration id).</summary>
        public string DataSourceId { get; set; }

        /// <summary>Representation (e.g. a panel id).</summary>
        public string RepresentationId { get; set; }

        /// <summary>Context of the model file the data comes from.</summary>
        public string Context { get; set; }

        /// <summary>Model id the data is registered for.</summary>
        public string ModelId { get; set; }

        /// <summary>Filter settings given to the provider function.</summary>
        public Dictionary<string, string> FilterSettings
        {
            get { return filterSettings; }
        }

        /// <summary>Returns a copy (filters included).</summary>
        public PrintableData Clone()
        {
            PrintableData copy = new PrintableData(Id);
            copy.ProviderId = ProviderId;
            copy.TitleId = TitleId;
            copy.Title = Title;
            copy.DataSourceId = DataSourceId;
            copy.RepresentationId = RepresentationId;
            copy.Context = Context;
            copy.ModelId = ModelId;
            foreach (KeyValuePair<string, string> filter in filterSettings)
            {
                copy.filterSettings[filter.Key] = filter.Value;
            }
            return copy;
        }
    }
}
