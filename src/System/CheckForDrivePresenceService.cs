using System;
using System.Threading;

using RENLAVO.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Attributes;
using ArchitectureLayer.Services;
using ArchitectureLayer.Architecture.Attributes;

namespace RENLAVO.SysDev.System
{
    [DefaultService(true)]
    public class SystemCheckForDrivePresenceService : CheckForDrivePresenceService
    {
        /// <summary>
        /// With the 5000 ms default timeout, a step where the drive does not answer takes about 5
        /// s, plus this 1 s wait before the next step.
        /// </summary>
        const int _CHECK_INTERVAL = 1000;
        private readonly DeviceBrick deviceBrick;
        public SystemCheckForDrivePresenceService(ArchitectureLayer.Services.IServiceOwner serviceOwner)
            : base(serviceOwner)
        {
            // An explicit cast, so an owner that is not a DeviceBrick throws here. The base
            // constructor uses 'as', so a non-SystemDeviceBrick owner gives null there instead.
            deviceBrick = (DeviceBrick)serviceOwner;
        }

        /// <summary>
        /// Get the interval in waiting msec between 2 checkings
        /// </summary>
        /// <returns></returns>
        public override int GetCheckInterval()
        {
            return _CHECK_INTERVAL;
        }

        /// <summary>
        /// Get the identifier of driver connected
        /// </summary>
        /// <returns></returns>
        public override string GetDriveIdentifier()
        {
            return deviceBrick.DeviceId;
        }
    }

    /// <summary>
    /// Core service checking, while the Synchronized parameter is 'YES', that the connected drive is still the expected one.
    /// On no answer or another identifier, the timeout flag is set and the service stops.
    /// </summary>
    public abstract class CheckForDrivePresenceService : AsynchronousServiceLoop
    {
        public const string _SERVICE_ID = "CheckForDrivePresence";

        /// <summary>
        /// Compared exactly, so "yes" or "Yes" does not enable checking.
        /// </summary>
        private const string _SYNCHRO_ON = "YES";

        private const string _SYNCHRONIZED_PARAM_PATH = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value";

        /// <summary>
        /// Get the interval in waiting msec between 2 checkings
        /// </summary>
        /// <returns></returns>
        public abstract int GetCheckInterval();

        /// <summary>
        /// Get the identifier of driver connected
        /// </summary>
        /// <returns></returns>
        public abstract string GetDriveIdentifier();

        public const int _TIMEOUT = 5000;

        protected int m_TimeOutValue = _TIMEOUT;

        protected string m_strDriveIdentifier;

        protected readonly SystemDeviceBrick m_systemDevice;

        private IAttribute m_synchronizedAtt;

        /// <summary>
        /// Service constructor
        /// </summary>
        /// <param name="serviceOwner"></param>
        public CheckForDrivePresenceService(ArchitectureLayer.Services.IServiceOwner serviceOwner)
            : base(_SERVICE_ID, serviceOwner)
        {
            m_systemDevice = serviceOwner as SystemDeviceBrick;
        }

        /// <summary>
        /// Invoked by kernel at creation of AsyncServiceLoop thread. Used to init the device identifier.
        /// </summary>
        /// <param name="arguments"></param>
        public override bool BeforeRun(params object[] arguments)
        {
            // Initialization of sleeping duration between 2 checkings
            ChangeWaitTime(GetCheckInterval());

            // Initialization of device identifier
            m_strDriveIdentifier = GetDriveIdentifier();

            m_synchronizedAtt = m_systemDevice.extraDataParametersManager.GetAttribute(_SYNCHRONIZED_PARAM_PATH);

            // Returns false when there is no identifier or the Synchronized attribute is missing.
            // DoOneStep reads m_synchronizedAtt without a null check, so it relies on this.
            return !String.IsNullOrEmpty(m_strDriveIdentifier) && m_synchronizedAtt != null;
        }

        public override object[] AfterRun(bool interupted, params object[] arguments)
        {
            return new object[] { };
        }

        protected override void DoOneStep()
        {
            // Checking only on Synchronizing state
            if (m_synchronizedAtt.AsString() == _SYNCHRO_ON)
            {
                string driveIdentifier = null;

                // Get drive identifier value through communication protocols
                GetDriveIdentifierThread commThread = new GetDriveIdentifierThread(this);

                commThread.Start();
                // Blocks for at most m_TimeOutValue ms (5000 by default). If no answer arrives in
                // that time, or the getter throws, the result is String.Empty, which is handled as
                // "no answer".
                driveIdentifier = commThread.WaitResult(m_TimeOutValue);

                // Unexpected identifier or no answer received
                if (String.IsNullOrEmpty(driveIdentifier))
                {
                    m_systemDevice.ProtocolManager.SetTimeoutFlag(true);
                    // Stop service: to be restarted by synchronizing state activation
                    this.Stop();
                    return;
                }
                // This is an exact, case-sensitive comparison with the identifier captured once in
                // BeforeRun. Any other value counts as a different drive, even if the same drive
                // is reported in another form.
                if (driveIdentifier != m_strDriveIdentifier)
                {
                    // Disconnect from drive, indicates to reconnect
                    m_systemDevice.ProtocolManager.SetTimeoutFlag(true);
                    // Stop service: to be restarted by synchronizing state activation
                    this.Stop();
                    return;
                }
            }
        }

        internal class GetDriveIdentifierThread
        {
            private delegate string GetDriveIdentifierDelegate();
            private Thread m_thread;
            private GetDriveIdentifierDelegate m_getDriveIdentifier;
            public string DriveIdentifier { get; private set; }

            public GetDriveIdentifierThread(CheckForDrivePresenceService service)
            {
                m_thread = new Thread(DoGetDriveIdentifier);
                m_getDriveIdentifier = new GetDriveIdentifierDelegate(service.GetDriveIdentifier);
                // Starts empty so that an aborted or failed lookup returns String.Empty rather
                // than null.
                DriveIdentifier = String.Empty;
            }

            public void Start()
            {
                m_thread.Start();
            }

            public string WaitResult(int timeOut)
            {
                // Wait until thread is no longer active or time-out
                if (!m_thread.Join(timeOut))
                {
                    m_thread.Abort();
                }
                return DriveIdentifier;
            }

            public void DoGetDriveIdentifier()
            {
                try
                {
                    DriveIdentifier = m_getDriveIdentifier();
                }
                catch
                {
                    // Any exception from the getter is turned into an empty identifier, which
                    // stops the service.
                    DriveIdentifier = String.Empty;
                }
            }
        }
    }
}
