/*
 * Turns the services section of a device definition into service objects loaded by reflection, and
 * registers them with the kernel's services manager for one device. NotProtocol entries are loaded
 * and registered at once. Protocol entries are only recorded per protocol id, and
 * UpdateDeviceServices later installs the set for the active protocol after unregistering the
 * previous set. Loading reuses an already loaded assembly with the same location or loads it from
 * the path. It then instantiates concrete service types with the device as constructor argument
 * and keeps those whose Id was requested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.DeviceServices
{
    /// <summary>
    /// A device services manager parse a device definition and get all services defined in it
    /// it's manage also exchange and all the services behavior associated to the devices on the fly
    /// </summary>
    public class DeviceServicesManager : IServiceOwner
    {
        /// <summary>
        /// record all device services where ProtocolId is not null
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> protocolServicesAssemblies = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// the asynchrone and synchrone services currently created and running (used for unregistery)
        /// </summary>
        private ServicesCreated currentServices;

        // services management
        private IServicesManager servicesManager = null;

        /// <summary>
        /// Turns relative assembly paths from the definition into absolute ones.
        /// </summary>
        private IKernel kernel = null;

        /// <summary>
        /// Passed to every service constructor, and used with the service id when protocol services
        /// are unregistered.
        /// </summary>
        private IDeviceBrick associatedDevice;

        #region Structure defintion

        /// <summary>
        /// A struct, so copies share the two list references; the loader fills a copy passed by
        /// value and the caller still sees the additions.
        /// </summary>
        private struct ServicesCreated
        {
            /// <summary>
            /// Both lists stay null until the first protocol set is loaded; ClearCurrentServices
            /// checks for that.
            /// </summary>
            public List<AsynchronousService> asyncServices;

            public List<SynchronousService> syncServices;
        }

        #endregion

        #region Constants declaration

        /// <summary>
        /// %1, %2 and %3 are replaced by the assembly name, its path and the loader message.
        /// </summary>
        internal const string _EXCEPTION_ASSEMBLYGETTYPES =
            "Exception while trying to get types from assembly '%1' from file '%2' (%3)";

        #endregion

        /// <summary>
        /// Constructor of class
        /// </summary>
        /// <param name="kernel"></param>
        /// <param name="currentDevice"></param>
        public DeviceServicesManager(IKernel kernel, IDeviceBrick currentDevice)
        {
            // Cached once; all registrations and unregistrations go through this manager.
            servicesManager = kernel.ServicesManager;
            this.kernel = kernel;
            this.associatedDevice = currentDevice;
        }

        /// <summary>
        /// Call this method before release internal objects
        /// </summary>
        public void PrepareToRelease()
        {
            // unregister services
            servicesManager.UnregisterServices(this);
            // After this, UpdateDeviceServices finds no protocol and returns false for any
            // non-empty id.
            this.protocolServicesAssemblies.Clear();
        }

        /// <summary>
        /// Load device services from assemblies defined in device definition
        /// </summary>
        /// <param name="servicesByPath">services grouped by assembly path</param>
        private ServicesCreated LoadDeviceServices(IDictionary<string, List<string>> servicesByPath)
        {
            // Fresh lists on each call, so the result holds only the services from this load.
            ServicesCreated result = new ServicesCreated();
            result.syncServices = new List<SynchronousService>();
            result.asyncServices = new List<AsynchronousService>();

            // browse all found paths
            foreach (KeyValuePair<string, List<string>> currentPath in servicesByPath)
            {
                LoadProtocolDeviceServicesFromAssembly(currentPath.Key, currentPath.Value, result);
            }
            return result;
        }

        /// <summary>
        /// Find assembly and instanciate services
        /// </summary>
        /// <param name="assemblyPath">Assembly path</param>
        /// <param name="serviceIds">service indexed to assembly path</param>
        private void LoadProtocolDeviceServicesFromAssembly(
            string assemblyPath,
            IList<string> serviceIds,
            ServicesCreated result)
        {
            bool fileExists = File.Exists(assemblyPath);

            // search into current loaded assemblies
            Assembly currentAssembly = null;
            // An assembly already in the domain is reused when its Location equals the path
            // exactly, which avoids loading the same file twice.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                string currentLocation = "";

                try
                {
                    // Dynamic assemblies have no location and throw here; the empty string left in
                    // place never matches a real path.
                    currentLocation = assembly.Location;
                }
                catch (NotSupportedException)
                {
                }
                if (currentLocation.Equals(assemblyPath))
                {
                    currentAssembly = assembly;
                    break;
                }
            }
            // not already loaded
            if (currentAssembly == null)
            {
                // try to load it
                currentAssembly = Assembly.LoadFrom(assemblyPath);
            }

            Type[] types;
            try
            {
                // GetTypes fails as a whole if any single type cannot be loaded; the error is
                // rethrown as a TypeLoadException naming the assembly and the path.
                types = currentAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exc)
            {
                throw new TypeLoadException(
                        _EXCEPTION_ASSEMBLYGETTYPES.Replace("%1", currentAssembly.ToString()).Replace("%2", assemblyPath).Replace("%3", exc.Message));
            }

            foreach (Type currentType in types)
            {
                bool isAsynchronousService = typeof(AsynchronousService).IsAssignableFrom(currentType);
                bool isSynchronousService = typeof(SynchronousService).IsAssignableFrom(currentType);

                if ((isAsynchronousService || isSynchronousService))
                {
                    if (!currentType.IsAbstract)
                    {
                        // Every concrete service type in the assembly is instantiated, even one
                        // not requested, because its Id is known only from the instance. Each type
                        // needs a public constructor that accepts the device, or CreateInstance
                        // throws.
                        Service service = ((Service)currentAssembly.CreateInstance(
                                            currentType.FullName,
                                            false,
                                            BindingFlags.Public | BindingFlags.Instance,
                                            null,
                                            new object[] { this.associatedDevice },
                                            global::System.Globalization.CultureInfo.InvariantCulture,
                                            null));

                        // An instance whose Id is not in the list is dropped without being
                        // registered.
                        if (serviceIds.Contains(service.Id))
                        {
                            if (isAsynchronousService)
                            {
                                result.asyncServices.Add(((AsynchronousService)service));
                            }
                            else
                            {
                                result.syncServices.Add(((SynchronousService)service));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load services from a xml node of a device definition
        /// </summary>
        /// <param name="deviceServicesDefinition">the services node</param>
        public void LoadDeviceServicesDefinition(XmlElement deviceServicesDefinition, string deviceId)
        {
            // A null services node loads nothing.
            if (deviceServicesDefinition != null)
            {
                //for each service node
                foreach (XmlNode serviceNode in deviceServicesDefinition.ChildNodes)
                {
                    // Only elements named Protocol or NotProtocol are acted on; any other child,
                    // including comments and text, is ignored.
                    switch (serviceNode.Name)
                    {
                        case "Protocol":
                            //load protocolServices
                            this.LoadProtocolServices(serviceNode);
                            break;
                        case "NotProtocol":
                            //not a protocol
                            this.LoadNotProtocolServices(serviceNode);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Load protocol services
        /// for each protocol Id store the services Id with their assembly path to created dynamically
        /// the good services when the protocol Id exists at runtime or not
        /// </summary>
        /// <param name="protocolServices">protocol services nodes</param>
        private void LoadProtocolServices(XmlNode protocolServices)
        {
            // A missing id or serviceId attribute raises NullReferenceException. A repeated
            // service id within a protocol, or a repeated protocol id, makes Dictionary.Add throw
            // ArgumentException.
            string protocolId = protocolServices.Attributes["id"].Value;

            string serviceId = null;
            string assemblyPath = null;

            Dictionary<string, string> currentProtocolServices = new Dictionary<string, string>();

            foreach (XmlNode protocolServiceNode in protocolServices.SelectNodes("*"))
            {
                serviceId = protocolServiceNode.Attributes["serviceId"].Value;
                assemblyPath = protocolServiceNode.Attributes["assemblyPath"].Value;
                assemblyPath = this.kernel.GetFullAbsoluteBinPath(assemblyPath);
                // Nothing is loaded yet; the map only records which assembly supplies each
                // service, for later use by UpdateDeviceServices.
                currentProtocolServices.Add(serviceId, assemblyPath);
            }

            this.protocolServicesAssemblies.Add(protocolId, currentProtocolServices);
        }

        private void LoadNotProtocolServices(XmlNode notProtocols)
        {
            string serviceId = null;
            string assemblyPath = null;

            //group services regarding the assemblies they belong to
            Dictionary<string, List<string>> servicesByAssemblies = new Dictionary<string, List<string>>();
            List<string> listOfServiceForAssembly;

            foreach (XmlNode notProtocolNode in notProtocols.SelectNodes("*"))
            {
                serviceId = notProtocolNode.Attributes["serviceId"].Value;
                assemblyPath = notProtocolNode.Attributes["assemblyPath"].Value;
                assemblyPath = this.kernel.GetFullAbsoluteBinPath(assemblyPath);
                // Groups ids by assembly so that each file is located and scanned once. For
                // example, services A and B in x.dll and C in y.dll give x.dll with A and B, and
                // y.dll with C.
                if (servicesByAssemblies.ContainsKey(assemblyPath))
                {
                    listOfServiceForAssembly = servicesByAssemblies[assemblyPath];
                }
                else
                {
                    listOfServiceForAssembly = new List<string>();
                    servicesByAssemblies.Add(assemblyPath, listOfServiceForAssembly);
                }

                listOfServiceForAssembly.Add(serviceId);
            }

            // These services are registered but not kept in currentServices, so
            // ClearCurrentServices never unregisters them.
            ServicesCreated result = new ServicesCreated();
            result.syncServices = new List<SynchronousService>();
            result.asyncServices = new List<AsynchronousService>();

            foreach (KeyValuePair<string, List<string>> currentPath in servicesByAssemblies)
            {
                LoadProtocolDeviceServicesFromAssembly(currentPath.Key, currentPath.Value, result);
            }

            RegisterServices(result);
        }

        /// <summary>
        /// Update device services relatively to a new protocol
        /// </summary>
        /// <param name="protocolId">new protocol Id</param>
        /// <returns>true if services has been updated</returns>
        public bool UpdateDeviceServices(string protocolId)
        {
            bool result = false;

            // For a non-empty id, the old protocol services are removed before the lookup, so an
            // unknown id leaves no protocol services and returns false. A null or empty id only
            // clears and returns true.
            if ((protocolId != null) && (protocolId != String.Empty))
            {
                // unregister old services
                ClearCurrentServices();

                if (protocolServicesAssemblies.ContainsKey(protocolId))
                {
                    IDictionary<string, string> deviceServices = protocolServicesAssemblies[protocolId];
                    IDictionary<string, List<string>> servicesByPath = IndexByAssemblyPath(deviceServices);
                    // Replaces the tracked set so that the next update unregisters exactly these
                    // services.
                    currentServices = LoadDeviceServices(servicesByPath);
                    RegisterServices(currentServices);
                    result = true;
                }
            }
            else
            {
                ClearCurrentServices();
                result = true;
            }

            return (result);
        }

        /// <summary>
        /// Asynchronous services are registered before synchronous ones.
        /// </summary>
        private void RegisterServices(ServicesCreated createdServices)
        {
            //registration of dynamic services
            foreach (AsynchronousService service in createdServices.asyncServices)
            {
                servicesManager.RegisterAsynchronousService(service);
            }
            foreach (SynchronousService service in createdServices.syncServices)
            {
                servicesManager.RegisterSynchronousService(service);
            }
        }

        /// <summary>
        /// Index services by assembly path
        /// </summary>
        /// <param name="serviceAssemblies">services by id</param>
        /// <returns>services by assembly path</returns>
        private IDictionary<string, List<string>> IndexByAssemblyPath(IDictionary<string, string> serviceAssemblies)
        {
            // Inverts service-id-to-path into path-to-ids, so {A: x.dll, B: x.dll, C: y.dll}
            // becomes {x.dll: [A, B], y.dll: [C]}.
            Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();

            string serviceId;
            string currentPath;
            List<string> currentIdList;

            foreach (KeyValuePair<string, string> item in serviceAssemblies)
            {
                currentPath = item.Value;
                serviceId = item.Key;
                if (result.ContainsKey(currentPath))
                {
                    currentIdList = result[currentPath];
                }
                else
                {
                    currentIdList = new List<string>();
                    result.Add(currentPath, currentIdList);
                }
                currentIdList.Add(serviceId);
            }

            return result;
        }

        /// <summary>
        /// Clear current services created dynamically from the assemblies
        /// </summary>
        private void ClearCurrentServices()
        {
            //dynamical services
            if (currentServices.asyncServices != null)
            {
                foreach (AsynchronousService service in currentServices.asyncServices)
                {
                    servicesManager.UnregisterAsynchronousService(service.Id, this.associatedDevice);
                }
                // The list is emptied after unregistering, so a repeated clear unregisters nothing
                // twice.
                currentServices.asyncServices.Clear();
            }
            if (currentServices.syncServices != null)
            {
                foreach (SynchronousService service in currentServices.syncServices)
                {
                    servicesManager.UnregisterSynchronousService(service.Id, this.associatedDevice);
                }
                currentServices.syncServices.Clear();
            }
        }
    }
}
