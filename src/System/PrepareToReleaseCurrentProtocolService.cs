/*
 * Starts an asynchronous preparation for releasing the current protocol and reports in two steps.
 * The synchronous reply only says whether the PrepareToReleaseCurrentProtocolAsync service was
 * launched, with this instance passed as launcher. The outcome arrives later in
 * NotifyAsynchronousServiceExecutionFinished. That method raises the OnReadyToReleaseProtocol
 * event with a PrepareToReleaseCurrentProtocolFinished XML payload.
 */
using System;
using System.Text;
using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;
using System.Threading;
using ConsoleSimulation;
using System.Xml;
using Tools.Xml;
using System.Globalization;
using ArchitectureLayer.Services;
using ArchitectureLayer.Architecture;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute]
    class PrepareToReleaseCurrentProtocolService : InputService, IAsynchronousServiceLauncher
    {
        // XML Element names
        private const String _ReadyAttributeName = "ready";
        private const String _PrepareToReleaseCurrentProtocolRet = "PrepareToReleaseCurrentProtocolRet";

        private SystemDeviceBrick systemDevice;
        private ManualResetEvent startDisconnectRequest = new ManualResetEvent(false);

        public PrepareToReleaseCurrentProtocolService(SystemDeviceBrick serviceOwner)
            : base("PrepareToReleaseCurrentProtocol", serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            return new object[] { };
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            bool asyncServiceLaunched = false;

            // This instance is handed over as the launcher whose notification method receives the
            // asynchronous result.
            asyncServiceLaunched = systemDevice.ExecuteAsynchronousDeviceService("PrepareToReleaseCurrentProtocolAsync", this, null);

            return new object[] { asyncServiceLaunched };
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateNode(XmlNodeType.XmlDeclaration, null, null);
            doc.AppendChild(docNode);

            XmlElement root = doc.CreateElement(_PrepareToReleaseCurrentProtocolRet);
            CultureInfo invariantCultureInfo = new CultureInfo("en-US");
            // No lower-casing here, so the attribute reads ready="True" or ready="False".
            root.SetAttribute(_ReadyAttributeName, Convert.ToString(parameters[0], invariantCultureInfo));
                       
            doc.AppendChild(root);

            return new object[] { doc.InnerXml };
        }

        // IAsynchronousServiceLauncher funcition implementation.

        #region IAsynchronousServiceLauncher Membres

        public void NotifyAsynchronousServiceExecutionFinished(String serviceId, IServiceOwner owner, object[] result)
        {
            // result[0] must be a boxed bool. Any other value, or an empty array, makes this line
            // throw before any event is raised.
            bool success = (bool)result[0];

            StringBuilder buffer = new StringBuilder();
            XmlWriter xmlWriter = Writing.CreateXmlWriter(true, true, buffer);
            Writing.StartBuffer(xmlWriter, "PrepareToReleaseCurrentProtocolFinished");
            // bool.ToString gives "True" or "False", so success keeps the capitalised form.
            xmlWriter.WriteAttributeString("success", success.ToString());
            Writing.CloseBuffer(xmlWriter);

            // The finished XML is the event payload, so listeners learn the outcome only through
            // this event, not through the earlier ready reply.
            systemDevice.Kernel.ServicesManager.NotifyEvent("OnReadyToReleaseProtocol", buffer.ToString());
        }

        #endregion
    }
}
