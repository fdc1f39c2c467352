using ArchitectureLayer.Services;
using ParametersManager.Architecture;
using RENLAVO.SysDev.Properties;

namespace RENLAVO.SysDev.System
{
    /// <summary>
    /// This service updates the topology in DD from the one detected on the physical device
    /// </summary>
    public abstract class UpdateTopologyFromPhysical : SynchronousService
    {
        #region ATTRIBUTES

        protected const string SERVICE_ID = "UpdateTopologyFromPhysical";
        protected readonly RENLAVO.SysDev.Architecture.SystemDeviceBrick systemDevice;
        protected readonly IParametersManagerPort parametersManager;
        protected readonly DD.ProtMgr.Architecture.IProtocolsManagerPort protocolsManager;
        private bool topologyMatch;

        #endregion

        #region CONSTRUCTORS
        protected UpdateTopologyFromPhysical(string serviceId, IServiceOwner serviceOwner)
            : base(serviceId, serviceOwner)
        {
            // The owner must be a SystemDeviceBrick, or the cast throws. The two ports below are
            // copied once, here, so a port linked to the system device later is not seen through
            // these fields.
            systemDevice = (Architecture.SystemDeviceBrick)serviceOwner;
            protocolsManager = systemDevice.protocolsManager;
            parametersManager = systemDevice.ParametersManager;
        }
        #endregion

        #region PROPERTIES
        public bool IsTopologyMatch
        {
            get
            {
                return topologyMatch;
            }
        }
        #endregion

        #region SERVICE METHODS

        protected override object[] DoExecute(params object[] arguments)
        {
            // This is reset on every call so a previous call's match flag never carries over.
            // IsTopologyMatch reports the flag of the last call.
            topologyMatch = false;
            //Read optional args
            if ((arguments != null) && (arguments.Length >= 1))
            {
                // The optional flag comes nested, as in new object[] { new object[] { true } }.
                // arguments[0] must be an object[] and its first element a bool, or the cast
                // throws.
                object[] args = (object[])arguments[0];
                if ((args != null) && (args.Length >= 1))
                {
                    topologyMatch = (bool)args[0];
                }
            }

            // Preparing is skipped when the physical topology already matches the diagnostic one.
            if (!this.topologyMatch)
            {
                // PreEdit
                this.PrepareBeforeUpdateTopology();
            }


            // Edit (Update Topology data)
            bool success = this.UpdateTopologyData(arguments);
            // Post-Edit
            if (!this.topologyMatch)
            {
                // When the topologies match, the result is true whatever UpdateTopologyData
                // returned, and neither the error dialog nor ApplyTopology runs.
                if (!success)
                {
                    this.systemDevice.functionManager.DisplayComplexDialogBoxNoBorder("ErrorMessageDisplayPanel", new object[] { "Error2002" });
                    return new object[] { false };
                }
                else
                {
                    return this.ApplyTopology();
                }
            }
            else
            {
                return new object[] { true };
            }
        }
        #endregion

        #region PROTECTED METHODS

        /// <summary>
        /// This is invoked when the topology from physical and diagnostic don't match.
        /// </summary>
        /// <returns></returns>
        protected virtual bool PrepareBeforeUpdateTopology()
        {
            //Assess that topology for devices can be executed (should be only done once since it is time expensive)
            if (!systemDevice.TopologyCreated)
            {
                // true only for the first preparation, before the topology has been created. Later
                // preparations pass false.
                systemDevice.PrepareForEditTopology(true);
            }
            // Prepare for edit topology
            else
            {
                systemDevice.PrepareForEditTopology(false);
            }
            return (true);
        }

        /// <summary>
        /// This gets the same outer arguments as DoExecute, nested flag included, and runs whether
        /// or not the topologies match. Returning false makes a non-matching update fail with an
        /// error dialog.
        /// </summary>
        public abstract bool UpdateTopologyData(object[] updateTopoArguments);

        protected virtual object[] ApplyTopology()
        {
            // This method updates the topology information with the one detected on-the-run
            systemDevice.ApplyTopology(true);
            // Applying a topology that leaves no sub-devices counts as a failure, even though the
            // update itself succeeded.
            if (systemDevice.SubDevices.Count == 0)
            {
                systemDevice.functionManager.DisplayComplexDialogBoxNoBorder(
                    "ErrorMessageDisplayPanel", new object[] { "Error2003",
                    Resources.ZALLANEXWEBSITEDOWNLOADLINK });
                return new object[] { false };
            }
            else
            {
                return new object[] { true };
            }

        }
        #endregion
    }
}
