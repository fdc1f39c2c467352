/*
 * Receives the active communication protocol id as an XML data item and copies it, lowercased,
 * into the CurrentCommProtocol attribute of the system device's extra-data parameter model.
 * SetDataItem first scans the reader for the item's string data and stores it in Data. It then
 * finds the parameter manager through the kernel passed in by the Kernel property; without a
 * kernel and a domain id the value stays only in Data. GetDataItem writes nothing, so the value
 * only flows inward, and the identifying properties return fixed strings.
 */
using System;
using System.Xml;
using System.Xml.Schema;

using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

using FilesManager.Architecture;

using ParametersManager.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;

using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.System
{
	/// <summary>
	/// Handles the active communication protocol id
	/// </summary>
	[DefaultService(true)]
	internal class CommunicationProtocolId : IDataAccessItem
    {
        /// <summary>
        /// Set through the Kernel property; SetDataItem skips the parameter-model update while it
        /// is null.
        /// </summary>
        private IKernel kernel = null;
        #region Constructors

        public CommunicationProtocolId()
        {
        }

        #endregion Constructors

        #region IDataAccessItem Members

        public void SetDataItem(XmlReader dataItemReader)
        {
            // The reader must already sit on a DtmItem element whose id attribute in the FDT
            // datatypes namespace is non-empty; otherwise Data keeps its previous value and only
            // the update step below runs.
            if(dataItemReader != null &&
                dataItemReader.NodeType == XmlNodeType.Element &&
                dataItemReader.Name.Equals(DataItemElement) &&
                dataItemReader.AttributeCount > 0 &&
                !string.IsNullOrEmpty(dataItemReader.GetAttribute(IdAttribute, _NS_FDT_DATATYPES_SCHEMA)))
            {
                // Reads forward to the first StringData element that has attributes and stops
                // there, so later data elements are ignored; if none is found the reader is
                // consumed to its end.
                while(dataItemReader.Read())
                {
                    if(dataItemReader.NodeType == XmlNodeType.Element)
                    {
                        // The expected name carries the current element's prefix, so an element
                        // with prefix dt is matched against dt:StringData and an unprefixed one
                        // against plain StringData.
                        string tempStringDataTagName = dataItemReader.Prefix.Length > 0 ? dataItemReader.Prefix + ":" + DataElement : DataElement;
                        if(dataItemReader.Name.Equals(tempStringDataTagName) && dataItemReader.AttributeCount > 0)
                        {
                            // When the string attribute is absent Data becomes null, and the
                            // update below is then skipped.
                            Data = dataItemReader.GetAttribute(stringAttribute);
                            break;
                        }
                    }
                }                
            }

            try
            {
                // Attribute path inside the extra-data parameter model; the model's full element
                // id is the kernel's domain id followed by kernelBasePath.
                string path = @"MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CurrentCommProtocol";
                string kernelBasePath = @"#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
                if (kernel != null && kernel.DomainId != null)
                {
                    ParametersManagerBrick extraDataPM = kernel.ElementsProvider.GetElement(kernel.DomainId + kernelBasePath) as ParametersManagerBrick;
                    if (extraDataPM != null)
                    {
                        IAttribute activeProtocolIdAttr = extraDataPM.GetElement(path) as IAttribute;
                        if (activeProtocolIdAttr != null && !string.IsNullOrEmpty(Data))
                        {
                            // Lowercased with the invariant culture before being written, so an
                            // incoming ModbusTCP and modbustcp store the same value.
                            activeProtocolIdAttr.ChangeFrom(this, Data.ToLowerInvariant());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures from the lookup or the attribute change are reported as a warning and
                // do not reach the caller.
                kernel.ServicesManager.NotifyError(ErrorLevel.Warning, "Error occured while setting communication parameters data." + "\r\n" + "Message:" + e.Message);
            }
        }

        /// <summary>
        /// Writes nothing to the writer; the protocol id is only read in, never written out.
        /// </summary>
        public void GetDataItem(XmlWriter writer)
        {
            
        }

        public string Id
        {
            get 
            {
                return "activeProtocolId";
            }
        }

        public string Name
        {
            get 
            {
                return "activeProtocol";
            }
        }

        public string DataType
        {
            get 
            {
                return "ascii";
            }
        }

        public string ItemType
        {
            get 
            {
                return "specific";
            }
        }

        public string ItemKind
        {
            get 
            {
                return "device";
            }
        }
        
        /// <summary>
        /// Current protocol id
        /// </summary>
        public string Data 
        { 
            get; 
            set; 
        }

        public IKernel Kernel
        {
            // The getter is private, so other code can hand the kernel in but cannot read it back.
            private get
            {
                return this.kernel;
            }
            set
            {
                this.kernel = value;
            }
        }

        #endregion

        #region Private Fields
        private const string DataItemElement = "DtmItem";
        private const string IdAttribute = "id";
        private const string DataElement = "StringData";
        private const string stringAttribute = "string";
        private const string _NS_FDT_DATATYPES_SCHEMA = "x-schema:FDTDataTypesSchema.xml";
        
        #endregion Private fields
    }
}
