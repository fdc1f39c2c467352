// Stand-in for the host framework's service classes (ArchitectureLayer.Services): the base classes of the
// synchronous, asynchronous, loop and graphical services a brick provides, run by the ServicesManager.
using System;
using System.Threading;
using ArchitectureLayer.Architecture;

namespace ArchitectureLayer.Services
{
    /// <summary>
    /// Marker of an object that owns services (a brick, or a helper acting for one).
    /// </summary>
    public interface IServiceOwner
    {
    }

    /// <summary>
    /// Receives the end of an asynchronous service run.
    /// </summary>
    public interface IAsynchronousServiceLauncher
    {
        /// <summary>Called once the service has run, with the result of its AfterRun.</summary>
        void NotifyAsynchronousServiceExecutionFinished(string serviceId, IServiceOwner owner, object[] result);
    }

    /// <summary>
    /// Severity of an error notified to the services manager.
    /// </summary>
    public enum ErrorLevel
    {
        Error,
        Warning,
        Severe,
        Fatal,
        NOTIFY_USER_INFORMATION,
        NOTIFY_DEVELOPMENT_INFORMATION
    }

    /// <summary>
    /// Base of every service: an id, an owner, and the kernel set when the service is registered.
    /// </summary>
    public abstract class Service
    {
        private readonly string id;
        private readonly IServiceOwner owner;

        /// <summary>The kernel of the services manager the service is registered in.</summary>
        protected IKernel kernel;

        /// <summary>Creates the service with its id and owner.</summary>
        protected Service(string serviceId, IServiceOwner owner)
        {
            this.id = serviceId;
            this.owner = owner;
        }

        /// <summary>Service id.</summary>
        public string Id
        {
            get { return id; }
        }

        /// <summary>Owner of the service.</summary>
        public IServiceOwner Owner
        {
            get { return owner; }
        }

        internal void AttachKernel(IKernel attachedKernel)
        {
            kernel = attachedKernel;
        }
    }

    /// <summary>
    /// A service run on the caller's thread: BeforeExecute, then DoExecute.
    /// </summary>
    public abstract class SynchronousService : Service
    {
        /// <summary>Whether the frame asks the authorization check before it runs the service for the user.</summary>
        protected internal bool checkAuthorization = true;

        /// <summary>Creates the service with its id and owner.</summary>
        protected SynchronousService(string serviceId, IServiceOwner owner)
            : base(serviceId, owner)
        {
        }

        /// <summary>Called before each execution; false cancels it (the execution then returns null).</summary>
        public virtual bool BeforeExecute()
        {
            return true;
        }

        /// <summary>The service work.</summary>
        protected abstract object[] DoExecute(params object[] arguments);

        internal object[] Execute(object[] arguments)
        {
            if (!BeforeExecute())
            {
                return null;
            }
            return DoExecute(arguments);
        }
    }

    /// <summary>
    /// A service run on its own thread: BeforeRun, OnRun, AfterRun, then the launcher is notified.
    /// </summary>
    public abstract class AsynchronousService : Service
    {
        private readonly object runLock = new object();
        private Thread thread;
        private Thread lastThread;
        private volatile bool stopRequested;
        private readonly ManualResetEvent resumed = new ManualResetEvent(true);
        private ManualResetEvent pausedEvent;

        /// <summary>Creates the service with its id and owner.</summary>
        protected AsynchronousService(string serviceId, IServiceOwner owner)
            : base(serviceId, owner)
        {
        }

        /// <summary>Whether the service thread is running.</summary>
        public bool IsRunning
        {
            get
            {
                lock (runLock)
                {
                    return thread != null;
                }
            }
        }

        /// <summary>Whether a stop was requested for the current run.</summary>
        protected bool StopRequested
        {
            get { return stopRequested; }
        }

        /// <summary>Called on the caller's thread before the run; false cancels it.</summary>
        public virtual bool BeforeRun(params object[] arguments)
        {
            return true;
        }

        /// <summary>The service work, on the service thread.</summary>
        protected abstract void OnRun(params object[] arguments);

        /// <summary>Called on the service thread after OnRun; its result goes to the launcher.</summary>
        public virtual object[] AfterRun(bool interupted, params object[] arguments)
        {
            return null;
        }

        /// <summary>Asks the running service to stop.</summary>
        public virtual void Stop()
        {
            stopRequested = true;
            resumed.Set();
        }

        internal bool Launch(IAsynchronousServiceLauncher launcher, object[] arguments)
        {
            lock (runLock)
            {
                if (thread != null)
                {
                    return false;
                }
                if (!BeforeRun(arguments))
                {
                    return false;
                }
                stopRequested = false;
                resumed.Set();
                thread = new Thread(() => Run(launcher, arguments));
                thread.IsBackground = true;
                thread.Name = "Service " + Id;
                thread.Start();
                lastThread = thread;
                return true;
            }
        }

        private void Run(IAsynchronousServiceLauncher launcher, object[] arguments)
        {
            bool interrupted = false;
            object[] result = null;
            try
            {
                OnRun(arguments);
            }
            catch (Exception e)
            {
                interrupted = true;
                NotifyServiceError(e);
            }
            interrupted = interrupted || stopRequested;
            try
            {
                result = AfterRun(interrupted, arguments);
            }
            catch (Exception e)
            {
                NotifyServiceError(e);
            }
            lock (runLock)
            {
                thread = null;
            }
            SignalPaused();
            if (launcher != null)
            {
                launcher.NotifyAsynchronousServiceExecutionFinished(Id, Owner, result);
            }
        }

        private void NotifyServiceError(Exception e)
        {
            if (kernel != null && kernel.ServicesManager != null)
            {
                kernel.ServicesManager.NotifyError(ErrorLevel.Error, "service " + Id + ": " + e);
            }
        }

        /// <summary>
        /// Pauses the run at its next pause point and sets the event once paused; a run with no pause point
        /// (not a loop) or no run at all sets it at once.
        /// </summary>
        internal void Pause(ManualResetEvent paused)
        {
            lock (runLock)
            {
                if (thread != null && HasPausePoints)
                {
                    resumed.Reset();
                    pausedEvent = paused;
                    return;
                }
            }
            if (paused != null)
            {
                paused.Set();
            }
        }

        internal void Continue()
        {
            resumed.Set();
        }

        /// <summary>Whether the run calls WaitWhilePaused (loops do).</summary>
        internal virtual bool HasPausePoints
        {
            get { return false; }
        }

        /// <summary>Blocks while the service is paused (returns at once when it is not).</summary>
        protected void WaitWhilePaused()
        {
            if (!resumed.WaitOne(0))
            {
                SignalPaused();
                resumed.WaitOne();
            }
        }

        private void SignalPaused()
        {
            ManualResetEvent paused = Interlocked.Exchange(ref pausedEvent, null);
            if (paused != null)
            {
                paused.Set();
            }
        }

        /// <summary>Waits for the run's end; with <paramref name="notified"/>, for the launcher's notification too.</summary>
        internal bool WaitStopped(int millisecondsTimeout, bool notified = false)
        {
            Thread running;
            lock (runLock)
            {
                running = notified ? lastThread : thread;
            }
            if (running == null || running == Thread.CurrentThread)
            {
                return true;
            }
            return running.Join(millisecondsTimeout);
        }
    }

    /// <summary>
    /// An asynchronous service that runs once per start.
    /// </summary>
    public abstract class AsynchronousServiceSingle : AsynchronousService
    {
        /// <summary>Creates the service with its id and owner.</summary>
        protected AsynchronousServiceSingle(string serviceId, IServiceOwner owner)
            : base(serviceId, owner)
        {
        }
    }

    /// <summary>
    /// An asynchronous service that repeats DoOneStep, waiting the wait time between steps, until stopped.
    /// </summary>
    public abstract class AsynchronousServiceLoop : AsynchronousService
    {
        private readonly AutoResetEvent wake = new AutoResetEvent(false);
        private int waitTime = 100;

        /// <summary>Creates the service with its id and owner.</summary>
        protected AsynchronousServiceLoop(string serviceId, IServiceOwner owner)
            : base(serviceId, owner)
        {
        }

        /// <summary>One step of the loop.</summary>
        protected abstract void DoOneStep();

        /// <summary>Changes the time waited between two steps, in milliseconds.</summary>
        protected void ChangeWaitTime(int milliseconds)
        {
            waitTime = milliseconds < 0 ? 0 : milliseconds;
        }

        /// <summary>Runs the steps until a stop is requested.</summary>
        protected override void OnRun(params object[] arguments)
        {
            while (!StopRequested)
            {
                WaitWhilePaused();
                if (StopRequested)
                {
                    break;
                }
                DoOneStep();
                wake.WaitOne(waitTime);
            }
        }

        internal override bool HasPausePoints
        {
            get { return true; }
        }

        /// <summary>Asks the loop to stop after the current step.</summary>
        public override void Stop()
        {
            base.Stop();
            wake.Set();
        }
    }

    /// <summary>
    /// A service shown by the GUI; the services manager only keeps it.
    /// </summary>
    public class GraphicalService : Service
    {
        /// <summary>Creates the service with its id and owner.</summary>
        public GraphicalService(string serviceId, IServiceOwner owner)
            : base(serviceId, owner)
        {
        }
    }
}
