using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ArchitectureLayer.Architecture;
using DD.FM;
using ProtocolsManager.Protocols;
using RENLAVO.SysDev.Architecture;
using Xunit;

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
        public BrickHost(string projectFile) : this(projectFile, AppDomain.CurrentDomain.BaseDirectory)
        {
        }

        private BrickHost(string projectFile, string root)
        {
            // The brick writes from its own threads; Output locks this same wrapper before reading
            // the text, so a read never lands in the middle of a write.
            output = TextWriter.Synchronized(text);
            Root = root;
            // A null project file starts the brick with no project; Root is the folder that holds
            // data/.
            Kernel = SystemDeviceHost.Program.Start(Root, projectFile, output);
        }

        /// <summary>Starts the brick on a copy of data/ (removed on Dispose) in which the given file's text is changed.</summary>
        public static BrickHost OnChangedData(string file, Func<string, string> change)
        {
            // A fresh folder per call, so hosts started in parallel never share or change each
            // other's data/.
            string root = Path.Combine(Path.GetTempPath(), "BrickHost." + Guid.NewGuid().ToString("N"));
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"), Path.Combine(root, "data"));
            string path = Path.Combine(root, "data", file);
            // The file is named relative to data/ and the change gets and returns its whole text.
            File.WriteAllText(path, change(File.ReadAllText(path)));
            // Root is then not the base directory, which is what makes Dispose delete this copy.
            return new BrickHost(null, root);
        }

        /// <summary>The application root (holds data/).</summary>
        public string Root { get; }

        /// <summary>The stand-in kernel running the brick.</summary>
        public Kernel Kernel { get; }

        /// <summary>The System Device brick.</summary>
        public SystemDeviceBrick Brick
        {
            // Elements are found by the domain id followed by "#module#name".
            get { return Kernel.ElementsProvider.GetElement<SystemDeviceBrick>(Kernel.DomainId + "#SystemDeviceModule#SystemDevice"); }
        }

        /// <summary>The stand-in protocols manager (holds the simulated drives).</summary>
        public ProtocolsManagerBrick Protocols
        {
            get { return Kernel.ElementsProvider.GetElement<ProtocolsManagerBrick>(Kernel.DomainId + "#Host#ProtocolsManager"); }
        }

        /// <summary>The stand-in functions manager.</summary>
        public FunctionsManagerBrick Functions
        {
            get { return Kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(Kernel.DomainId + "#Host#FunctionsManager"); }
        }

        /// <summary>Everything written on the host output so far.</summary>
        public string Output
        {
            // Same monitor as the synchronized writer.
            get { lock (output) { return text.ToString(); } }
        }

        /// <summary>Runs a synchronous service by id; null when no such service.</summary>
        public object[] Execute(string serviceId, params object[] arguments)
        {
            return Kernel.ServicesManager.ExecuteInternalService(serviceId, arguments);
        }

        /// <summary>Runs a synchronous service by id as the frame does, failing instead of hanging (40 s at most).</summary>
        public object[] Run(string serviceId, params object[] arguments)
        {
            // The service runs on another task so that a hang fails the assertion after 40 s
            // instead of blocking the test; the task itself goes on running.
            Task<object[]> run = Task.Run(() => Execute(serviceId, arguments));
            Assert.True(run.Wait(TimeSpan.FromSeconds(40)), serviceId + " did not return");
            // Result rethrows a failure of the service wrapped in an AggregateException.
            return run.Result;
        }

        /// <summary>Runs one input line as the example host does (service id and argument, or save FILE).</summary>
        public void RunLine(string line)
        {
            SystemDeviceHost.Program.RunLine(Kernel, line);
        }

        /// <summary>Runs the line and waits (10 s at most) for the expected text on the output after it; the output since the line.</summary>
        public string RunAndWait(string line, string expected)
        {
            // Taken before the line runs, so an earlier occurrence of the expected text on the
            // output does not count.
            int start = Output.Length;
            RunLine(line);
            Assert.True(WaitUntil(() => Output.IndexOf(expected, start, StringComparison.Ordinal) >= 0, 10000), line);
            return Output.Substring(start);
        }

        /// <summary>Runs an asynchronous service by id and waits (10 s at most) until it has finished.</summary>
        public void RunAndWait(string serviceId)
        {
            // Asynchronous services announce their end as "FINISHED " and the service id on the
            // output.
            RunAndWait(serviceId, "FINISHED " + serviceId);
        }

        /// <summary>Chooses ModbusTCP and identifies the drives (DeepIdentify); true when that finished in the time given.</summary>
        public bool Identify(int milliseconds = 10000)
        {
            RunLine("SetCurrentProtocol <SetCurrentProtocolArgs protocolId=\"59629a41-285f-11db-a98b-0800200c9a66\"/>");
            // Taken after the protocol line, so only output of DeepIdentify is searched.
            int start = Output.Length;
            RunLine("DeepIdentify");
            return WaitUntil(() => Output.IndexOf("FINISHED DeepIdentify", start, StringComparison.Ordinal) >= 0, milliseconds);
        }

        /// <summary>Releases the brick.</summary>
        public void Dispose()
        {
            Kernel.Release();
            // Only a copy made by OnChangedData is deleted; the shared data/ beside the tests
            // stays. The kernel is released before its folder goes.
            if (Root != AppDomain.CurrentDomain.BaseDirectory)
            {
                Directory.Delete(Root, true);
            }
        }

        /// <summary>Waits until the condition holds, at most the time given; whether it holds at the end.</summary>
        public static bool WaitUntil(Func<bool> condition, int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 20 ms; the time can overrun by one poll.
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                Thread.Sleep(20);
            }
            // Checked once more so that a condition that became true during the last sleep still
            // counts.
            return condition();
        }

        /// <summary>Copies a folder with its files and sub-folders (a data/ of its own for a kernel started on it).</summary>
        private static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                // The target folder is new, so copying without overwrite cannot meet an existing
                // file.
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(source))
            {
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }
    }
}
