/*
 * Imports device data saved by an earlier application into the current topology. DecodeArguments
 * takes the target application type and the saved data out of an XML buffer. LoadParameterModels
 * runs each saved parameter model through an XSLT and loads it into the conversion
 * parameters-manager port under an id prefixed with its device id. Four DeviceConversion device
 * services are then called in order: set topology, before convert, convert and after convert.
 * storedData, the target guid and the two model lists are shared between these steps and are reset
 * on each import, and the conversion module is loaded for the whole sequence and unloaded at its
 * end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using CommonTools.IO;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Device;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Model;

namespace RENLAVO.SysDev.System
{
    /// <summary>
    ///     Import conversion data from DTM List screen
    /// </summary>
    [DefaultService(true)]
    public class ImportConversionData : SynchronousService
    {
        #region constants (public)

        /// <summary>
        /// These are the public ids of the DeviceConversion device services called by SetTopology,
        /// BeforeSystemConvert, SystemConvert and AfterSystemConvert.
        /// </summary>
        public const string _SetTopologyServiceId = "DeviceConversion.SetTopology";
        public const string _BeforeSystemConvertServiceId = "DeviceConversion.BeforeSystemConvert";
        public const string _SystemConvertServiceId = "DeviceConversion.SystemConvert";
        public const string _AfterSystemConvertServiceId = "DeviceConversion.AfterSystemConvert";
        public const string _ServiceId = "ImportConversionData";

        #endregion

        #region constants (private)
        /// <summary>
        /// These are the element and attribute names that DecodeArguments expects to find in the
        /// import buffer.
        /// </summary>
        private const string _DeviceConversion = "DeviceConversion";
        private const string _TargetDTMApplicationType = "TargetDTMApplicationType";
        private const string _IdAttribute = "id";
        private const string _SourceDTMInformation = "SourceDTMInformation";
        #endregion

        #region fields

        private readonly SystemDeviceBrick systemDevice;
        /// <summary>
        /// The value stays Guid.Empty when the buffer has no TargetDTMApplicationType element, or
        /// when that element has no id attribute.
        /// </summary>
        private Guid guidTargetApplicationType = Guid.Empty;
        /// <summary>
        /// Holds the saved-data XML taken from the buffer; null means decoding failed, and
        /// DoExecute then reports an invalid buffer.
        /// </summary>
        private string storedData;
        /// <summary>
        /// Topology models go to the SetTopology call, and all other models go to SystemConvert.
        /// </summary>
        private List<DeviceSavedPMStructure> topologyModelList = new List<DeviceSavedPMStructure>();
        private List<DeviceSavedPMStructure> deviceModelList = new List<DeviceSavedPMStructure>();
        /// <summary>
        /// These come from the name and version attributes of the SavedData root. They are not
        /// reset between imports, so a buffer without that root keeps the values from the previous
        /// import.
        /// </summary>
        private string sourceDTMId;
        private Version sourceDTMVersion;

        #endregion

        #region constructor

        public ImportConversionData(SystemDeviceBrick serviceOwner) : base("ImportConversionData", serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Loads a model from a XmlNode in a previous application data context where the model was saved
        /// </summary>
        /// <param name="savedModelNode"></param>
        /// <param name="xslTransform"></param>
        private void LoadModelFromSavedXmlNode(XmlNode savedModelNode, XslCompiledTransform xslTransform)
        {
            // Collects the XSLT output, which is what finally gets loaded into the conversion
            // port.
            StringWriter xmlOutputString = new StringWriter();


            // A zipped model is rebuilt as an uncompressed ModelData element with the same
            // modelId, so the transform below receives a ModelData node in both cases.
            if (savedModelNode.Name == "ZippedModelData")
            {
                XmlNode modelDataNode;
                XmlDocument holderXmlDoc = new XmlDocument();
                holderXmlDoc.XmlResolver = null;
                holderXmlDoc.InnerXml = savedModelNode.OuterXml;
                XmlElement zippedModelDataNode = savedModelNode as XmlElement;
                // Decompression runs outside the try below, so a failure here is not reported
                // through NotifyError and propagates to the caller instead.
                string transformModelDataString = CommonTools.IO.FilesManager.Decompress(savedModelNode.InnerText);
                // create the DOM node
                modelDataNode = holderXmlDoc.CreateElement("ModelData");
                XmlAttribute modelIdAttribute = holderXmlDoc.CreateAttribute("modelId");
                // The modelId is copied from the zipped node, whose attribute the caller has
                // already rewritten to the internal id.
                modelIdAttribute.Value = zippedModelDataNode.GetAttribute("modelId");
                modelDataNode.Attributes.Append(modelIdAttribute);
                modelDataNode.InnerXml = transformModelDataString;
                
                // Only the local reference is replaced; the caller's document still holds the
                // zipped node.
                savedModelNode = modelDataNode;
            }

                // A failed transform is reported as severe and the model is not loaded, but the
                // caller still records a structure for it in one of the lists.
                try
                {
                    using (XmlReader xmlDataReader = new XmlNodeReader(savedModelNode))
                    {
                        using (XmlWriter xmlOutput = new XmlTextWriter(xmlOutputString))
                        {
                            xslTransform.Transform(xmlDataReader, xmlOutput);
                        }

                    }
                }
                catch (Exception ex)
                {
                    kernel.ServicesManager.NotifyError(ErrorLevel.Severe, "Unable to convert the saved model: " + ex.Message);
                    return;
                }
                // The caller builds a DeviceSavedPMStructure right after this returns, and that
                // structure asks the port for the model by its internal id.
                systemDevice.deviceConversionPMPort.LoadModelFromResource(xmlOutputString.ToString(), null);
        }

        /// <summary>
        /// Tamporarly load in Parameter Manager the model of devices saved in data from a previous version of the 
        /// application. Thus the PM will provide these models for conversion.
        /// </summary>
        private void LoadParameterModels()
        {
            // Both lists are rebuilt from scratch on every import.
            topologyModelList.Clear();
            deviceModelList.Clear();
            XmlDocument holderXmlDoc = new XmlDocument();
            holderXmlDoc.XmlResolver = null;
            // This throws XmlException when storedData is not well-formed; DoExecute does not
            // catch it, although its finally block still unloads the conversion module.
            holderXmlDoc.LoadXml(storedData);

            XmlNode DtmInformation = holderXmlDoc.SelectSingleNode ("SavedData");
            if (DtmInformation != null)
            {
                sourceDTMId = DtmInformation.Attributes["name"].Value;
                sourceDTMVersion = new Version(DtmInformation.Attributes["version"].Value);
            }


            XslCompiledTransform xslTransform = new XslCompiledTransform();
            // This stylesheet is applied to each saved model before the model is loaded into the
            // port. When the data folder is zipped, the file is first extracted and the first
            // extracted path is used.
            string fullPath = kernel.GetFullAbsoluteDataPath(null, "data/DeviceConversionModule/DeviceConversionSavedDataToPM.xslt");
            if (kernel != null && kernel.FilesManager.DataFolderZipped)
            {
                fullPath = kernel.FilesManager.ExtractFileToIsoLatedStorage(fullPath)[0];
            }
            xslTransform.Load(fullPath);

            // These are the system-level models. ZippedModelData nodes are looked for only when
            // there is no plain ModelData node at all, so each level is read in a single form.
            XmlNodeList modelNodeList = holderXmlDoc.SelectNodes("SavedData/ModuleData/BrickData/ParametersManagerData/ModelData");
            if (modelNodeList.Count == 0)
                modelNodeList = holderXmlDoc.SelectNodes("SavedData/ModuleData/BrickData/ParametersManagerData/ZippedModelData");
            foreach (XmlNode xmlNode in modelNodeList)
            {
                XmlAttribute modelIdAttribute = xmlNode.Attributes["modelId"];
                if (modelIdAttribute != null)
                {
                    // The device id joins the SavedData name, the ModuleData moduleId and the
                    // BrickData brickId with '#'; for example, "Sys", "M1" and "B2" give
                    // "Sys#M1#B2". The four ParentNode steps depend on the exact path selected
                    // above.
                    String deviceId = xmlNode.ParentNode.ParentNode.ParentNode.ParentNode.Attributes["name"].Value + "#" + xmlNode.ParentNode.ParentNode.ParentNode.Attributes["moduleId"].Value + "#" + xmlNode.ParentNode.ParentNode.Attributes["brickId"].Value;
                    string savedModelId = modelIdAttribute.Value;
                    string internalModelId = DeviceSavedPMStructure.InternalModelId(deviceId, savedModelId); 
                    // The attribute is rewritten in the document before the node is loaded, giving
                    // for example "{Sys#M1#B2}Topology". This is the same internal id that
                    // DeviceSavedPMStructure asks the port for.
                    modelIdAttribute.Value = internalModelId;
                    LoadModelFromSavedXmlNode(xmlNode, xslTransform);
                    // Only a saved id of exactly "Topology" goes to the topology list; every other
                    // id counts as device data.
                    if (savedModelId == "Topology")
                    {
                        topologyModelList.Add(new DeviceSavedPMStructure(deviceId, savedModelId, systemDevice.deviceConversionPMPort));
                    }
                    else
                    {
                        deviceModelList.Add(new DeviceSavedPMStructure(deviceId, savedModelId, systemDevice.deviceConversionPMPort));
                    }
                }
            }

            // These are the models of devices nested under an inner DeviceData element, read with
            // the same rule of plain ModelData first and zipped only as a fallback.
            XmlNodeList deviceModelNodeList = holderXmlDoc.SelectNodes("SavedData/ModuleData/BrickData/DeviceData/DeviceData/ModuleData/BrickData/ParametersManagerData/ModelData");
            if (deviceModelNodeList.Count == 0)
                deviceModelNodeList = holderXmlDoc.SelectNodes("SavedData/ModuleData/BrickData/DeviceData/DeviceData/ModuleData/BrickData/ParametersManagerData/ZippedModelData");
            foreach (XmlNode xmlNode in deviceModelNodeList)
            {
                XmlAttribute modelIdAttribute = xmlNode.Attributes["modelId"];
                if (modelIdAttribute != null)
                {
                    // Four levels up from the model node is the inner DeviceData element, and here
                    // its deviceId attribute alone identifies the device.
                    String sourceDeviceId = xmlNode.ParentNode.ParentNode.ParentNode.ParentNode.Attributes["deviceId"].Value;
                    string savedModelId = modelIdAttribute.Value;
                    string internalModelId = DeviceSavedPMStructure.InternalModelId(sourceDeviceId, savedModelId); 
                    modelIdAttribute.Value = internalModelId;
                    LoadModelFromSavedXmlNode(xmlNode, xslTransform);
                    deviceModelList.Add(new DeviceSavedPMStructure(sourceDeviceId, savedModelId, systemDevice.deviceConversionPMPort));
                }
            }
        }

        /// <summary>
        /// Set Topology from collected data
        /// </summary>
        /// <returns></returns>
        private bool SetTopology()
        {
            bool result = true;
            // Passes the source id and version, the target application type and the topology
            // models. An exception thrown by the service call itself is outside the try.
            object[] objArray = systemDevice.ExecuteSynchronousDeviceService (_SetTopologyServiceId, new object[] { sourceDTMId, sourceDTMVersion, guidTargetApplicationType, topologyModelList });
            // A null or empty reply, or a first element that is not a bool, ends in the catch: the
            // failure is reported as severe and false is returned.
            try
            {
                result = (bool)objArray[0];
            }
            catch
            {
                kernel.ServicesManager.NotifyError(ErrorLevel.Severe, "Unable to launch the service 'DeviceConversion.SetTopology': " + objArray);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Tells the module being in graph topology conversion to do all operations needed before the actual device datas are set.
        /// In case of the derating type of topology conversion most of the job is done in this service
        /// In future may also use ApplyTopology
        /// </summary>
        /// <returns></returns>
        private bool BeforeSystemConvert()
           {
            bool result = true;
            // This call takes no arguments; its reply is handled the same way as in SetTopology.
            object[] objArray = systemDevice.ExecuteSynchronousDeviceService (_BeforeSystemConvertServiceId, new object[] { });
            try
            {
                result = (bool)objArray[0];
            }
            catch
            {
                kernel.ServicesManager.NotifyError(ErrorLevel.Severe, "Unable to launch the service 'DeviceConversion.BeforeSystemConvert': " + objArray);
                result = false;
            }
            return result;

        }

        /// <summary>
        /// Set data for all devices from saved data in the context of the previous TPM application
        /// </summary>
        /// <returns></returns>
        private bool SystemConvert()
        {
            bool result = true;
            // Takes the same arguments as SetTopology, except that the device models are passed
            // instead of the topology models.
            object[] objArray = systemDevice.ExecuteSynchronousDeviceService(_SystemConvertServiceId, new object[] { sourceDTMId, sourceDTMVersion, guidTargetApplicationType, deviceModelList });
            try
            {
                result = (bool)objArray[0];
            }
            catch
            {
                kernel.ServicesManager.NotifyError(ErrorLevel.Severe, "Unable to launch the service 'DeviceConversion.SystemConvert': " + objArray);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Tells the module being in graph topology conversion to do all operations needed after the imported device datas are set.
        /// In case of the derating type of topology conversion most of the job is done in this service
        /// In future may also use ApplyTopology
        /// </summary>
        ///  <returns></returns>
        private bool AfterSystemConvert()
        {
            bool result = true;
            // Takes no arguments; the reply is handled the same way as in SetTopology.
            object[] objArray = systemDevice.ExecuteSynchronousDeviceService(_AfterSystemConvertServiceId, new object[] { });
            try
            {
                result = (bool)objArray[0];
            }
            catch
            {
                kernel.ServicesManager.NotifyError(ErrorLevel.Severe, "Unable to launch the service 'DeviceConversion.AfterSystemConvert': " + objArray);
                result = false;
            }
            return result;
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            bool result = true;
            // The raw buffer is kept here only so it can be quoted in the error report below.
            string _buffer = (string)arguments[0];

            // Sets storedData and guidTargetApplicationType. storedData stays null when the buffer
            // is not a DeviceConversion document with saved data, or when parsing fails.
            DecodeArguments(arguments);
            if (storedData != null)
            {
                // The module is loaded before the try and unloaded in the finally, so it is
                // unloaded even if a later step throws.
                systemDevice.LoadConversionModule();
                try
                {
                    // The models must be in the port before SetTopology and SystemConvert run,
                    // because both receive lists of structures that hold those models.
                    LoadParameterModels();

                    // Each later step runs only if the one before it returned true, with
                    // AfterSystemConvert as the one exception.
                    systemDevice.PrepareForEditTopology(true);
                    result = SetTopology();
                    if (result)
                    {
                        systemDevice.ApplyTopology(true);
                        result = BeforeSystemConvert();
                        if (result)
                        {
                            result = SystemConvert();
                            // AfterSystemConvert comes first in this expression, so it runs even
                            // when SystemConvert returned false. The import counts as successful
                            // only if both calls returned true.
                            result = AfterSystemConvert() && result;
                        }
                    }
                }
                finally
                {
                    systemDevice.UnloadConversionModule();
                }
            }
            else
            {
                // When DecodeArguments has already caught a parse error, this adds a second report
                // for the same buffer.
                kernel.ServicesManager.NotifyError(ErrorLevel.Severe, "Invalid buffer format:" + '\t' + "BUFFER TO IMPORT: " + _buffer);
                result = false;
            }
            return new object[] { result };
        }

        private void DecodeArguments(object[] arguments)
        {
            string _buffer = (string)arguments[0];
            // These are reset so that a failed decode cannot reuse data from an earlier import.
            storedData = null;
            guidTargetApplicationType = Guid.Empty;
            try
            {
                XmlDocument xmlBuffer = new XmlDocument();
                xmlBuffer.XmlResolver = null;
                xmlBuffer.LoadXml(_buffer);
                if (xmlBuffer.DocumentElement != null)
                {
                    XmlNode zippedDataNode = xmlBuffer.DocumentElement;
                    // The expected layout is a DeviceConversion root whose first child may be
                    // TargetDTMApplicationType, followed by SourceDTMInformation; when the target
                    // type is missing, SourceDTMInformation must be the first child.
                    if (zippedDataNode.Name == _DeviceConversion)
                    {
                        // TargetDTMApplicationType
                        zippedDataNode = zippedDataNode.FirstChild; 
                        if(zippedDataNode != null && zippedDataNode.Name == _TargetDTMApplicationType)
                        {
                            XmlNode IdName = zippedDataNode.Attributes.GetNamedItem(_IdAttribute);
                            if (IdName != null)
                                guidTargetApplicationType = new Guid(IdName.Value);
                            zippedDataNode = zippedDataNode.NextSibling;
                        }
                        if (zippedDataNode != null && zippedDataNode.Name == _SourceDTMInformation && zippedDataNode.HasChildNodes)
                        {
                            // Only the first child of SourceDTMInformation is checked. If it is
                            // ZippedSavedData, its text is decompressed; otherwise the whole inner
                            // XML is used as it is.
                            if (zippedDataNode.FirstChild.Name == "ZippedSavedData")
                            {
                                storedData = CommonTools.IO.FilesManager.Decompress(zippedDataNode.FirstChild.InnerText);
                            }
                            else
                            {
                                storedData = zippedDataNode.InnerXml;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException)
            {
                kernel.ServicesManager.NotifyError(ErrorLevel.Severe, ex.Message + '\t' + "BUFFER TO IMPORT: " + _buffer);
            }
        }
        #endregion
    }

    /// <summary>
    /// Pairs a saved device id and a saved model id with the model that the conversion port holds
    /// under their combined internal id.
    /// </summary>
    public class DeviceSavedPMStructure
    {
        #region constructors
        public DeviceSavedPMStructure(string deviceId, string modelId, IParametersManagerPort internalPMPort)
        {
            DeviceId = deviceId;
            ModelId = modelId;
            // The model is fetched only once, at construction, so it must already be loaded into
            // the port by then.
            Model = internalPMPort.GetModel(InternalModelId(deviceId, modelId));
        }
        #endregion

        #region methods
        /// <summary>
        /// For example, ("Sys#M1#B2", "Topology") gives "{Sys#M1#B2}Topology".
        /// </summary>
        public static string InternalModelId(string deviceId, string modelId) { return "{"+ deviceId + "}" + modelId; }
        #endregion

        #region properties
        public string DeviceId { get; private set; }

        public string ModelId { get; private set; }

        public IModel Model { get; private set; }
        #endregion
    }

}
