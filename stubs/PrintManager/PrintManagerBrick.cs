// Stand-in for the host print manager brick (CD.PrintManager.Architecture): keeps the printable data models the bricks
// register and prints them (asks the registering provider for the data and writes what it gives into a report file).
//
// Model file format (the file given to RegisterPrintableDataModelFromBuffer; any root, its descendant PrintableData):
//   <PrintableDataModel>
//     <PrintableData id="…" provider="ParametersList" titleId="…" dataSourceId="…" representationId="…">
//       <Filter name="…" value="…"/>*
//     </PrintableData>*
//   </PrintableDataModel>
//   provider defaults to id; titleId defaults to id.
// Hierarchy file format (SetPrintableDataHierarchy; any root, nested Node elements):
//   <PrintableHierarchy><Node label="…" [modelId="…"] [context="…"] [dataId="…"]> Node* </Node>*</PrintableHierarchy>
//   A node prints the printable data of the registered models matching all its given attributes (none given: nothing),
//   then its child nodes. Report format: PrintManager.Report.PrintReportWriter.
// Service SelectPrintableData (the function of that name): see CD.PrintManager.Services.SelectPrintableDataService.
// Output line after each print: "PRINT <modelId | hierarchy file name | -> <number of data printed> <report path>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using CD.PrintManager.Services;
using PrintManager.Report;

namespace CD.PrintManager.Architecture
{
    /// <summary>
    /// Print manager brick providing the port "PrintManager".
    /// </summary>
    public class PrintManagerBrick : Brick, IPrintManagerPort, IServiceOwner
    {
        private sealed class RegisteredFile
        {
            public string ModelId;
            public string OwnerId;
            public IDataToPrintProvider Provider;
            public string FilePath;
            public string Context;
            public List<PrintableData> Data;
        }

        /// <summary>The provided port (this brick).</summary>
        [ProvidedPort("PrintManager")]
        public IPrintManagerPort port;

        [ProvidedService]
        private readonly SelectPrintableDataService selectPrintableDataService;

        private readonly object registrationLock = new object();
        private readonly List<RegisteredFile> files = new List<RegisteredFile>();
        private XmlElement hierarchy;
        private string hierarchyFilePath = string.Empty;

        /// <summary>Creates the brick and its SelectPrintableData service.</summary>
        public PrintManagerBrick()
        {
            selectPrintableDataService = new SelectPrintableDataService(this);
        }

        /// <summary>Sets the provided port.</summary>
        protected override void Loading(XmlDocument architectureElementConfiguration)
        {
            port = this;
        }

        /// <summary>Reads the model file and keeps its printable data for the model id.</summary>
        public void RegisterPrintableDataModelFromBuffer(string modelId, string ownerId, IDataToPrintProvider provider, string filePath, string context)
        {
            XmlDocument document = LoadDocument(filePath);
            if (document == null)
            {
                return;
            }
            RegisteredFile file = new RegisteredFile();
            file.ModelId = modelId;
            file.OwnerId = ownerId;
            file.Provider = provider;
            file.FilePath = filePath;
            file.Context = context;
            file.Data = new List<PrintableData>();
            foreach (XmlNode node in document.GetElementsByTagName("PrintableData"))
            {
                XmlElement element = (XmlElement)node;
                string id = element.GetAttribute("id");
                if (id.Length == 0)
                {
                    NotifyError("printable data without id in " + filePath);
                    continue;
                }
                PrintableData data = new PrintableData(id);
                data.ProviderId = Attribute(element, "provider", id);
                data.TitleId = Attribute(element, "titleId", id);
                data.DataSourceId = Attribute(element, "dataSourceId", null);
                data.RepresentationId = Attribute(element, "representationId", null);
                data.Context = context;
                data.ModelId = modelId;
                foreach (XmlNode filterNode in element.GetElementsByTagName("Filter"))
                {
                    XmlElement filter = (XmlElement)filterNode;
                    data.FilterSettings[filter.GetAttribute("name")] = filter.GetAttribute("value");
                }
                file.Data.Add(data);
            }
            lock (registrationLock)
            {
                files.RemoveAll(f => f.ModelId == modelId && f.Context == context);
                files.Add(file);
            }
        }

        /// <summary>Forgets every file registered for the model id.</summary>
        public void UnregisterPrintableDataModel(string modelId)
        {
            lock (registrationLock)
            {
                files.RemoveAll(f => f.ModelId == modelId);
            }
        }

        /// <summary>Loads the hierarchy file (empty path: no hierarchy).</summary>
        public void SetPrintableDataHierarchy(string filePath)
        {
            hierarchy = null;
            hierarchyFilePath = string.Empty;
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            XmlDocument document = LoadDocument(filePath);
            if (document != null)
            {
                hierarchy = document.DocumentElement;
                hierarchyFilePath = filePath;
            }
        }

        /// <summary>Prints along the loaded hierarchy; returns the number of data printed.</summary>
        public int PrintHierarchy(string outputPath)
        {
            int count = 0;
            using (PrintReportWriter report = new PrintReportWriter(outputPath))
            {
                if (hierarchy != null)
                {
                    foreach (XmlNode child in hierarchy.ChildNodes)
                    {
                        XmlElement element = child as XmlElement;
                        if (element != null && element.Name == "Node")
                        {
                            count += PrintNode(report, element);
                        }
                    }
                }
            }
            WriteOutput("PRINT " + (hierarchyFilePath.Length == 0 ? "-" : Path.GetFileName(hierarchyFilePath)) + " " + count + " " + outputPath);
            return count;
        }

        private int PrintNode(PrintReportWriter report, XmlElement node)
        {
            int count = 0;
            report.BeginGroup(node.GetAttribute("label"));
            string modelId = Attribute(node, "modelId", null);
            string context = Attribute(node, "context", null);
            string dataId = Attribute(node, "dataId", null);
            if (modelId != null || context != null || dataId != null)
            {
                count += PrintSelection(report, modelId, context, dataId == null ? null : new List<string> { dataId });
            }
            foreach (XmlNode child in node.ChildNodes)
            {
                XmlElement element = child as XmlElement;
                if (element != null && element.Name == "Node")
                {
                    count += PrintNode(report, element);
                }
            }
            report.EndGroup();
            return count;
        }

        // Prints the data of the registered files matching the model (null: any), the context (null: any) and the ids (null: any).
        private int PrintSelection(PrintReportWriter report, string modelId, string context, List<string> dataIds)
        {
            // Files grouped by model, models in the order of their first registration.
            List<string> modelOrder = new List<string>();
            Dictionary<string, List<RegisteredFile>> selected = new Dictionary<string, List<RegisteredFile>>();
            lock (registrationLock)
            {
                foreach (RegisteredFile file in files)
                {
                    if ((modelId == null || file.ModelId == modelId) && (context == null || file.Context == context))
                    {
                        if (!selected.ContainsKey(file.ModelId))
                        {
                            selected.Add(file.ModelId, new List<RegisteredFile>());
                            modelOrder.Add(file.ModelId);
                        }
                        selected[file.ModelId].Add(file);
                    }
                }
            }

            int count = 0;
            foreach (string selectedModel in modelOrder)
            {
                report.BeginModel(selectedModel, selected[selectedModel][0].OwnerId);
                foreach (RegisteredFile file in selected[selectedModel])
                {
                    foreach (PrintableData registered in file.Data)
                    {
                        if (dataIds != null && !dataIds.Contains(registered.Id))
                        {
                            continue;
                        }
                        PrintOne(report, file.Provider, registered);
                        count++;
                    }
                }
                report.EndModel();
            }
            return count;
        }

        private void PrintOne(PrintReportWriter report, IDataToPrintProvider provider, PrintableData registered)
        {
            PrintableData data = registered.Clone();
            string content = null;
            string error = null;
            try
            {
                if (provider == null)
                {
                    throw new InvalidOperationException("no data to print provider");
                }
                data.Title = provider.GetDataToPrintTitle(data.TitleId) ?? data.TitleId;
                Dictionary<string, PrintableData> request = new Dictionary<string, PrintableData>();
                request.Add(data.Id, data);
                content = provider.GetDataToPrint(request);
            }
            catch (Exception e)
            {
                error = e.GetType().Name + ": " + e.Message;
                NotifyError("printing " + data.ModelId + "/" + data.Id + " failed: " + error);
            }
            report.WriteData(data.Id, data.ProviderId, data.Context, data.Title ?? data.TitleId, content, error);
        }

        private XmlDocument LoadDocument(string filePath)
        {
            try
            {
                string text;
                if (kernel != null && kernel.FilesManager != null && kernel.FilesManager.DataFolderZipped)
                {
                    text = kernel.FilesManager.BuildStringReader(filePath);
                }
                else
                {
                    text = File.ReadAllText(filePath);
                }
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.LoadXml(text);
                return document;
            }
            catch (Exception e)
            {
                NotifyError("cannot read " + filePath + ": " + e.Message);
                return null;
            }
        }

        private static string Attribute(XmlElement element, string name, string defaultValue)
        {
            string value = element.GetAttribute(name);
            return value.Length == 0 ? defaultValue : value;
        }

        private void NotifyError(string message)
        {
            if (kernel != null && kernel.ServicesManager != null)
            {
                kernel.ServicesManager.NotifyError(ErrorLevel.Warning, "PrintManager: " + message);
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
