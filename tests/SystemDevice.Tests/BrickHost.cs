using System;
using System.IO;
using ArchitectureLayer.Architecture;

namespace SystemDevice.Tests
{
    /// <summary>
    /// The System Device brick started as the example host starts it (data/ beside the tests), with the host output
    /// kept in memory; released on Dispose.
    /// </summary>
    public sealed class BrickHost : IDisposable
    {
        private readonly StringWriter text = new StringWriter();
        private readonly TextWriter output;

        /// <summary>Starts the brick with no project.</summary>
        public BrickHost() : this(null)
        {
        }

        /// <summary>Starts the brick, opening a saved project file first when one is given.</summary>
        public BrickHost(string projectFile)
        {
            output = TextWriter.Synchronized(text);
            Root = AppDomain.CurrentDomain.BaseDirectory;
            Kernel = SystemDeviceHost.Program.Start(Root, projectFile, output);
        }

        /// <summary>The application root (holds data/).</summary>
        public string Root { get; }

        /// <summary>The stand-in kernel running the brick.</summary>
        public Kernel Kernel { get; }

        /// <summary>Everything written on the host output so far.</summary>
        public string Output
        {
            get { lock (output) { return text.ToString(); } }
        }

        /// <summary>Runs a synchronous service by id; null when no such service.</summary>
        public object[] Execute(string serviceId, params object[] arguments)
        {
            return Kernel.ServicesManager.ExecuteInternalService(serviceId, arguments);
        }

        /// <summary>Runs one input line as the example host does (service id and argument, or save FILE).</summary>
        public void RunLine(string line)
        {
            SystemDeviceHost.Program.RunLine(Kernel, line);
        }

        /// <summary>Releases the brick.</summary>
        public void Dispose()
        {
            Kernel.Release();
        }
    }
}
