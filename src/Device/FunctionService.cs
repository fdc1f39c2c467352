using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.Device
{
    /// <summary>
    /// Provide basic functionality for all function services
    /// </summary>
    [DefaultService((true))]
    public abstract class FunctionService : AsynchronousServiceSingle, IFunctionService
    {
        //Variables
        #region Private members declaration

        private bool executionResult = false;

        protected string functionModelId;

        #endregion

        #region Methods declaration

        /// <summary><para>
        /// must be defined by a child class to specify the current FunctionService execution </para>
        /// <returns>
        /// true if the method execution is considered ok when return);
        /// false if the method execution is considered not ok when return)
        /// </returns> <para>
        /// </para></summary>
        protected abstract bool ExecuteFunction();

        #endregion

        /// <summary>
        /// init a FunctionService with a modelId and an argument and the owner of the service
        /// </summary>
        /// <param name="myFunctionModelId">the modelId</param>
        /// <param name="serviceId">the serviceId</param>
        /// <param name="serviceOwner">the service owner</param>
        protected FunctionService(string myFunctionModelId, string serviceId, IArchitectureElement serviceOwner)
            : base(serviceId, ((IServiceOwner)serviceOwner))
        {
            // The base call casts serviceOwner to IServiceOwner, so an owner without that
            // interface throws InvalidCastException.
            this.functionModelId = myFunctionModelId;
        }

        /// <summary>
        /// get the function model
        /// </summary>
        public string FunctionModelId
        {
            get
            {
                return this.functionModelId;
            }
        }

        #region INTERNAL DEFINITIONS

        /// <summary>
        /// No precondition is checked, so every run goes ahead.
        /// </summary>
        public override bool BeforeRun(params object[] arguments)
        {
            return true;
        }

        /// <summary><para>
        /// This method scope is to execute the device service in a asynchrone way </para>
        /// </summary>
        protected override void OnRun(params object[] arguments)
        {
            // Reset first so that if ExecuteFunction throws, the field holds false rather than a
            // true left over from an earlier run.
            this.executionResult = false;
            this.executionResult = ExecuteFunction();
        }

        public override object[] AfterRun(bool interupted, params object[] arguments)
        {
            string resultStr = bool.FalseString;
            // The run reports success only when ExecuteFunction returned true and the run was not
            // interrupted. An interrupted run always reports false.
            if (this.executionResult && !interupted)
            {
                resultStr = bool.TrueString;
            }
            // The outcome is passed back as the string bool.TrueString or bool.FalseString, in a
            // one-element array.
            return new object[] { resultStr };
        }

        /// <summary>
        /// The explicit implementation exposes the inherited service Id to IFunctionService
        /// callers.
        /// </summary>
        string IFunctionService.Id
        {
            get
            {
                return this.Id;
            }
        }
        #endregion
    }
}
