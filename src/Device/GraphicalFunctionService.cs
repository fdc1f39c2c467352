using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.Device
{
    /// <summary>
    /// Provide basic functionality for all function services
    /// </summary>
    public abstract class GraphicalFunctionService : GraphicalService, IFunctionService
    {
        //status Info
        /// <summary>
        /// Identifier of the FunctionModel
        /// </summary>
        protected string functionModelId;

        /// <summary>
        /// init a FunctionService with a modelId and an argument and the owner of the service
        /// </summary>
        /// <param name="myFunctionModelId">the modelId</param>
        /// <param name="serviceId">the serviceId</param>
        /// <param name="serviceOwner">the service owner</param>
        protected GraphicalFunctionService(string myFunctionModelId,
            string serviceId, IServiceOwner serviceOwner)
            : base(serviceId, serviceOwner)
        {
            // The owner goes straight to the base without a cast. The model id is stored as given,
            // and null or empty is not rejected.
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
        /// <summary>
        /// The explicit implementation hands IFunctionService callers the inherited service Id.
        /// </summary>
        string IFunctionService.Id
        {
            get
            {
                return this.Id;
            }
        }
    }
}
