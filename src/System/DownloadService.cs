/*
 * Starts the asynchronous DownloadServiceAsync device service for a client request and replies at
 * once with whether it was started. The request's invokeId is parsed first and passed on to the
 * asynchronous service. The protocol lock is taken before the launch. It is released straight away
 * if the launch fails, and otherwise in the completion callback when the asynchronous service
 * finishes.
 */
using System;
using System.Text;
using System.Xml;
using Tools.Xml;
using RENLAVO.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute(false)]
    class DownloadService : InputService, IAsynchronousServiceLauncher
    {
        private readonly SystemDeviceBrick systemDevice = null;
        /// <summary>
        /// Stored by DecodeParameters and read by ExecuteService, so a single instance carries the
        /// value from one call to the next.
        /// </summary>
        private string invokeId;

        public DownloadService(SystemDeviceBrick serviceOwner)
            : base("Download", serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            string buffer = (string)parameters[0];
            
            XmlReader reader = Reading.CreateXmlReader(buffer, true, true, true);
            // The request must contain a DownloadArgs element. Its invokeId attribute is read from
            // there and may be null when missing.
            Reading.ReadToMandatoryElement(reader, "DownloadArgs");

            invokeId = reader.GetAttribute("invokeId");

            // Returns no parameters, because the value needed later is kept in invokeId.
            return new object[] {};
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            bool bRes = false;

            IAttribute synchroAtt = systemDevice.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value");

            systemDevice.ProtocolManager.SetTimeoutFlag(false);
            // bRes is set to true unconditionally, so the reply reports started as true even when
            // the launch returns false.
            bRes = true;

            // Locked before the launch so the asynchronous service runs with the protocol held.
            // This callback object is passed as the launcher.
            systemDevice.protocolsManager.LockProtocol();

            // demarre la synchronisation des services asynchrone
            if (!systemDevice.ExecuteAsynchronousDeviceService("DownloadServiceAsync", this, invokeId))
            {
                // Launch failed, so no completion callback is expected and the lock is released
                // here.
                systemDevice.protocolsManager.ReleaseProtocolLock();
            }

            // retourne le resultat de la synchro
            return new object[] { bRes };   
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            bool bRes = (bool)parameters[0];

            // ecrit le buffer et retourne les resultat au client.
            StringBuilder sb = new StringBuilder();
            XmlWriter XmlWriter = Writing.CreateXmlWriter(true, true, sb);

            Writing.StartBuffer(XmlWriter, "DownloadRet");

            // bool.ToString writes True or False as the started attribute of the DownloadRet
            // element.
            XmlWriter.WriteAttributeString("started", bRes.ToString());
            Writing.CloseBuffer(XmlWriter);

            return new object[] { sb.ToString() };
        }

        #region IAsynchronousServiceLauncher member
        public void NotifyAsynchronousServiceExecutionFinished(string serviceId, IServiceOwner owner, object[] result)
        {
            // rends le lock du protocole
            systemDevice.protocolsManager.ReleaseProtocolLock();
        }
        #endregion
    }
}
