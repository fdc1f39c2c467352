/*
 * Answers a force-trigger-stop request by checking which scope type the cached scope interface
 * attributes select. It replies with a two-item array holding a success flag and a message. The
 * attributes are captured from the first argument of the first call and reused on each later call.
 */
using System;
using ArchitectureLayer.Services;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Tools;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Scope.ScopeInterface;

namespace RENLAVO.SysDev.Scope.Device
{
    /// <summary>
    /// Device service that stop the scope
    /// </summary>
    [DefaultServiceAttribute(true)]
    public class DeviceForceTriggerStop : SynchronousService
    {
        #region Attributes

        private const string SERVICE_ID = "DeviceForceTriggerStop";
        private readonly DeviceBrick deviceBrick;

        private ScopeInterfaceAttributes scopeInterfaceAttrs;
        public ScopeInterfaceAttributes ScopeInterfaceAttrs
        {
            get
            {
                return scopeInterfaceAttrs;
            }
        }

        protected bool bInitialized;

        #endregion

        #region constructor

        public DeviceForceTriggerStop(DeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            this.deviceBrick = serviceOwner;
        }

        #endregion

        #region service execution method

        protected override object[] DoExecute(params object[] arguments)
        {
            // The flag makes the capture a one-time step; later arguments are never looked at.
            if (!bInitialized)
            {
                // The 'as' cast yields null for any other argument type, which makes the string
                // lookup below throw on this and every later call.
                this.scopeInterfaceAttrs = arguments[0] as ScopeInterfaceAttributes;

                bInitialized = true;
            }

            object[] retour = null;

            // Only the exact string "SlowScope" succeeds. "FastScope" returns false with a
            // not-supported message, and any other value, in any other case, returns false with
            // the unknown-type message.
            if (this.scopeInterfaceAttrs.ScopeConfig.SelectedScopeAttr.AsString().Equals("SlowScope"))
            {
                retour = new object[2] { true, string.Empty };

            }
            else if (this.scopeInterfaceAttrs.ScopeConfig.SelectedScopeAttr.AsString().Equals("FastScope"))
            {
                retour = new object[2] { false, "Fast Scope Not Supported" };
            }
            else
            {
                retour = new object[2] { false, "DeviceForceTriggerStop: Unknown Scope Type" };
            }
            return retour;
        }

        #endregion
    }
}
