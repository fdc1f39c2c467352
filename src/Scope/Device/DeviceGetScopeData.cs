/*
 * Caches the scope interface attributes from the first execution and reports success on every
 * call, whatever scope type is selected. It also provides protected edge tests that compare a
 * previous and a current sample against a trigger level. These are Falling, Growing, and either.
 */
using System.Linq;
using ArchitectureLayer.Services;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Tools;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Scope.ScopeInterface;

namespace RENLAVO.SysDev.Scope.Device
{
    /// <summary>
    /// Device service that set the configuration from the client interface to the device interface.
    /// </summary>
    [DefaultServiceAttribute(true)]
    public class DeviceGetScopeData : SynchronousService
    {
        #region Attributes

        protected const string SERVICE_ID = "DeviceGetScopeData";
        protected readonly IDeviceBrick deviceBrick;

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

        public DeviceGetScopeData(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            this.deviceBrick = serviceOwner;
            // This clears the inherited checkAuthorization flag; the other scope services in this
            // document leave it at the base class value.
            this.checkAuthorization = false;

        }

        #endregion

        #region service execution method

        protected override object[] DoExecute(params object[] arguments)
		{
            // Only the first call's first argument is captured; later arguments are ignored.
            if (!bInitialized)
            {
                this.scopeInterfaceAttrs = arguments[0] as ScopeInterfaceAttributes;

                bInitialized = true;
            }

            // Always returns {true, empty string}; unlike the other scope services, this one never
            // checks the selected scope type.
            return new object[2] { true, string.Empty };
        }

        /// <summary>
        /// Returns true only when the previous sample is strictly above the level and the current
        /// one is at or below it. For example, with level 4, last 5 and current 4 the result is
        /// true. With last 4 and current 3 it is false, because the previous sample was not above
        /// the level. A NaN input gives false, since every comparison fails.
        /// </summary>
        protected bool FallingEdgeHappened(double currentValue, double lastValue, double triggerLevelValue)
        {
            bool retour = false;
            if ((lastValue > triggerLevelValue) && (currentValue < lastValue) && (currentValue <= triggerLevelValue))
            {
                retour = true;
            }
            return retour;
        }

        /// <summary>
        /// This mirrors the falling test. With level 4, last 3 and current 4 the result is true;
        /// with last 4 and current 5 it is false, because the previous sample was not below the
        /// level.
        /// </summary>
        protected bool GrowingEdgeHappened(double currentValue, double lastValue, double triggerLevelValue)
        {
            bool retour = false;
            if ((lastValue < triggerLevelValue) && (currentValue > lastValue) && (currentValue >= triggerLevelValue))
            {
                retour = true;
            }
            return retour;
        }

        /// <summary>
        /// The two tests need the previous sample on opposite sides of the level, so at most one of
        /// them is true. The non-short-circuit | still evaluates both.
        /// </summary>
        protected bool FallingGrowingEdgeHappened(double currentValue, double lastValue, double triggerLevelValue)
        {
            return (FallingEdgeHappened(currentValue, lastValue, triggerLevelValue) |
                    GrowingEdgeHappened(currentValue, lastValue, triggerLevelValue));
        }

        #endregion
    }
}
