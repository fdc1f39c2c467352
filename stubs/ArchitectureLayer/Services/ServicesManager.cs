// Stand-in for the host framework's services manager (ArchitectureLayer.Services): keeps the services registered by
// the bricks (per id and owner), executes the synchronous ones, runs the asynchronous ones on their own threads, asks the
// brick's authorization check as the frame does, and writes the errors and events notified to it on the kernel output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using ArchitectureLayer.Architecture;

namespace ArchitectureLayer.Services
{
    /// <summary>
    /// The services manager of a kernel, as the bricks see it.
    /// </summary>
    public interface IServicesManager
    {
        /// <summary>Executes the synchronous service registered last under the id; null when there is none.</summary>
        object[] ExecuteInternalService(string serviceId, params object[] arguments);

        /// <summary>Executes the owner's synchronous service of that id (or, if the owner has none, the one registered last); null when there is none.</summary>
        object[] ExecuteInternalService(string serviceId, IServiceOwner owner, params object[] arguments);

        /// <summary>Prepares a synchronous service; true when it is registered.</summary>
        bool InitInternalService(string serviceId, IServiceOwner owner, params object[] arguments);

        /// <summary>Ends the use of a synchronous service.</summary>
        void EndInternalService(string serviceId, IServiceOwner owner, params object[] arguments);

        /// <summary>Whether a synchronous service is registered under the id.</summary>
        bool SynchronousServiceRegistered(string serviceId);

        /// <summary>Whether the owner registered a synchronous service under the id.</summary>
        bool SynchronousServiceRegistered(string serviceId, IServiceOwner owner);

        /// <summary>Whether an asynchronous service is registered under the id.</summary>
        bool AsynchronousServiceRegistered(string serviceId);

        /// <summary>Whether the owner registered an asynchronous service under the id.</summary>
        bool AsynchronousServiceRegistered(string serviceId, IServiceOwner owner);

        /// <summary>Starts an asynchronous service; false when it is unknown, already running, or its BeforeRun refused.</summary>
        bool Start(string serviceId, IServiceOwner owner, IAsynchronousServiceLauncher launcher, object[] parameters);

        /// <summary>Asks an asynchronous service to stop; false when it is unknown.</summary>
        bool Stop(string serviceId, IServiceOwner owner);

        /// <summary>Asks an asynchronous service to stop and sets the event once it has stopped (at once if it was not running).</summary>
        bool Stop(string serviceId, IServiceOwner owner, ManualResetEvent stopped);

        /// <summary>Pauses a running loop service and sets the event once paused (at once if it is not running).</summary>
        void Pause(string serviceId, ManualResetEvent paused);

        /// <summary>Resumes a paused service and sets the event (also when it is not running).</summary>
        void Continue(string serviceId, ManualResetEvent continued);

        /// <summary>Whether an asynchronous service of that id is running.</summary>
        bool IsRunning(string serviceId);

        /// <summary>Registers a synchronous service under its id and owner (replacing the same pair).</summary>
        bool RegisterSynchronousService(SynchronousService service);

        /// <summary>Registers an asynchronous service under its id and owner (replacing the same pair).</summary>
        bool RegisterAsynchronousService(AsynchronousService service);

        /// <summary>Registers a graphical service under its id and owner (replacing the same pair).</summary>
        bool RegisterGraphicalService(GraphicalService service);

        /// <summary>Unregisters every service of the owner (running ones are asked to stop).</summary>
        void UnregisterServices(IServiceOwner owner);

        /// <summary>Unregisters the owner's synchronous service of that id.</summary>
        bool UnregisterSynchronousService(string serviceId, IServiceOwner owner);

        /// <summary>Unregisters the owner's asynchronous service of that id (a running one is asked to stop).</summary>
        bool UnregisterAsynchronousService(string serviceId, IServiceOwner owner);

        /// <summary>Writes an error on the kernel output.</summary>
        void NotifyError(ErrorLevel level, string message);

        /// <summary>Writes an event on the kernel output.</summary>
        void NotifyEvent(string eventId, string xml);

        /// <summary>Culture of the user interface.</summary>
        CultureInfo GetUICulture();
    }

    /// <summary>
    /// Services manager of the stand-in kernel.
    /// </summary>
    public class ServicesManager : IServicesManager
    {
        private readonly Kernel kernel;
        private readonly object servicesLock = new object();
        private readonly List<Service> services = new List<Service>();

        /// <summary>Creates the services manager of a kernel.</summary>
        public ServicesManager(Kernel kernel)
        {
            this.kernel = kernel;
        }

        /// <summary>Culture the manager reports to the bricks (the current UI culture unless set).</summary>
        public CultureInfo UICulture { get; set; }

        /// <inheritdoc/>
        public object[] ExecuteInternalService(string serviceId, params object[] arguments)
        {
            return Execute(Find<SynchronousService>(serviceId), arguments);
        }

        /// <inheritdoc/>
        public object[] ExecuteInternalService(string serviceId, IServiceOwner owner, params object[] arguments)
        {
            return Execute(FindForOwner<SynchronousService>(serviceId, owner, true), arguments);
        }

        /// <summary>
        /// As the frame does before it runs a service for the user: unless the service to run turns its authorization check
        /// off, runs "CheckIsServiceAuthorized" (when registered) with the service id and arguments; false, and the answer
        /// written on the output, when it does not accept the service.
        /// </summary>
        public bool IsAuthorized(string serviceId, object[] arguments)
        {
            SynchronousService service = Find<SynchronousService>(serviceId);
            if ((service != null && !service.checkAuthorization) || !SynchronousServiceRegistered("CheckIsServiceAuthorized"))
            {
                return true;
            }
            object[] answer = ExecuteInternalService("CheckIsServiceAuthorized", serviceId, arguments);
            string verdict = answer != null && answer.Length > 1 ? Convert.ToString(answer[1], CultureInfo.InvariantCulture) : "null";
            if (verdict != "ServiceAccepted")
            {
                kernel.WriteOutput("NOT AUTHORIZED " + serviceId + " " + verdict);
                return false;
            }
            return true;
        }

        /// <inheritdoc/>
        public bool InitInternalService(string serviceId, IServiceOwner owner, params object[] arguments)
        {
            return FindForOwner<SynchronousService>(serviceId, owner, true) != null;
        }

        /// <inheritdoc/>
        public void EndInternalService(string serviceId, IServiceOwner owner, params object[] arguments)
        {
        }

        /// <inheritdoc/>
        public bool SynchronousServiceRegistered(string serviceId)
        {
            return Find<SynchronousService>(serviceId) != null;
        }

        /// <inheritdoc/>
        public bool SynchronousServiceRegistered(string serviceId, IServiceOwner owner)
        {
            return FindForOwner<SynchronousService>(serviceId, owner, false) != null;
        }

        /// <inheritdoc/>
        public bool AsynchronousServiceRegistered(string serviceId)
        {
            return Find<AsynchronousService>(serviceId) != null;
        }

        /// <inheritdoc/>
        public bool AsynchronousServiceRegistered(string serviceId, IServiceOwner owner)
        {
            return FindForOwner<AsynchronousService>(serviceId, owner, false) != null;
        }

        /// <inheritdoc/>
        public bool Start(string serviceId, IServiceOwner owner, IAsynchronousServiceLauncher launcher, object[] parameters)
        {
            AsynchronousService service = FindForOwner<AsynchronousService>(serviceId, owner, true);
            return service != null && service.Launch(launcher, parameters);
        }

        /// <inheritdoc/>
        public bool Stop(string serviceId, IServiceOwner owner)
        {
            AsynchronousService service = FindForOwner<AsynchronousService>(serviceId, owner, true);
            if (service == null)
            {
                return false;
            }
            service.Stop();
            return true;
        }

        /// <inheritdoc/>
        public bool Stop(string serviceId, IServiceOwner owner, ManualResetEvent stopped)
        {
            AsynchronousService service = FindForOwner<AsynchronousService>(serviceId, owner, true);
            if (service == null)
            {
                SetEvent(stopped);
                return false;
            }
            service.Stop();
            if (!service.IsRunning)
            {
                SetEvent(stopped);
            }
            else
            {
                Thread waiter = new Thread(() =>
                {
                    service.WaitStopped(Timeout.Infinite);
                    SetEvent(stopped);
                });
                waiter.IsBackground = true;
                waiter.Start();
            }
            return true;
        }

        /// <inheritdoc/>
        public void Pause(string serviceId, ManualResetEvent paused)
        {
            AsynchronousService service = FindAsynchronousToControl(serviceId);
            if (service == null)
            {
                SetEvent(paused);
                return;
            }
            service.Pause(paused);
        }

        /// <inheritdoc/>
        public void Continue(string serviceId, ManualResetEvent continued)
        {
            AsynchronousService service = FindAsynchronousToControl(serviceId);
            if (service != null)
            {
                service.Continue();
            }
            SetEvent(continued);
        }

        /// <inheritdoc/>
        public bool IsRunning(string serviceId)
        {
            lock (servicesLock)
            {
                foreach (Service service in services)
                {
                    AsynchronousService asynchronous = service as AsynchronousService;
                    if (asynchronous != null && asynchronous.Id == serviceId && asynchronous.IsRunning)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <inheritdoc/>
        public bool RegisterSynchronousService(SynchronousService service)
        {
            return Register(service);
        }

        /// <inheritdoc/>
        public bool RegisterAsynchronousService(AsynchronousService service)
        {
            return Register(service);
        }

        /// <inheritdoc/>
        public bool RegisterGraphicalService(GraphicalService service)
        {
            return Register(service);
        }

        /// <inheritdoc/>
        public void UnregisterServices(IServiceOwner owner)
        {
            List<Service> removed = new List<Service>();
            lock (servicesLock)
            {
                services.RemoveAll(s =>
                {
                    if (ReferenceEquals(s.Owner, owner))
                    {
                        removed.Add(s);
                        return true;
                    }
                    return false;
                });
            }
            StopAll(removed);
        }

        /// <inheritdoc/>
        public bool UnregisterSynchronousService(string serviceId, IServiceOwner owner)
        {
            return Unregister<SynchronousService>(serviceId, owner);
        }

        /// <inheritdoc/>
        public bool UnregisterAsynchronousService(string serviceId, IServiceOwner owner)
        {
            return Unregister<AsynchronousService>(serviceId, owner);
        }

        /// <inheritdoc/>
        public void NotifyError(ErrorLevel level, string message)
        {
            kernel.WriteOutput("ERROR " + level + " " + message);
        }

        /// <inheritdoc/>
        public void NotifyEvent(string eventId, string xml)
        {
            kernel.WriteOutput("EVENT " + eventId + " " + xml);
        }

        /// <inheritdoc/>
        public CultureInfo GetUICulture()
        {
            return UICulture ?? CultureInfo.CurrentUICulture;
        }

        /// <summary>Stops every running asynchronous service and waits for them (the kernel calls it on release).</summary>
        internal void StopAllServices()
        {
            List<Service> all;
            lock (servicesLock)
            {
                all = new List<Service>(services);
            }
            StopAll(all);
            foreach (Service service in all)
            {
                AsynchronousService asynchronous = service as AsynchronousService;
                if (asynchronous != null)
                {
                    asynchronous.WaitStopped(2000, true);
                }
            }
        }

        /// <summary>Executes a synchronous service; an exception it throws is reported, as the frame does, and gives no result.</summary>
        private object[] Execute(SynchronousService service, object[] arguments)
        {
            try
            {
                return service == null ? null : service.Execute(arguments);
            }
            catch (Exception e)
            {
                NotifyError(ErrorLevel.Error, service.Id + ": " + e.GetType().Name + ": " + e.Message);
                return null;
            }
        }

        private static void StopAll(IEnumerable<Service> stopped)
        {
            foreach (Service service in stopped)
            {
                AsynchronousService asynchronous = service as AsynchronousService;
                if (asynchronous != null && asynchronous.IsRunning)
                {
                    asynchronous.Stop();
                }
            }
        }

        private bool Register(Service service)
        {
            if (service == null)
            {
                return false;
            }
            service.AttachKernel(kernel);
            lock (servicesLock)
            {
                services.RemoveAll(s => s.Id == service.Id && ReferenceEquals(s.Owner, service.Owner) && SameKind(s, service));
                services.Add(service);
            }
            return true;
        }

        private bool Unregister<T>(string serviceId, IServiceOwner owner) where T : Service
        {
            List<Service> removed = new List<Service>();
            lock (servicesLock)
            {
                services.RemoveAll(s =>
                {
                    if (s is T && s.Id == serviceId && ReferenceEquals(s.Owner, owner))
                    {
                        removed.Add(s);
                        return true;
                    }
                    return false;
                });
            }
            StopAll(removed);
            return removed.Count > 0;
        }

        private static bool SameKind(Service a, Service b)
        {
            return (a is SynchronousService) == (b is SynchronousService)
                && (a is AsynchronousService) == (b is AsynchronousService);
        }

        private T Find<T>(string serviceId) where T : Service
        {
            lock (servicesLock)
            {
                for (int i = services.Count - 1; i >= 0; i--)
                {
                    T service = services[i] as T;
                    if (service != null && service.Id == serviceId)
                    {
                        return service;
                    }
                }
            }
            return null;
        }

        private T FindForOwner<T>(string serviceId, IServiceOwner owner, bool anyOwnerIfNone) where T : Service
        {
            lock (servicesLock)
            {
                for (int i = services.Count - 1; i >= 0; i--)
                {
                    T service = services[i] as T;
                    if (service != null && service.Id == serviceId && ReferenceEquals(service.Owner, owner))
                    {
                        return service;
                    }
                }
            }
            return anyOwnerIfNone ? Find<T>(serviceId) : null;
        }

        private AsynchronousService FindAsynchronousToControl(string serviceId)
        {
            lock (servicesLock)
            {
                for (int i = services.Count - 1; i >= 0; i--)
                {
                    AsynchronousService service = services[i] as AsynchronousService;
                    if (service != null && service.Id == serviceId && service.IsRunning)
                    {
                        return service;
                    }
                }
            }
            return Find<AsynchronousService>(serviceId);
        }

        private static void SetEvent(ManualResetEvent handle)
        {
            if (handle != null)
            {
                handle.Set();
            }
        }
    }
}
