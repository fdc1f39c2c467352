/*
 * Returns the owner's physical protocol names as XML. No arguments are decoded, and ExecuteService
 * asks the protocol manager for the list. EncodeResult then writes one SupportedProtocol element
 * with an id attribute per name inside a GetSupportedProtocolsRet root.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RENLAVO.SysDev.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using System.Xml;
using Tools.Xml;
using ConsoleSimulation;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute]
    class GetSupportedProtocolsService : InputService
    {
        const String DefaultCultureName = "en-US";

        public GetSupportedProtocolsService(DeviceBrick serviceOwner)
            : base("GetSupportedProtocols", serviceOwner)
        {
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            // Returns an empty array rather than null, so the base pipeline always goes on to
            // ExecuteService.
            return new object[] { };
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            ICollection<string> protocolsList = this.serviceOwner.ProtocolManager.GetPhysicalProtocolsList();

            return new object[] { protocolsList };
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            StringBuilder stReader = new StringBuilder();
            XmlWriter xmlWriter = Writing.CreateXmlWriter(true, true, stReader);
            Writing.StartBuffer(xmlWriter, "GetSupportedProtocolsRet");

            // The cast expects the collection produced by ExecuteService. For two names such as
            // "a" and "b", the output holds two SupportedProtocol children in collection order.
            foreach (string supportedProtocol in (ICollection<string>)parameters[0])
            {
                xmlWriter.WriteStartElement("SupportedProtocol");
                xmlWriter.WriteAttributeString("id", supportedProtocol);
                xmlWriter.WriteEndElement();
            }

            Writing.CloseBuffer(xmlWriter);

            return new object[] { stReader.ToString() };
        }
    }
}
