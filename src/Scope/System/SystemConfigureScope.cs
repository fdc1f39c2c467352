using ArchitectureLayer.Architecture.Attributes;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// System service that configures the scope: runs DeviceConfigureScope on each device of the topology with the
    /// scope interface attributes, then asks the STOPPED state (configured).
    /// </summary>
    [DefaultServiceAttribute(true)]
    public class SystemConfigureScope : SystemScopeService
    {
        #region Attributes

        protected const string SERVICE_ID = ScopeConstants.SERVICE_ID_SYSTEM_CONFIGURE;

        #endregion

        #region constructor

        public SystemConfigureScope(SystemDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
        }

        #endregion

        #region service execution method

        protected override object[] DoExecute(params object[] arguments)
        {
            object[] retour = ExecuteOnDevices(ScopeConstants.SERVICE_ID_DEVICE_CONFIGURE);
            // STOPPED is asked only when every device succeeded; with no scope-capable device that
            // is always the case. On failure the state is kept and the error is recorded.
            if ((bool)retour[0])
            {
                SystemScopeTools.AskState(this, GetScopeInterface(), ScopeConstants.STATE_STOPPED);
            }
            return retour;
        }

        #endregion
    }
}
