/*
 * Imports data for loaders from an ImportArg XML buffer. The buffer's formatId selects one of
 * three synchronous device import services. DecodeParameters extracts the format and the inner
 * XML, and shows an error dialog when the buffer cannot be used. ExecuteService sends the inner
 * XML to the import service that matches the format. EncodeResult writes that service's first
 * result as the success attribute of an ImportRet element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using Tools.Xml;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Device;
using DD.FM;
using RENLAVO.SysDev.Properties;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

namespace RENLAVO.SysDev.System
{
    /// <summary>
    /// Classe de l'import à destination des multicharges.
    /// </summary>
    [DefaultServiceAttribute (true)]
    class Import : InputService
    {
        /// <summary>
        /// Owning device brick. It shows the error dialog and runs the import services.
        /// </summary>
        private readonly SystemDeviceBrick systemDevice = null;

        private const string MULTILOADER_FORMAT = "Loader";
        private const string PS2IMPORT_FORMAT = "PS2Import";
        private const string CONVERSION_FORMAT = "Conversion";

        public Import(SystemDeviceBrick serviceOwner) : base("Import", serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            object[] result = null;

            // Only a first parameter of type string is decoded. Anything else leaves result null
            // and leads to the error dialog.
            if (parameters.Length > 0 && parameters[0] is string)
            {
                string importBuffer = (string)parameters[0];

                try
                {
                    XmlReader reader = Reading.CreateXmlReader(importBuffer, true, true, true);

                    reader.Read();

                    // The first node read must be an ImportArg element. Otherwise no parameters
                    // are produced.
                    if (reader.Name == "ImportArg")
                    {
                        string format = String.Empty;

                        string rootFormatAttribute = reader.GetAttribute("formatId");
                        if (rootFormatAttribute != null)
                        {
                            format = rootFormatAttribute;
                            
                            //Ajout du nom de format en plus des parametres
                            result = new object[]{format, reader.ReadInnerXml()};
                        }
                    }
                    reader.Close();
                }
                catch (XmlException ex)
                {
                    // Malformed XML is reported together with the full buffer text, and result
                    // stays null.
                    kernel.ServicesManager.NotifyError(ArchitectureLayer.Services.ErrorLevel.Error, ex.Message + "\tBUFFER TO IMPORT: " +
                                    importBuffer);
                }
            }

            if (result == null)
            {
                // Every decoding failure path reaches this point with result still null, so the
                // user sees the import error dialog.
                systemDevice.functionManager.DisplayMessageDialogBox(new MsgConf(MsgIco.Error, MsgStyle.Yes_No_Cancel,
                MsgBt.Ok, Resources.MESSAGE_IMPORT_ERROR_TITLE), new List<string>() { Resources.MESSAGE_IMPORT_ERROR });
            }

            return result;
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            object[] result = null;

            string importFormat = (string)parameters[0];
            string dataToImport = (string)parameters[1];

            // The format names are matched exactly, case included. Any other format leaves result
            // null.
            switch (importFormat)
            {
                case MULTILOADER_FORMAT:
                    result = systemDevice.ExecuteSynchronousDeviceService("ImportLoaderData", dataToImport);
                    break;
                case PS2IMPORT_FORMAT:
                    result = systemDevice.ExecuteSynchronousDeviceService("ImportPS2Data", dataToImport);
                    break;
                case CONVERSION_FORMAT:
                    result = systemDevice.ExecuteSynchronousDeviceService("ImportConversionData", dataToImport);
                    break;
            }

            return result;
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            object[] result = new object[1];

            // recupere les résultats.
            string Success = parameters[0].ToString();

            // ecrit le buffer et retourne les resultat au client.
            StringBuilder sb = new StringBuilder();
            XmlWriter XmlWriter = Writing.CreateXmlWriter(true, true, sb);

            Writing.StartBuffer(XmlWriter, "ImportRet");

            XmlWriter.WriteAttributeString("success", Success);
            Writing.CloseBuffer(XmlWriter);

            result[0] = sb.ToString();

            return result;
        }
    }
}
