using System;
using RENLAVO.SysDev.Architecture;
using ArchitectureLayer.Services;
using ParametersManager.Valorizations.Attributes;
using ArchitectureLayer.Architecture.Attributes;

namespace RENLAVO.SysDev.System
{
    /// <summary>
    /// Class to return the last process data modified value.
    /// </summary>
    [DefaultService(false)]
    internal class IsProcessDataModified : SynchronousService
    {
        #region Constructors
        /// <summary>
        /// Default constuctor.
        /// </summary>
        /// <param name="serviceOwner">serviceOwner</param>
        public IsProcessDataModified(IServiceOwner serviceOwner)
            : base(serviceId, serviceOwner)
        {
            // Construction throws InvalidCastException if the owner is not an IDeviceBrick.
            this.deviceBrick = (IDeviceBrick)serviceOwner;
        }
        #endregion
        
        #region Implementation of SynchronousService

        /// <summary>
        /// Return the last process data modified value.
        /// </summary>
        /// <param name="arguments">arguments</param>
        /// <returns>true if it is modified since the last call</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            IAttribute att = this.deviceBrick.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#ProcessParameterModified");
            // A missing attribute reads as "false". The value is captured before the reset below,
            // so this call still reports it.
            object[] result = (att != null) ? new object[] { att.AsString() } : new object[] { "false" };
            if(att != null)
            {
                // Reading clears the flag, so each modification is reported once; later calls
                // return "false" until something sets it again.
                att.ChangeFrom(this, "false");
            }
            return result;
        }

        #endregion

        #region Private Constants
        private readonly IDeviceBrick deviceBrick;
        private const string serviceId = "IsProcessDataModified";        
        #endregion
    }
}
