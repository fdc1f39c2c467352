using System;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Configurations;

namespace RENLAVO.SysDev.Scope.ScopeInterface
{
    /// <summary> 
    /// Provide access to attributes of the Generic Interface
    /// </summary> 
    public class ScopeTraceChannelLinksAttributes : ScopeAttributes
    {
        #region Attributes

        /// <summary>
        /// One slot per scope channel; slot k holds channel k + 1. Slots stay null until
        /// GetAttributes fills them.
        /// </summary>
        private readonly ScopeTraceChannelLinkAttributes[] channelsLinksArray = 
            new ScopeTraceChannelLinkAttributes[ScopeConstants.SCOPE_CHANNELS_NUMBER];
        /// <summary>
        /// Getter property on the Trace Channel Links Attribute
        /// </summary>
        public ScopeTraceChannelLinkAttributes[] ChannelsLinksArray
        {
            get
            {
                return channelsLinksArray;
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Constructor of link between Attributes' and IParametersManagerPort
        /// </summary>
        /// <param name="scopeIntPM">IParametersManagerPort to map with Generic ScopeAttributes </param>
        public ScopeTraceChannelLinksAttributes(IParametersManagerPort scopeIntPM)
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
            // Stays false when ScopeModel is null or SCOPE_CHANNELS_NUMBER is 0, so an empty run
            // never reports success.
            bool found = false;

            if (ScopeModel != null)
            {
                ScopeModel.GetConfiguration("ScopeTraceChannelLinks");

                for (int i = 1; i <= ScopeConstants.SCOPE_CHANNELS_NUMBER; i++)
                {
                    if (i == 1)
                    {
                        found = true;
                    }

                    ScopeTraceChannelLinkAttributes scTraceChannelLink =
                        new ScopeTraceChannelLinkAttributes(ScopeInterfacePM, i);

                    // &= does not short-circuit, so every later link is still built, queried and
                    // stored after one fails.
                    found &= scTraceChannelLink.GetAttributes();

                    // Channels are numbered from 1 and stored from index 0.
                    channelsLinksArray[i - 1] = scTraceChannelLink;
                }
            }

            return found;
        }

        #endregion

    }
}
