/*
 * Clears the system device's working protocol by calling SetWorkingProtocol with null. Whether
 * that succeeded is reported as the released attribute of a ReleaseCurrentProtocolRet element
 * preceded by an XML declaration.
 */
using System;
using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;
using System.Xml;
using System.Globalization;
using ConsoleSimulation;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute]
    class ReleaseCurrentProtocolService : InputService
    {
        // XML Element names
        private const String _ReleaseCurrentProtocolRetNodeName = "ReleaseCurrentProtocolRet";
        private const String _ReleasedAttributeName = "released";

        private SystemDeviceBrick systemDevice;

        public ReleaseCurrentProtocolService(SystemDeviceBrick serviceOwner)
            : base("ReleaseCurrentProtocol", serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            return new object[] { };
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            // Passing null here clears the working protocol. SetCurrentProtocolService sends a
            // lowercase id through the same method.
            bool retVal = systemDevice.SetWorkingProtocol(null);

            return new object[] { retVal };
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateNode(XmlNodeType.XmlDeclaration, null, null);
            doc.AppendChild(docNode);

            XmlElement root = doc.CreateElement(_ReleaseCurrentProtocolRetNodeName);
            // Not lower-cased, so the value is "True" or "False", unlike the lowercase replies of
            // the set services.
            root.SetAttribute(_ReleasedAttributeName, Convert.ToString(parameters[0], CultureInfo.InvariantCulture));

            doc.AppendChild(root);

            return new object[] { doc.InnerXml };
        }
    }
}
