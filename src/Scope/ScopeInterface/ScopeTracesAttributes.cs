using System;
using System.Collections.Generic;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Configurations;

namespace RENLAVO.SysDev.Scope.ScopeInterface
{
    /// <summary> 
    /// Provide access to attributes of the Generic Interface
    /// </summary> 
    public class ScopeTracesAttributes : ScopeAttributes
    {
        #region Attributes

        /// <summary>
        /// Keyed by trace name; GetActiveTrace looks traces up here by the name a channel link
        /// holds.
        /// </summary>
        private readonly Dictionary<string, ScopeTraceAttributes> tracesDic =
            new Dictionary<string, ScopeTraceAttributes>();
        /// <summary>
        /// Getter property on the traces Attribute
        /// </summary>
        public Dictionary<string, ScopeTraceAttributes> TracesDic
        {
            get
            {
                return tracesDic;
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Constructor of link between Attributes' and IParametersManagerPort
        /// </summary>
        /// <param name="scopeIntPM">IParametersManagerPort to map with Generic ScopeAttributes </param>
        public ScopeTracesAttributes(IParametersManagerPort scopeIntPM)
            : base(scopeIntPM)
        {

        }
        
        #endregion

        #region public methods

        /// <summary>
        /// Recuperation method to link Generic Attributes and IParametersManagerPort
        /// </summary>
        /// <returns> True if all is connected </returns>
        public override bool GetAttributes()
        {
            // Stays false when ScopeModel is null or SCOPE_TRACES_NUMBER is 0.
            bool found = false;

            if (ScopeModel != null)
            {
                ScopeModel.GetConfiguration("ScopeTraces");

                for (int i = 1; i <= ScopeConstants.SCOPE_TRACES_NUMBER; i++)
                {
                    if (i == 1)
                    {
                        found = true;
                    }

                    // For example, i = 3 gives "TraceDatas3".
                    string currentTraceName = "TraceDatas" + i.ToString();

                    ScopeTraceAttributes scTrace =
                        new ScopeTraceAttributes(ScopeInterfacePM, currentTraceName);

                    found &= scTrace.GetAttributes();

                    // Dictionary.Add throws on a name already present and the dictionary is never
                    // cleared, so GetAttributes may run only once per instance.
                    this.tracesDic.Add(currentTraceName, scTrace);
                }
            }

            return found;
        }

        #endregion

    }
}
