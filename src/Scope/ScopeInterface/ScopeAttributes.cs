using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;

namespace RENLAVO.SysDev.Scope.ScopeInterface
{
    /// <summary>
    /// There is one class per major scope attributes group (top config, scopeSettings, scopeAcquisition, activeTriggers).
    /// This base class is implemented by all those classes.
    /// 1) the constructor will initialize a couple of members
    /// 2) GetAttributes(IConfiguration) calls the abstract GetAttributes() which is overriden by child classes 
    ///     this function will update all attributes of the class it is called on (e.g. all topAttributes).
    /// 3) if GetAttributes() is not called, no attribute is updated
    /// </summary>
    public abstract class ScopeAttributes
    {
        /// <summary>
        /// ScopeInterface ParametersManagerPort (reference to)
        /// </summary>
        private readonly IParametersManagerPort scopeInterfacePM;

        /// <summary>
        /// Model (reference to)
        /// </summary>
        private readonly IModel scopeModel;

        /// <summary>
        /// Root config (reference to)
        /// </summary>
        private IConfiguration rootConfig;

        #region Abstract methods
        /// <summary>
        /// Retrieves the attributes from the model
        /// </summary>
        /// <returns>True if all external attributes were found, false if not</returns>
        public abstract bool GetAttributes();
        #endregion

        /// <summary>
        /// On constructor, saves the given IParametersManagerPort,
        /// And gets the model on this IParametersManagerPort
        /// </summary>
        /// <param name="scopeIntPM"></param>
        protected ScopeAttributes(IParametersManagerPort scopeIntPM)
        {
            //saves PM
            this.scopeInterfacePM = scopeIntPM;
            // A null port leaves the model null, so the GetAttributes overrides in this namespace
            // return false without reading anything.
            if (this.scopeInterfacePM != null)
            {
                //saves model
                this.scopeModel = this.scopeInterfacePM.GetModel("ExtraDataPM");
            }
        }

        /// <summary>
        /// ScopeInterfacePM property
        /// </summary>
        public IParametersManagerPort ScopeInterfacePM
        {
            get { return this.scopeInterfacePM; }
        }

        /// <summary>
        /// Model property
        /// </summary>
        public IModel ScopeModel
        {
            // Fixed at construction from the port's "ExtraDataPM" model; the port is readonly, so
            // a null model stays null for the object's lifetime.
            get { return this.scopeModel; }
        }

        /// <summary>
        /// Set the root config to enable use without ScopeInterfacePM or when the root config is already known (and accessible in current scope of code)
        /// </summary>
        protected IConfiguration RootConfig
        {
            // Subclasses can also set this directly, without going through
            // GetAttributes(IConfiguration).
            get { return rootConfig; }
            set { rootConfig = value; }
        }

        /// <summary>
        /// Saves the root config and retrieves the attributes using GetAttributes()
        /// </summary>
        /// <param name="rtConfig"> the root configuration (it might already be known in ScopeInterface...!)</param>
        /// <returns>True if all attributes found, false if not</returns>
        public virtual bool GetAttributes(IConfiguration rtConfig)
        {
            // Stored before the abstract overload runs so an override can read RootConfig; it
            // keeps this value after the call, even when it is null.
            this.RootConfig = rtConfig;
            // The override's result is returned unchanged; the base class adds no check of its
            // own.
            return GetAttributes();
        }
    }
}
