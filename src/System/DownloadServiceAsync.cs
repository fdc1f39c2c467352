/*
 * Runs a device download as an asynchronous service. OnRun first requires the environment's
 * Synchronized state to be "NO", then opens the shared connection through
 * ManageSingleConnectionService when that service is registered, blocks user actions, and runs the
 * operation, physical reference and physical topology checks. LaunchDownload then locks the
 * protocol and starts the DownloadSystem device service. Each failure is reported at once with a
 * false result, while a launched download reports later when DownloadSystem calls back. Both
 * routes end in NotifyAsynchronousServiceExecutionFinished, which raises OnDownloadFinished with
 * the invocation id stored by BeforeRun and unblocks user actions.
 */
using System;
using System.Text;
using System.Xml;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Architecture;
using Tools.Xml;

namespace RENLAVO.SysDev.System
{
    public class DownloadServiceAsync : AsynchronousService, IAsynchronousServiceLauncher
    {
        private readonly SystemDeviceBrick systemDevice;

        public const string SERVICE_ID = "DownloadServiceAsync";
        /// <summary>
        /// Set by BeforeRun from the first launch argument and echoed in the OnDownloadFinished
        /// event, so BeforeRun must run before any completion is reported.
        /// </summary>
        private string downloadInvokeId;

        public DownloadServiceAsync(SystemDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            systemDevice = serviceOwner;

        }
        public override bool BeforeRun(params object[] arguments)
        {
            // The first argument must be a string or null; any other type makes the cast throw.
            downloadInvokeId = (string)arguments[0];
            return true;
        }

        public override object[] AfterRun(bool interupted, params object[] arguments)
        {
            return new object[0];
        }

        protected override void OnRun(params object[] arguments)
        {
            bool checkOK = false;
            bool topologyOK = false;
            // Downloading goes ahead only when the Synchronized state value is exactly "NO"; any
            // other text stops the service with a user message.
            var connectionAllowed = (systemDevice.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value").AsString() == "NO");
            var connectionSuccessFull = true;
            if (!connectionAllowed)
            {
                this.kernel.ServicesManager.NotifyError(ArchitectureLayer.Services.ErrorLevel.NOTIFY_USER_INFORMATION, Properties.Resources.NOT_SUPPORTED_IN_SYNCHRONIZED);
                // Reporting false here also runs the completion handler, which sets user actions
                // back to their normal state.
                this.NotifyAsynchronousServiceExecutionFinished("", null, new object[] { false });
                return;
            }

            // When the single-connection service is absent or returns nothing,
            // connectionSuccessFull stays true and the download proceeds.
            if (this.kernel.ServicesManager.SynchronousServiceRegistered("ManageSingleConnectionService"))
            {
                var res = this.kernel.ServicesManager.ExecuteInternalService("ManageSingleConnectionService",
                    new object[] {"Connect"});
                if (res != null && res.Length != 0)
                {
                    int comResult=0;
                    // The first result is the connection counter. "2" parses to 2 and counts as
                    // success, while "0", a negative value, or text that does not parse (TryParse
                    // then yields 0) marks the connection as failed.
                    int.TryParse(res[0].ToString(), global::System.Globalization.NumberStyles.Any, global::System.Globalization.CultureInfo.InvariantCulture, out comResult);
                    if (comResult <= 0)
                    {
                        connectionSuccessFull = false;
                    }
                }
            }

            if (!connectionSuccessFull)
            {
                NotifyAsynchronousServiceExecutionFinished("", null, new object[] { false });
                return;
            }

            // User actions are blocked from here on; every later exit reaches the completion
            // handler, which unblocks them.
            systemDevice.ChangeUserActionsStateDuringTransfer(true);

            object[] res1 = kernel.ServicesManager.ExecuteInternalService("CheckOperationAllowed", "Download");
            if ((res1 != null) && ((res1.Length != 0)))
            {
                checkOK = (bool)res1[0];
            }


            if (checkOK)
            {
                object[] systemDeviceObject = new object[] { systemDevice };
                object[] res2 = systemDevice.ExecuteSynchronousDeviceService("CheckPhysicalReference", systemDeviceObject);

                // The topology check runs only when CheckPhysicalReference returns true as its
                // first element.
                if ((res2 != null) && (res2.Length != 0) && (bool)res2[0])
                {
                    object[] res3 = systemDevice.ExecuteSynchronousDeviceService("CheckPhysicalTopology", systemDeviceObject);
                    // Both the check result and the confirmation must be true; a result with fewer
                    // than two elements leaves topologyOK false.
                    if ((res3 != null) && (res3.Length > 1))
                    {
                        bool topoCheckResult = (bool)res3[0];
                        bool confirmation = (bool)res3[1];
                        if (topoCheckResult && confirmation)
                        {
                            topologyOK = true;
                        }
                    }
                    if (topologyOK)
                    {
                        // topologyOK now means "download launched". When it is true, no completion
                        // is sent here because DownloadSystem calls back later.
                        topologyOK = LaunchDownload();
                    }
                }
            }

            // Covers a refused operation check, a failed reference or topology check, and a launch
            // that did not start.
            if (!checkOK || !topologyOK)
            {
                NotifyAsynchronousServiceExecutionFinished("", null, new object[] { false });
            }
        }

        /// <summary>
        /// Returns true only when the protocol lock was taken and DownloadSystem started. If the
        /// start fails, the lock is given back at once; on success it stays held until the
        /// completion handler releases it.
        /// </summary>
        private bool LaunchDownload()
        {
            bool isLocked = systemDevice.ProtocolManager.LockProtocol();
            if (isLocked)
            {
                isLocked = systemDevice.ExecuteAsynchronousDeviceService("DownloadSystem", this);
                if (!isLocked)
                {
                    systemDevice.ProtocolManager.ReleaseProtocolLock();
                }
            }
            return isLocked;
        }

        public void NotifyAsynchronousServiceExecutionFinished(string serviceId, IServiceOwner owner, object[] result)
        {
            // Only the DownloadSystem callback releases the lock. The direct failure calls from
            // OnRun pass an empty id and never took it.
            if (serviceId == "DownloadSystem") systemDevice.ProtocolManager.ReleaseProtocolLock();

            // result[0] must be a bool; bool.ToString writes it into the event as "True" or
            // "False".
            bool downloadFinished = (bool)result[0];

            StringBuilder sb = new StringBuilder();
            XmlWriter writer = Writing.CreateXmlWriter(true, true, sb);

            Writing.StartBuffer(writer, "DownloadFinished");
            writer.WriteAttributeString("invokeId", downloadInvokeId);
            writer.WriteAttributeString("success", downloadFinished.ToString());

            Writing.CloseBuffer(writer);

            systemDevice.Kernel.ServicesManager.NotifyEvent("OnDownloadFinished", sb.ToString());
            systemDevice.ChangeUserActionsStateDuringTransfer(false);

            var attr = systemDevice?.extraDataParametersManager?.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CompareMode");
            // In DOWNLOAD_COMPARE mode, the connection used for the download is closed again once
            // the download ends.
            if (attr != null && attr.AsString().Equals("DOWNLOAD_COMPARE"))
            {
                if (this.kernel.ServicesManager.SynchronousServiceRegistered("ManageSingleConnectionService"))
                {
                    this.kernel.ServicesManager.ExecuteInternalService("ManageSingleConnectionService", "Disconnect");
                }
            }
        }
    }
}
