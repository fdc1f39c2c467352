/*
 * Writes the first argument into the DtmTag attribute under project information in the owning
 * system device's extra-data parameters. It returns {"true"} when that attribute exists and {""}
 * when it does not.
 */
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using System;

namespace RENLAVO.SysDev.System {

    [DefaultService(true)]
    class SetDtmTag : SynchronousService {
        SystemDeviceBrick systemDevice;
        private string DTM_TAG = "MDL#Environment|CFG#ProjectInformation|ATB#DtmTag";

        public SetDtmTag(IServiceOwner serviceOwner) : base("SetDtmTag", serviceOwner) {
            systemDevice = serviceOwner as SystemDeviceBrick;
        }

        protected override object[] DoExecute(params object[] arguments) {
            String strSuccess = String.Empty;
            // A non-string first argument passes null to ChangeFrom, and an empty argument array
            // throws here.
            string DtmTag = arguments[0] as string;
            IAttribute attDtmTag = systemDevice.extraDataParametersManager.GetAttribute(DTM_TAG);
            
            if (attDtmTag != null) {
                attDtmTag.ChangeFrom(this, DtmTag);
                strSuccess = "true";
            }
            return new object[] { strSuccess };
        }
    }
}
