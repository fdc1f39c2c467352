/*
 * Hands a connection info string straight to the owner's protocols manager. The arguments pass
 * through decoding unchanged, and the first one is cast to string and forwarded. The reply is
 * always an empty string.
 */
using System;
using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using ProtocolsManager.Protocols;

namespace RENLAVO.SysDev.System
{
    class SetUserConnectionInfoService : InputService
    {
        public SetUserConnectionInfoService(DeviceBrick serviceOwner)
            : base("SetUserConnectionInfo", serviceOwner)
        {
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            // Returning the input array means a null argument array skips execution, and the reply
            // is still an empty string.
            return parameters;
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            String co_info = (string)parameters[0];
            serviceOwner.ProtocolsManager.SetUserConnectionInfo(co_info);

            return new object[] { "" };
        }


        protected override object[] EncodeResult(object[] parameters)
        {
            return new object[] { "" };
        }
    }
}
