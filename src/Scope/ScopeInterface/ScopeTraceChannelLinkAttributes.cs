/*
 * Reads one scope channel link from the ScopeTraceChannelLinks configuration: which trace is
 * active, and the string attribute of each numbered trace slot. GetAttributes looks up ChannelLink
 * followed by the constructor's number, so 3 reads ChannelLink3. It then fills TracesAttrsDic with
 * keys 1 to TRACE_CHANNEL_LINKS_MAX_TRACE_NUMBER.
 */
using System.Collections.Generic;

namespace RENLAVO.SysDev.Scope.ScopeInterface
{
    using ParametersManager.Architecture;

    using ParametersManager.Valorizations.Attributes;


    public class ScopeTraceChannelLinkAttributes : ScopeAttributes
    {
        private Int32Attribute activeTraceAttr;
        public Int32Attribute ActiveTraceAttr { get { return activeTraceAttr; } }

        /// <summary>
        /// Dictionnary to get a specific trace attribute given its trace number
        /// </summary>
        public Dictionary<int, StringAttribute> TracesAttrsDic { get { return tracesAttrsDic; } }

        /// <summary>
        /// The constructor always replaces the -1 initializer.
        /// </summary>
        private readonly int scopeChannelLinkNumber = -1;
        private readonly Dictionary<int, StringAttribute> tracesAttrsDic = new Dictionary<int, StringAttribute>();

        public ScopeTraceChannelLinkAttributes(IParametersManagerPort scopeIntPM, int scpChannelLinkNumber)
            : base(scopeIntPM)
        {
            scopeChannelLinkNumber = scpChannelLinkNumber;
        }

        public override bool GetAttributes()
        {
            bool success = false;

            if (ScopeModel != null)
            {
                var config = ScopeModel.GetConfiguration("ScopeTraceChannelLinks");
                if (config != null)
                {
                    var traceChannelLink = config.GetParameter("ChannelLink" + scopeChannelLinkNumber.ToString());
                    if (traceChannelLink != null)
                    {
                        activeTraceAttr = traceChannelLink.GetAttribute("ActiveTrace") as Int32Attribute;
                        if (activeTraceAttr != null)
                        {
                            success = true;
                        }

                        // Keys start at 1 to match the names Trace1, Trace2 and so on, and a
                        // missing slot is still added with a null value. Add throws on an existing
                        // key, so this runs once per instance.
                        for (int i = 1; i <= ScopeConstants.TRACE_CHANNEL_LINKS_MAX_TRACE_NUMBER; i++)
                        {
                            var traceAttr = traceChannelLink.GetAttribute("Trace" + i.ToString()) as StringAttribute;
                            tracesAttrsDic.Add(i, traceAttr);
                            // A present slot keeps the current result through &=. True survives
                            // only if ActiveTrace and every slot were found, and one null forces
                            // false for good.
                            if (traceAttr != null)
                            {
                                success &= true;
                            }
                            else
                            {
                                success = false;
                            }
                        }
                    }
                }
            }
            return success;
        }
    }
}
