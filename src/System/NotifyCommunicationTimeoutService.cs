/*
 * Marks the owning device's protocols manager as being in timeout and returns a single empty
 * string. The arguments are never read.
 */
using System;

using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

using ParametersManager.Architecture;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Grid;
using ParametersManager.Valorizations.Attributes;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.System
{
    [DefaultService(true)]
    class NotifyCommunicationTimeoutService : SynchronousService
    {
        private IDeviceBrick m_deviceBrick; 

        public NotifyCommunicationTimeoutService(IDeviceBrick serviceOwner)  :
            base("NotifyCommunicationTimeout", serviceOwner)
        {
            m_deviceBrick = serviceOwner;
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            // The flag is set only when the manager is not already in timeout, so repeated calls
            // during one timeout leave it untouched.
            if (!m_deviceBrick.ProtocolsManager.IsInTimeout())
            {
                m_deviceBrick.ProtocolsManager.SetTimeoutFlag(true);
            }

            return new Object[1] { String.Empty };
        }
    }
}
