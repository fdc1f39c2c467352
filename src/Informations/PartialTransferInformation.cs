using ArchitectureLayer.Architecture;
using ArchitectureLayer.Informations;
using ArchitectureLayer.Serialization;

namespace RENLAVO.SysDev.Informations {

    public class PartialTransferInfo : ArchitectureLayer.Informations.Information
    {
        /// <summary> 
		/// Information ID used to call the Get and the Add from CAL for this element
		/// </summary>
        private const string INFORMATION_ID = "partialTransferAllowed";
        
        /// <summary> 
		/// Construction of the PartialTransferInfo class
		/// </summary>
	    public PartialTransferInfo(IArchitectureElement informationOwner) : base(INFORMATION_ID, informationOwner, InformationVisibility.Hidden)
	    {
	        // The information is published as "False" at construction, so partial transfer stays
	        // disallowed until ChangeAuthorization(true) is called.
	        ChangeAuthorization(false);
	    }
 
        public void ChangeAuthorization(bool newValue)
	    {
	        // The value is sent as bool.ToString(), so the stored text is "True" or "False".
	        NotifyInformationChanged(newValue.ToString());
	    }
    }
}
