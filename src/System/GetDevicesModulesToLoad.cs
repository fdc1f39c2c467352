/*
 * Selects which device modules to load by matching current parameter values against each module's
 * supported values. DoExecute asks a subclass to fill topologyModulesList through
 * RegisterTopologyData while that list is empty. AnalyseModulesToLoad then empties each module's
 * list-of-strings attribute and adds a "data\" entry for every module whose parameters all hold
 * supported values. The service returns a single bool telling whether any module was selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace RENLAVO.SysDev.System
{
    public abstract class GetDevicesModulesToLoad : SynchronousService
    {

        // ReSharper disable once InconsistentNaming
        protected const string SERVICE_ID = "GetDevicesModulesToLoad";

        protected readonly SystemDeviceBrick systemDevice;

        public GetDevicesModulesToLoad(IDeviceBrick serviceOwner) : base(SERVICE_ID, serviceOwner)
        {
            systemDevice = (SystemDeviceBrick)serviceOwner;
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            // Registration effectively runs once, because after a subclass adds modules the list
            // is no longer empty; if a subclass registers nothing, it is called again on every
            // execution.
            if (topologyModulesList.Count == 0)
            {
                RegisterTopologyData();
            }

            bool isAtLeastOneModule = AnalyseModulesToLoad();

            return new object[] { isAtLeastOneModule };
        }

        protected abstract void RegisterTopologyData();

        // key: moduleName, value: supportedValues
        private readonly Dictionary<string, Dictionary<string, List<string>>> modulesAndSupportedValues = new Dictionary<string, Dictionary<string, List<string>>>();
   
        protected List<TopologyModule> topologyModulesList = new List<TopologyModule>();

        public class TopologyParameter
        {
            public readonly string parameterPath;
            public readonly List<string> supportedValues;

            /// <summary>
            /// supportedValues must be a List&lt;string&gt; or null; any other collection makes the
            /// cast throw.
            /// </summary>
            public TopologyParameter(string parameterPath, IEnumerable supportedValues)
            {
                this.parameterPath = parameterPath;
                this.supportedValues = (List<string>) supportedValues;
            }
        }

        public class TopologyConfiguration
        {
            public readonly List<TopologyParameter> supportedTopologyParametersList;

            /// <summary>
            /// The argument must be a List&lt;TopologyParameter&gt; or null, or the cast throws.
            /// </summary>
            public TopologyConfiguration( IEnumerable supportedTopologyParametersList)
            {
                this.supportedTopologyParametersList = (List<TopologyParameter>)supportedTopologyParametersList;
            }
        }

        public class TopologyModule
        {
            public readonly string moduleName;
            public readonly string modulePath;
            public TopologyConfiguration topologyConfiguration;

            public TopologyModule(string moduleName, string modulePath, TopologyConfiguration topologyConfiguration)
            {
                this.moduleName = moduleName;
                this.modulePath = modulePath;
                this.topologyConfiguration = topologyConfiguration;
            }
        }
        /// <summary>
        /// Each module name may be registered only once, and a second call with the same name
        /// throws. The value must be a Dictionary&lt;string, List&lt;string&gt;&gt; or the cast
        /// throws.
        /// </summary>
        protected void AddModuleWithSupportedValues(string moduleName, IEnumerable moduleAndSupportedValues)
        {
            if (!modulesAndSupportedValues.ContainsKey(moduleName))
            {
                modulesAndSupportedValues.Add(moduleName, (Dictionary<string, List<string>>) moduleAndSupportedValues);
            }
            else
            {
                throw new Exception("GetDevicesModulesToLoad Service:AddModuleWithSupportedValues - module already registered");
            }
        }
        private bool AnalyseModulesToLoad()
        {
            bool modulesAddedToMulti = false;
            // All list attributes are cleared in a separate pass before any are filled, so modules
            // that share one modulePath accumulate entries instead of wiping each other's.
            foreach (TopologyModule module in topologyModulesList)
            {
                var multiModulesPathsAttribute =
                    systemDevice.parametersManager.GetAttribute(module.modulePath) as ListOfStringsAttribute;
                multiModulesPathsAttribute?.Clear();
            }

            foreach (TopologyModule module in topologyModulesList)
            {
                bool enabledModule = true;
                var multiModulesPathsAttribute =
                    systemDevice.parametersManager.GetAttribute(module.modulePath) as ListOfStringsAttribute;
                foreach (TopologyParameter parameter in module.topologyConfiguration
                    .supportedTopologyParametersList)
                {
                    var attribute = systemDevice.parametersManager.GetAttribute(parameter.parameterPath);
                    string value = null;
                    // A parameter path with no attribute always disables the module.
                    if (attribute == null)
                    {
                        enabledModule = false;
                    }
                    else
                    {
                        value = attribute.AsString();
                    }

                    // Example: with supported values "X" and "Y", a current value "Y" keeps the
                    // module enabled, while "Z" disables it and skips its remaining parameters. A
                    // module with no parameters stays enabled.
                    if (!parameter.supportedValues.Contains(value))
                    {
                        enabledModule = false;
                        break;
                    }
                }

                if (enabledModule)
                {
                    // Example: an enabled module named "Drive" adds "data\Drive". The return flag
                    // is set even when the module's path does not resolve to a list-of-strings
                    // attribute.
                    multiModulesPathsAttribute?.Add(@"data\" + module.moduleName);
                    modulesAddedToMulti = true;
                }
            }
            return modulesAddedToMulti;
        }
    }
}
