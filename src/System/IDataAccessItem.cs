/*
 * Describes a data item with identity, type descriptors and text data, loaded from an XmlReader,
 * saved to an XmlWriter, and given a kernel.
 */
using System.Xml;
using ArchitectureLayer.Architecture;


namespace RENLAVO.SysDev.System
{
    interface IDataAccessItem
    {
        string Id { get; }
        string Name { get; }
        string DataType { get; }
        string ItemType { get; }
        string ItemKind { get; }
        ArchitectureLayer.Architecture.IKernel Kernel { set; }
        string Data { get; set; }

        void SetDataItem(XmlReader dataItem);
        void GetDataItem(XmlWriter writer);
    }
}
