/*
 * Starts an upload from the physical device in two stages. UploadService decodes the XML request,
 * launches UploadServiceAsync with the caller's invokeId, and answers at once with an UploadRet
 * element saying the upload started. UploadServiceAsync then connects, checks the operation, the
 * device reference and the physical topology, updates the topology, locks the protocol and runs
 * UploadSystem. Each failure path, and the UploadSystem completion, raises an OnUploadFinished
 * event carrying the same invokeId, so the caller can match it to its request.
 */
using System;
using System.Xml;
using System.Text;
using System.Globalization;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using RENLAVO.SysDev.Architecture;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using RENLAVO.SysDev.Properties;

namespace RENLAVO.SysDev.System
{
    [DefaultServiceAttribute(false)]
    internal class UploadService : InputService, IAsynchronousServiceLauncher
    {
        private readonly RENLAVO.SysDev.Architecture.SystemDeviceBrick systemDevice;

        private const string CONNECT_ACTION = "ConnectToDevice";
        private const string CREATE_ONLINE_ACTION = "CreateProjectOnlineAction";

        // InvokeId of invokation of this service
        private string invokeId;


        public UploadService(RENLAVO.SysDev.Architecture.SystemDeviceBrick serviceOwner)
            : base("Upload", serviceOwner)
        {
            this.systemDevice = serviceOwner;
        }

        protected override object[] DecodeParameters(object[] parameters)
        {
            // parameters[0] must hold XML text with an UploadArgs element. Its invokeId attribute
            // is kept for the asynchronous stage, and no decoded parameters are passed on.
            XmlReader xmlr = Tools.Xml.Reading.CreateXmlReader((string)parameters[0], true, true, true, new string[0]);
            Tools.Xml.Reading.ReadToMandatoryElement(xmlr, "UploadArgs");
            this.invokeId = xmlr.GetAttribute("invokeId");
            return new object[0] { };
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            bool result = false;
            //Check if the Equipment Synchronization framework is currently used
            systemDevice.extraDataParametersManager.GetAttribute(
                "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value");

            // Reset before launching so that the asynchronous stage starts with the timeout flag
            // cleared.
            this.systemDevice.ProtocolManager.SetTimeoutFlag(false);
            this.systemDevice.ExecuteAsynchronousDeviceService("UploadServiceAsync", this, new object[] { invokeId });

            // This is always true, whatever the launch call returns; the outcome of the upload
            // comes later in OnUploadFinished.
            result = true;
            return new object[1] { result };
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            bool success = (bool)parameters[0];

            StringBuilder sb = new StringBuilder();
            XmlWriter xml = Tools.Xml.Writing.CreateXmlWriter(true, true, sb);

            Tools.Xml.Writing.StartBuffer(xml, "UploadRet");

            // bool.ToString writes True or False, so the started attribute holds one of those two
            // words.
            xml.WriteAttributeString("started", success.ToString());
            Tools.Xml.Writing.CloseBuffer(xml);

            return new object[1] { sb.ToString() };
        }

        #region IAsynchronousServiceLauncher Members

        public void NotifyAsynchronousServiceExecutionFinished(string serviceId, IServiceOwner owner, object[] result)
        {
        }

        #endregion
    }

    public class UploadServiceAsync : AsynchronousService, IAsynchronousServiceLauncher
    {
        public const string SERVICE_ID = "UploadServiceAsync";
        private readonly RENLAVO.SysDev.Architecture.SystemDeviceBrick systemDevice;

        // InvokeId of invokation of this service
        private string uploadInvokeId;

        public UploadServiceAsync(RENLAVO.SysDev.Architecture.SystemDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            this.systemDevice = serviceOwner;
        }

        public override bool BeforeRun(params object[] arguments)
        {
            // Stores the invokeId passed by UploadService so that the final event can echo it.
            this.uploadInvokeId = (string)arguments[0];
            return true;
        }

        public override object[] AfterRun(bool interupted, params object[] arguments)
        {
            return new object[] { };
        }

        protected override void OnRun(params object[] arguments)
        {
            // Default operation to check operation type
            object[] objectsArguments = new object[] { systemDevice };
            bool result = false;
            bool bResult = false;
            bool physicalTopologyMatch = false;
            IAttribute syncAtt = systemDevice.extraDataParametersManager.GetAttribute(
                "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value");

            // Only the exact string NO runs the upload. Any other value of the Synchronized
            // attribute is treated as the synchronized case and fails with a fatal error.
            if (syncAtt.AsString() == "NO")
            {
                // Connect directly to drive
                bool connected = true;
                // When no single-connection service is registered, or it returns nothing, the
                // device counts as connected. A reply is parsed as a byte count, and zero, a
                // negative number or an unparsable value marks the device as disconnected.
                if (kernel.ServicesManager.SynchronousServiceRegistered("ManageSingleConnectionService"))
                {
                    object[] res = kernel.ServicesManager.ExecuteInternalService(
                        "ManageSingleConnectionService", new object[] { "Connect" });
                    if (res != null && res.Length > 0)
                    {
                        int byteReceived = 0;
                        int.TryParse(res[0].ToString(), NumberStyles.Any,
                            CultureInfo.InvariantCulture, out byteReceived);
                        if (byteReceived <= 0)
                        {
                            connected = false;
                        }
                    }
                }
                
                if(connected)
                {
                    // Blocks user actions for the transfer;
                    // NotifyAsynchronousServiceExecutionFinished unblocks them again.
                    systemDevice.ChangeUserActionsStateDuringTransfer(true);
                    object[] opResult = kernel.ServicesManager.ExecuteInternalService("CheckOperationAllowed", new object[] { "Upload" });
                    if (opResult != null && opResult.Length > 0)
                    {
                        // Each later check runs only while the previous one succeeded, so the
                        // first failing step leaves bResult false.
                        result = (bool)opResult[0];
                    }
                    // If drive has been reported to be healthy, then check for an available and compatible physical topology.
                    if (result)
                    {
                        // Check the physical reference of the attached device
                        object[] res = systemDevice.ExecuteSynchronousDeviceService("CheckPhysicalReference", objectsArguments);
                        if (res != null && res.Length > 0)
                        {
                            result = (bool)res[0];
                            if (result)
                            {
                                res = systemDevice.ExecuteSynchronousDeviceService("CheckPhysicalTopology", objectsArguments);
                                // CheckPhysicalTopology must return both a success flag and the
                                // match flag, so a result shorter than two counts as failure.
                                if (res != null && res.Length > 1)
                                {
                                    result = (bool)res[0];
                                    if (result)
                                    {
                                        // The boolean flag signaling if the physical topology
                                        // is found to match the diagnostic one
                                        physicalTopologyMatch = (bool)res[1];
                                        // The match flag is wrapped in a nested array because
                                        // UpdateTopologyFromPhysical reads its options from
                                        // arguments[0] as an object array.
                                        object[] topologyArgs = new object[] { new object[] { physicalTopologyMatch } };
                                        object[] toporesult = systemDevice.ExecuteSynchronousDeviceService(
                                            "UpdateTopologyFromPhysical", topologyArgs);
                                        if (toporesult != null && toporesult.Length > 0)
                                        {
                                            // The update's result replaces the match flag, so the
                                            // upload runs only when the topology update reports
                                            // true, whether or not the topologies matched before.
                                            physicalTopologyMatch = (bool)toporesult[0];
                                        }
                                        bResult = physicalTopologyMatch;
                                    }
                                }
                            }
                        }
                    }
                }

                if (bResult)
                {
                    //  Do the upload
                    bResult = this.LaunchUpload();
                }
                if (!bResult)
                {
                    // Failures end here with an empty service id, so no protocol lock is released.
                    // None is held at this point, because LaunchUpload releases its own lock when
                    // launching fails.
                    NotifyAsynchronousServiceExecutionFinished("", null, new object[1] { false });
                }
            }
            else
            {
                kernel.ServicesManager.NotifyError(ErrorLevel.Fatal,
                    Resources.NOT_SUPPORTED_IN_SYNCHRONIZED);
                NotifyAsynchronousServiceExecutionFinished("", null, new object[1] { false });
            }
        }

        private bool LaunchUpload()
        {
            // The protocol lock is held for the whole upload and is released in
            // NotifyAsynchronousServiceExecutionFinished when UploadSystem reports back.
            bool success = this.systemDevice.ProtocolManager.LockProtocol();
            if (success)
            {
                success = systemDevice.ExecuteAsynchronousDeviceService("UploadSystem", this);
                if (!success)
                {
                    // Released at once when launching fails, since OnRun then reports the failure
                    // itself.
                    this.systemDevice.ProtocolManager.ReleaseProtocolLock();
                }
            }
            return success;
        }


        #region IAsynchronousServiceLauncher Members

        public void NotifyAsynchronousServiceExecutionFinished(string serviceId, IServiceOwner owner, object[] result)
        {
            // Only the completion of UploadSystem releases the lock, matching LaunchUpload; the
            // failure calls from OnRun pass an empty id.
            if (serviceId == "UploadSystem") this.systemDevice.ProtocolManager.ReleaseProtocolLock();
            // result must hold a bool first; the failure paths in OnRun pass {false}.
            bool success = (bool)result[0];
            // Notify Event
            StringBuilder sb = new StringBuilder();
            XmlWriter xml = Tools.Xml.Writing.CreateXmlWriter(true, true, sb);

            Tools.Xml.Writing.StartBuffer(xml, "UploadFinished");
            xml.WriteAttributeString("invokeId", this.uploadInvokeId);
            xml.WriteAttributeString("success", success.ToString());

            Tools.Xml.Writing.CloseBuffer(xml);
            // The event XML carries invokeId and success as True or False. User actions are
            // unblocked afterwards on every path, including those where they were never blocked.
            systemDevice.Kernel.ServicesManager.NotifyEvent("OnUploadFinished", sb.ToString());
            systemDevice.ChangeUserActionsStateDuringTransfer(false);
        }

        #endregion
    }
}
