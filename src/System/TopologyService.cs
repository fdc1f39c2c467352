using System.Collections.Generic;
using ArchitectureLayer.Services;
using ArchitectureLayer.Architecture;


namespace RENLAVO.SysDev.System
{
    /// <summary>
    /// This service dispatches the topology change notifications (before and after the update)
    /// to overridable hooks.
    /// </summary>
    public class TopologyService : SynchronousService
    {
        public const string SERVICE_ID = "TopologyService";

        public TopologyService(IServiceOwner serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
        }

        /// <summary>
        /// arguments must hold at least one element. The two update kinds also need the unloaded
        /// devices at index 1 and the loaded devices at index 2, in that order.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            TopologyServiceType serviceType = TopologyServiceType.None;
            // Anything that is not a TopologyServiceType, including null, is treated as None, and
            // no hook runs.
            if (typeof(TopologyServiceType).IsInstanceOfType(arguments[0]))
            {
                serviceType = (TopologyServiceType)arguments[0];
            }

            // Call the appropriate topology service
            switch (serviceType)
            {
                case TopologyServiceType.None:
                    return new object[] { }; ;

                case TopologyServiceType.BeforeTopologyUpdate:
                    {
                        // "as" yields null when the argument is missing or of another type, so
                        // overrides must accept null dictionaries.
                        Dictionary<string, string> unloaded = arguments[1] as Dictionary<string, string>;
                        Dictionary<string, string> loaded = arguments[2] as Dictionary<string, string>;
                        BeforeTopologyUpdate(unloaded, loaded);
                        return new object[] { };
                    }
                case TopologyServiceType.AfterTopologyUpdate:
                    {
                        Dictionary<string, string> unloaded = arguments[1] as Dictionary<string, string>;
                        Dictionary<string, string> loaded = arguments[2] as Dictionary<string, string>;
                        AfterTopologyUpdate(unloaded, loaded);
                        return new object[] { };
                    }
                // Every path returns an empty array, so callers get no data back from this
                // service.
                default:
                    return new object[] { };
            }
        }

        /// <summary>
        /// Hook invoked before the topology update.
        /// </summary>
        /// <param name="devicesToBeUnloaded">
        /// The devices that are to be unloaded during the topology update.
        /// </param>
        /// <param name="devicesToBeLoaded">
        /// The devices loaded during the topology update.
        /// </param>
        protected virtual void BeforeTopologyUpdate(Dictionary<string, string> devicesToBeUnloaded,
            Dictionary<string, string> devicesToBeLoaded)
        {
        }

        /// <summary>
        /// Hook invoked after the topology update.
        /// </summary>
        /// <param name="unloadedDevices">
        /// The devices that were unloaded during the topology update.
        /// </param>
        /// <param name="loadedDevices">
        /// The devices loaded during the topology update.
        /// </param>
        protected virtual void AfterTopologyUpdate(Dictionary<string, string> unloadedDevices,
            Dictionary<string, string> loadedDevices)
        {
        }
    }
}
