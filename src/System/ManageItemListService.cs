/*
 * Exposes a fixed set of data-access items to an FDT-style XML exchange. ExecuteService dispatches
 * on a first argument of "Get", "Read" or "Write". Get describes every registered item, Read
 * restricts that description to the ids named in a selection buffer, and Write hands matching item
 * elements of an incoming buffer to the items themselves. The items list is filled in the
 * constructor and shared by all three actions, which match items by Id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;
using Tools.Xml;

namespace RENLAVO.SysDev.System
{
    /// <summary>
    /// This class is the service used to manage the item list
    /// </summary>
    [DefaultService(true)]
    class ManageItemListService : InputService
    {
        #region Constants
        private const string FdtElement = "FDT";
        private const string DataItemInfoListElement = "DtmItemInfoList";
        private const string DataItemElement = "DtmItemInfo";

        // List of accepted XML attributes for each element
        private const string IdAttribute = "id";
        private const string NameAttribute = "name";
        private const string DataTypeAttribute = "dataType";
        private const string ItemTypeAttribute = "itemType";
        private const string ItemKindAttribute = "itemKind";
        private const string ItemKindElement = "ItemKind";
        /// <summary>
        /// Default namespace of the FDT root element. The fdt prefix is bound separately to the
        /// datatypes schema, in which the id, name and dataType attributes are written and read.
        /// </summary>
        private const string fdtNameSpace = @"x-schema:DTMItemListSchema.xml";
        private const String _NS_FDT_PREFIX = "fdt";
        private const String _NS_FDT_DATATYPES_SCHEMA = @"x-schema:FDTDataTypesSchema.xml";
        #endregion

        #region Fields
        private readonly SystemDeviceBrick systemDevice;
        /// <summary>
        /// Filled in the constructor. An item appears in Get output, and can be read or written,
        /// only if it is in this list.
        /// </summary>
        private readonly List<IDataAccessItem> items = new List<IDataAccessItem>();
        #endregion

        #region Constructor
        public ManageItemListService(SystemDeviceBrick serviceOwner):
            base("ManageItemListService", serviceOwner)
        {
            systemDevice = serviceOwner;
            this.items.Add(new CommunicationProtocolId());
        }
        #endregion

        #region Protected methods
        protected override object[] DecodeParameters(object[] parameters)
        {
            return parameters;
        }

        /// <summary>
        /// Read and Write need the buffer as a second argument. Without it, or for an empty or
        /// unknown action, the result is null; Get ignores any further arguments.
        /// </summary>
        protected override object[] ExecuteService(object[] arguments)
        {
            object[] result = null;
            if ((arguments != null) && (arguments.Length != 0)) 
            {
                object[] param = arguments;
                if ((param != null) && (param.Length != 0))
                {
                    string action = param[0] as string;
                    if (!string.IsNullOrEmpty(action))
                    {
                        switch (action)
                        {
                            case "Read":
                                if (param.Length > 1)
                                {
                                    result = this.ReadItemList(param[1] as string);
                                }
                                break;

                            case "Write":
                                if (param.Length > 1)
                                {
                                    result = this.WriteItems(param[1] as string);
                                }
                                break;

                            case "Get":
                                result = this.GetItemList();
                                break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the current item list from xml (opening).
        /// </summary>
        /// <param name="itemsInfo">The items info.</param>
        /// <returns></returns>
        private object[] WriteItems(String itemsInfo)
        {
            object[] results = new object[1];

            List<String> openedItemIdList = new List<string>();

            // Parse xml
            XmlReader reader = Reading.CreateXmlReader(itemsInfo, true, true, true);
            while (reader.Read())
            {
                if (reader.NodeType.Equals(XmlNodeType.Element))
                {
                    // Elements are matched by qualified name, so a prefixed element such as
                    // fdt:DtmItem is not treated as an item.
                    if (reader.Name.Equals("DtmItem"))
                    {
                        // The id must be in the datatypes schema namespace; an unqualified id
                        // attribute is not found and the element is skipped.
                        String item = reader.GetAttribute(IdAttribute, _NS_FDT_DATATYPES_SCHEMA);
                        if (!string.IsNullOrEmpty(item))
                        {
                            // Write each DataItem with this ID
                            foreach(IDataAccessItem dataItem in this.items)
                            {
                                if (dataItem.Id.Equals(item))
                                {
                                    // The item receives the kernel before SetDataItem, which gets
                                    // the reader positioned on this DtmItem element.
                                    dataItem.Kernel = this.kernel;
                                    dataItem.SetDataItem(reader);
                                    // Ids are collected in buffer order and repeat if the same
                                    // item appears twice; ids matching no registered item are left
                                    // out.
                                    openedItemIdList.Add(dataItem.Id); // Add the dataItem to the openedItemIdList
                                }
                            }
                        }
                    }
                }
            }
            
            // The result is a single List<string> of the ids written, not XML.
            results[0] = openedItemIdList;
            return results;
        }

        /// <summary>
        /// Gets the item list.
        /// </summary>
        /// <returns></returns>
        private object[] GetItemList()
        {
            // Pairs the fdt prefix with the datatypes schema namespace used for the id, name and
            // dataType attributes below.
            var prefix = new KeyValuePair<String, String>(_NS_FDT_PREFIX, _NS_FDT_DATATYPES_SCHEMA);

            StringBuilder sb = new StringBuilder();

            XmlWriter writer = Writing.CreateXmlWriter(false, true, sb);

            Writing.StartBuffer(writer, FdtElement, fdtNameSpace, new[] { prefix });
            
            writer.WriteStartElement(DataItemInfoListElement);
            // Write each data item to xml
            foreach (IDataAccessItem itemInfo in this.items)
            {
                writer.WriteStartElement(DataItemElement);
                writer.WriteAttributeString(IdAttribute,  _NS_FDT_DATATYPES_SCHEMA, itemInfo.Id);
                writer.WriteAttributeString(NameAttribute,_NS_FDT_DATATYPES_SCHEMA, itemInfo.Name);
                writer.WriteAttributeString(DataTypeAttribute, _NS_FDT_DATATYPES_SCHEMA, itemInfo.DataType);
                // itemType is written without a namespace, unlike the three attributes above, and
                // the item kind goes into a nested ItemKind element rather than an attribute.
                writer.WriteAttributeString(ItemTypeAttribute, itemInfo.ItemType);
                writer.WriteStartElement(ItemKindElement);
                writer.WriteAttributeString(ItemKindAttribute, itemInfo.ItemKind);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            Writing.CloseBuffer(writer);

            return new object[] { sb.ToString() };
        }

        /// <summary>
        /// Reads the selected item list.
        /// </summary>
        /// <param name="itemsSelectedInfo">Selected items info.</param>
        /// <returns></returns>
        private object[] ReadItemList(String itemsSelectedInfo)
        {
            List<String> dataItemIds = new List<String>();

            XmlReader reader = Reading.CreateXmlReader(itemsSelectedInfo, true, true, true);
            while (reader.Read())
            {
                if (reader.NodeType.Equals(XmlNodeType.Element))
                {
                    if (reader.Name.Equals("DtmItemSelection"))
                    {
                        String dataItem = reader.GetAttribute(IdAttribute, _NS_FDT_DATATYPES_SCHEMA);
                        if (!string.IsNullOrEmpty(dataItem))
                        {
                            // Read each DataItem with this ID
                            foreach (IDataAccessItem itemInfo in this.items)
                            {
                                if (itemInfo.Id.Equals(dataItem))
                                {
                                    // Each requested id is kept only once, so a selection that
                                    // names the same item twice lists it once in the output.
                                    if (!dataItemIds.Contains(dataItem))
                                    {
                                        dataItemIds.Add(dataItem); // Add the dataItem to the dataItemIds
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Example: a selection naming B then A, with items registered in the order A, B,
            // produces descriptions in the order A, B, because GetSelectedItemList follows the
            // items list rather than the request.
            return this.GetSelectedItemList(dataItemIds);
        }

        /// <summary>
        /// Gets the selected item list.
        /// </summary>
        /// <param name="dataItemIds">The data item ids.</param>
        /// <returns></returns>
        private object[] GetSelectedItemList(List<String> dataItemIds)
        {
            var prefix = new KeyValuePair<String, String>(_NS_FDT_PREFIX, _NS_FDT_DATATYPES_SCHEMA);

            StringBuilder sb = new StringBuilder();

            XmlWriter writer = Writing.CreateXmlWriter(false, true, sb);

            Writing.StartBuffer(writer, FdtElement, fdtNameSpace, new[] { prefix });

            writer.WriteStartElement(DataItemInfoListElement);
            // Write each data item to xml
            foreach (IDataAccessItem itemInfo in this.items)
            {
                // Same layout as GetItemList, limited to the requested ids; an empty selection
                // yields an empty DtmItemInfoList.
                if (dataItemIds.Contains(itemInfo.Id))
                {

                    writer.WriteStartElement(DataItemElement);
                    writer.WriteAttributeString(IdAttribute, _NS_FDT_DATATYPES_SCHEMA, itemInfo.Id);
                    writer.WriteAttributeString(NameAttribute, _NS_FDT_DATATYPES_SCHEMA, itemInfo.Name);
                    writer.WriteAttributeString(DataTypeAttribute, _NS_FDT_DATATYPES_SCHEMA, itemInfo.DataType);
                    writer.WriteAttributeString(ItemTypeAttribute, itemInfo.ItemType);
                    writer.WriteStartElement(ItemKindElement);
                    writer.WriteAttributeString(ItemKindAttribute, itemInfo.ItemKind);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();

            Writing.CloseBuffer(writer);

            return new object[] { sb.ToString() };
        }
        #endregion

        #region Public methods
        protected override object[] EncodeResult(object[] parameters)
        {
            return parameters;
        }
        #endregion
    }
}
