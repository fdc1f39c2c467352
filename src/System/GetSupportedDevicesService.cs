/*
 * Returns the supported-device list XML that belongs to the protocol id given in a
 * GetSupportedDevicesArgs request. DecodeParameters extracts the protocolId attribute and
 * lowercases it. EncodeResult looks that id up in a fixed table of id-to-file-name entries built
 * in the constructor. It then returns the InnerXml of the file loaded from the owning brick's data
 * folder, or an empty string for an unknown id.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml;
using System;
using System.Xml.XPath;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Device;
using ScopeGUI.Generics;
using ScopeGUI;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute (true)]
    public class GetSupportedDevicesService : InputService
    {
        
        const string _SERVICE_SCHEMA_FILE = @".\data\Schemas\DtmFmk\Interface_DD_TL\DDTechnoInt\Services\Internal\App\GetSupportedDevicesArgs.xsd";
        const string _XPathprotocolIdSelect = @"./GetSupportedDevicesArgs/@protocolId";
        SystemDeviceBrick systemDevice;
        /// <summary>
        /// Maps protocol id strings to data file names. The keys are written in lowercase so they
        /// match the lowercased id from the request.
        /// </summary>
        Dictionary<string, string> returnedFilesByProtocolId;


        public GetSupportedDevicesService(SystemDeviceBrick serviceOwner): base("GetSupporteddevices", serviceOwner)
        {
            systemDevice = serviceOwner;
            returnedFilesByProtocolId= new Dictionary<string, string>(2);
            returnedFilesByProtocolId.Add("5acf9421-8950-4d76-845d-0dba019a4944", "SupportedDevicesByCANopen.xml");
            returnedFilesByProtocolId.Add("59629a40-285f-11db-a98b-0800200c9a66", "SupportedDevicesByModbusSL.xml");
            returnedFilesByProtocolId.Add("59629a41-285f-11db-a98b-0800200c9a66", "SupportedDevicesByModbusTCP.xml");

        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            //Récupere la requete
            XmlDocument doc = new XmlDocument();
            string serviceDescription = (string)parameters[0];
            doc.LoadXml(serviceDescription);

            object[] returnedParams = null;

            //On recupere le nom du protocole et on retourne le nom du fichier contenu des devices correspondant
            XmlAttribute protocolIdAttribute = doc.SelectSingleNode(_XPathprotocolIdSelect) as XmlAttribute;

            if (protocolIdAttribute != null)
            {
                // Lowercased so an id sent in upper or mixed case still matches the lowercase
                // keys.
                returnedParams=new object[]{protocolIdAttribute.Value.ToLower()};
            }

            return returnedParams;
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            return parameters;
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            string returnedString="";
            // A parameter that is not a string is treated as an empty id, which is not in the
            // table.
            string protocolId = parameters[0] as string ?? "";

            // The lookup is exact after lowercasing. An id not in the table produces an empty
            // reply.
            if (returnedFilesByProtocolId.ContainsKey(protocolId))
            {

                string file = returnedFilesByProtocolId[protocolId];
                string stringPath = systemDevice.Kernel.GetFullAbsoluteDataPath(systemDevice, file);
                XmlDocument xmlDoc = new XmlDocument();

                // When kernel is null, the reply is the InnerXml of an empty document, an empty
                // string.
                if (kernel != null)
                    xmlDoc = kernel.FilesManager.BuildXmlDocument(stringPath, xmlDoc);

                returnedString = xmlDoc.InnerXml;
            }

            return new object[] { returnedString };
        }
    }
}
