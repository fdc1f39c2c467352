/*
 * Returns the protocols manager's user connection information as an XML string. Decoding and
 * encoding pass their values through unchanged, so the string from ExecuteService is the reply.
 */
using RENLAVO.SysDev.Architecture;
using Tools.Xml;
using ProtocolsManager.Protocols;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

namespace RENLAVO.SysDev.System
{
    class GetUserConnectionInfoService : InputService
    {
        public GetUserConnectionInfoService(DeviceBrick serviceOwner) : base("GetUserConnectionInfo", serviceOwner)
        {
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
                return parameters;
        }
        protected override object[] ExecuteService(object[] parameters)
        {
            // The connection information comes from the protocols manager of the base class
            // serviceOwner as one XML string.
            string userConnectionInfoAsXml = serviceOwner.ProtocolsManager.GetUserConnectionInfoAsString();
            
            return new object[]{userConnectionInfoAsXml};
        }

        protected override object[] EncodeResult(object[] parameters)
        {
                return parameters;
        }
    }
}
