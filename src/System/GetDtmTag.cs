/*
 * Reads one project attribute from the owning system device's extra-data parameters manager and
 * returns its text as the only element of the result, or an empty string when the attribute does
 * not exist.
 */
using System;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

using RENLAVO.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace RENLAVO.SysDev.System
{
    [DefaultService(true)]
	internal class GetDtmTag : SynchronousService
    {
		#region Constructor(s)
        public GetDtmTag(IServiceOwner serviceOwner) : base("GetDtmTag", serviceOwner)
		{
			// The as-cast leaves the field null when the owner is not a SystemDeviceBrick, and
			// DoExecute then has no device to read from.
			systemDevice = serviceOwner as SystemDeviceBrick;
		}
        #endregion Constructor(s)

        #region field
        private SystemDeviceBrick systemDevice;
        string DTM_TAG = "MDL#Environment|CFG#ProjectInformation|ATB#DtmTag";
        #endregion

        #region Method(s)

        protected override object[] DoExecute(params object[] arguments)
        {
            String result = String.Empty;
            IAttribute att = systemDevice.extraDataParametersManager.GetAttribute(DTM_TAG);
            if(att != null)
            {
                result = att.AsString();
            }
            return new Object[] { result };
        }

        #endregion Method(s)
    }
}
