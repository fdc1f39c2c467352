using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Scope.ScopeInterface;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// System service that starts a scope acquisition: runs DeviceStartAcquisition on each device of the topology,
    /// empties the trace each channel records in, then asks the WAITING state (Run = true). ScopeSynchroService
    /// waits for the start trigger and records the traces.
    /// </summary>
    [DefaultServiceAttribute(true)]
    public class SystemStartAcquisition : SystemScopeService
    {
        #region Attributes

        /// <summary>
        /// Service id under which the kernel registers and calls this system service.
        /// </summary>
        protected const string SERVICE_ID = ScopeConstants.SERVICE_ID_SYSTEM_START_ACQUISITION;

        #endregion

        #region constructor

        public SystemStartAcquisition(SystemDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
        }

        #endregion

        #region service execution method

        protected override object[] DoExecute(params object[] arguments)
        {
            object[] retour = ExecuteOnDevices(ScopeConstants.SERVICE_ID_DEVICE_START_ACQUISITION);
            // Nothing on the scope interface changes unless the first element of the device
            // results is true. The device results are returned unchanged either way.
            if ((bool)retour[0])
            {
                ScopeInterfaceAttributes scopeInterfaceAttrs = GetScopeInterface();
                for (int i = 0; i < ScopeConstants.SCOPE_CHANNELS_NUMBER; i++)
                {
                    // Every channel's active trace is emptied before Run is raised and WAITING is
                    // asked, so the new acquisition starts from empty traces.
                    SystemScopeTools.GetActiveTrace(scopeInterfaceAttrs, i).TraceAttr.Clear(this);
                }
                scopeInterfaceAttrs.ScopeAcquisition.RunAttr.ChangeFrom(this, true);
                SystemScopeTools.AskState(this, scopeInterfaceAttrs, ScopeConstants.STATE_WAITING);
            }
            return retour;
        }

        #endregion
    }
}
