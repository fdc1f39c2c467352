/*
 * Manages one shared device connection with a counter. "Connect" opens the active protocol only
 * while the counter is zero or below, and stores the count that the protocols manager returns.
 * "Disconnect" closes the connection and resets the counter. Any non-empty action, recognised or
 * not, returns the counter as a single element, which callers such as the download service read to
 * judge success.
 */
using System;
using System.Globalization;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;

namespace RENLAVO.SysDev.System
{
    [DefaultService(true)]
    public class ManageSingleConnectionService : SynchronousService
    {
        #region Fields

        private readonly IDeviceBrick ownerDeviceBrick;

        protected const string _ServiceID = "ManageSingleConnectionService";
        /// <summary>
        /// Zero or below means not connected; a positive value means the connection is open.
        /// </summary>
        private int connectionCounter;
        #endregion

        #region Constructor ------------------------------------------------------------------------

        public ManageSingleConnectionService(IServiceOwner serviceOwner) : base(_ServiceID, serviceOwner)
        {
            ownerDeviceBrick = serviceOwner as IDeviceBrick;
        }

        #endregion

        #region Protected method
        protected override object[] DoExecute(params object[] arguments)
        {
            object[] result = null;
            if ((arguments != null) && (arguments.Length != 0))
            {
                var action = arguments[0] as string;
                if (!string.IsNullOrEmpty(action))
                {
                    switch (action)
                    {
                        case "Connect":
                            // A Connect while already connected does nothing except return the
                            // current counter.
                            if (connectionCounter <= 0)
                            {
                                var activeProtocol = ownerDeviceBrick?.ProtocolsManager?.GetActiveProtocol();
                                // Without an active protocol name, or when the owner is not an
                                // IDeviceBrick, nothing is opened and the counter is returned
                                // unchanged.
                                if (!string.IsNullOrEmpty(activeProtocol))
                                {
                                    var res = ownerDeviceBrick?.ProtocolsManager?.Connect();
                                    if (res != null && res.Length != 0)
                                    {
                                        // The count is the second element of Connect's result. A
                                        // value that does not parse sets the counter to 0, which
                                        // closes the connection again just below.
                                        Int32.TryParse(res[1].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out connectionCounter);
                                        if (connectionCounter <= 0)
                                        {
                                            ownerDeviceBrick?.ProtocolsManager.Disconnect();
                                        }
                                    }
                                }
                            }
                            break;
                        case "Disconnect":
                            if (connectionCounter > 0)
                            {
                                ownerDeviceBrick?.ProtocolsManager?.Disconnect();
                            }
                            // The counter is reset even when nothing was open.
                            connectionCounter = 0;
                            break;
                    }

                    result = new object[] { connectionCounter };
                }
            }
            return result;
        }
        #endregion
    }
}
