/*
 * Loads the per-channel configuration of one scope type from the parameters manager. GetAttributes
 * walks the ScopeConfig configuration down to that type's scope and channels sub-configurations.
 * It fills ChannelsArray with one ChannelAttributes per channel, each holding the channel's
 * device-name and path attributes. The constructor only stores the type name, so ChannelsArray
 * stays all null until GetAttributes runs. Its boolean result tells whether every channel was
 * found complete.
 */
namespace RENLAVO.SysDev.Scope.ScopeInterface
{
    using ParametersManager.Valorizations.Attributes;
    using ParametersManager.Architecture;


    public class ScopeChannelsConfigAttributes : ScopeAttributes
    {
        public ChannelAttributes[] ChannelsArray { get { return channelsArray; } }
        /// <summary>
        /// Sized to SCOPE_CHANNELS_NUMBER, with index i holding channel i+1. An entry is not reset,
        /// so it stays null, or keeps what an earlier call stored, when its channel parameter is
        /// missing.
        /// </summary>
        private readonly ChannelAttributes[] channelsArray = new ChannelAttributes[ScopeConstants.SCOPE_CHANNELS_NUMBER];
        
        private readonly string scopeTypeName;
        public ScopeChannelsConfigAttributes(IParametersManagerPort scopeIntPM, string scTypeName)
            : base(scopeIntPM)
        {
            scopeTypeName = scTypeName;
        }

        public override bool GetAttributes()
        {
            bool success = false;
            if (ScopeModel != null)
            {
                var config = ScopeModel.GetConfiguration("ScopeConfig");
                if (config != null)
                {
                    if (scopeTypeName != null)
                    {
                        // Names are built from the type name: with "Main", the lookup goes
                        // ScopeConfig, then MainScope, then MainChannels, then Channel1 upward.
                        var scopeConfig = config.GetSubConfiguration(scopeTypeName + "Scope");
                        if (scopeConfig != null)
                        {
                            var scopeChannelsConfig = scopeConfig.GetSubConfiguration(scopeTypeName + "Channels");
                            if (scopeChannelsConfig != null)
                            {
                                for (int i = 0; i < ScopeConstants.SCOPE_CHANNELS_NUMBER; i++)
                                {
                                    // Parameter names are one-based, so index 0 reads Channel1.
                                    var channel = scopeChannelsConfig.GetParameter("Channel" + (i + 1));
                                    if (channel != null)
                                    {
                                        channelsArray[i] = new ChannelAttributes();
                                        channelsArray[i].ParameterDeviceName = channel.GetAttribute("ParameterDeviceName") as StringAttribute;
                                        channelsArray[i].ParameterPath = channel.GetAttribute("ParameterPath") as StringAttribute;

                                        // The result is true only when every channel has both
                                        // attributes. Index 0 sets true, later complete channels
                                        // keep the current value through &=, and a missing or
                                        // incomplete channel forces false, which no later channel
                                        // can undo.
                                        if (channelsArray[i].ParameterDeviceName != null &&
                                            channelsArray[i].ParameterPath != null )
                                        {
                                            if (i == 0)
                                            {
                                                success = true;
                                            }
                                            else
                                            {
                                                success &= true;
                                            }
                                        }
                                        else
                                        {
                                            success = false;
                                        }
                                    }
                                    else
                                    {
                                        success = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return success;
        }
    }

    public class ChannelAttributes
    {
        /// <summary>
        /// The device name of the parameter a channel 
        /// </summary>
        public StringAttribute ParameterDeviceName { get; set; }
        /// <summary>
        /// The parameter path of a channel.
        /// </summary>
        public StringAttribute ParameterPath { get; set; }
    }
}
