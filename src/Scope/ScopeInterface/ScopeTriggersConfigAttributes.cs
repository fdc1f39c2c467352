/*
 * Binds the trigger settings of one scope type by walking the parameter model. The walk goes from
 * the ScopeConfig configuration into the type's scope sub-configuration, then into its triggers
 * sub-configuration. There it reads SelectedDisplay and builds one
 * ScopeTriggersSubConfigAttributes for each display, Expert and Standard. The constructor's type
 * name prefixes every sub-configuration name, and each child repeats the same walk one level
 * deeper. GetAttributes returns true only if SelectedDisplay and both children are fully bound.
 */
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
    public class ScopeTriggersConfigAttributes : ScopeAttributes
    {
        #region Attributes

        /// <summary>
        /// This is the prefix for sub-configuration names; for example, "Slow" leads to "SlowScope"
        /// and then "SlowTriggers".
        /// </summary>
        private readonly string scopeTypeName;

        private StringAttribute selectedDisplayAttr;
        /// <summary>
        /// Getter property on the Selected Display Attribute
        /// </summary>
        public StringAttribute SelectedDisplayAttr
        {
            get
            {
                return selectedDisplayAttr;
            }
        }

        /// <summary>
        /// GetAttributes fills this with the keys "Expert" and "Standard". It stays empty when any
        /// configuration on the path is missing.
        /// </summary>
        private readonly Dictionary<string, ScopeTriggersSubConfigAttributes> triggersSubConfigDic =
            new Dictionary<string, ScopeTriggersSubConfigAttributes>();
        /// <summary>
        /// Getter property on the Triggers Sub Configurations Attributes
        /// </summary>
        public Dictionary<string, ScopeTriggersSubConfigAttributes> TriggersSubConfigDic
        {
            get
            {
                return triggersSubConfigDic;
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Constructor of link between Attributes' and IParametersManagerPort
        /// </summary>
        /// <param name="scopeIntPM">IParametersManagerPort to map with Generic ScopeAttributes </param>
        public ScopeTriggersConfigAttributes(IParametersManagerPort scopeIntPM, string scTypeName)
            : base(scopeIntPM)
        {
            this.scopeTypeName = scTypeName;
        }

        #endregion

        #region public method

        /// <summary>
        /// Recuperation method to link Generic Attributes and IParametersManagerPort
        /// </summary>
        /// <returns> True if all is connected </returns>
        public override bool GetAttributes()
        {
            bool found = false;

            // A missing level anywhere on the path leaves found false and returns without setting
            // any field, so SelectedDisplayAttr stays null.
            if (ScopeModel != null)
            {
                IConfiguration ScopeConfig =
                    ScopeModel.GetConfiguration("ScopeConfig");

                if (ScopeConfig != null)
                {
                    IConfiguration ScopeTypeConfig =
                    ScopeConfig.GetSubConfiguration(scopeTypeName + "Scope");

                    if (ScopeTypeConfig != null)
                    {
                        IConfiguration ScopeTriggersConfig =
                            ScopeTypeConfig.GetSubConfiguration(scopeTypeName + "Triggers");

                        if (ScopeTriggersConfig != null)
                        {
                            this.selectedDisplayAttr =
                            ScopeTriggersConfig.GetAttribute("SelectedDisplay") as
                            StringAttribute;

                            // found becomes true only when SelectedDisplay exists as a string
                            // attribute. The children are still built and stored when it does not,
                            // but the result then stays false.
                            if (selectedDisplayAttr != null)
                            {
                                found = true;
                            }

                            ScopeTriggersSubConfigAttributes expertScConfigAttr =
                                new ScopeTriggersSubConfigAttributes(ScopeInterfacePM, scopeTypeName, "Expert");
                            ScopeTriggersSubConfigAttributes standardScConfigAttr =
                                new ScopeTriggersSubConfigAttributes(ScopeInterfacePM, scopeTypeName, "Standard");

                            // &= on bool does not short-circuit, so the Standard child is still
                            // bound after the Expert child fails.
                            found &= expertScConfigAttr.GetAttributes();
                            found &= standardScConfigAttr.GetAttributes();

                            // Dictionary.Add throws on an existing key, so a second full walk on
                            // the same instance throws here; GetAttributes is meant to complete
                            // once per instance.
                            triggersSubConfigDic.Add("Expert", expertScConfigAttr);
                            triggersSubConfigDic.Add("Standard", standardScConfigAttr);
                        }
                    }
                }
            }

            return found;
        }

        #endregion

    }
}
