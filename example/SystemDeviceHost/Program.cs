// Example host: does the frame's part for the System Device brick through the stand-in kernel. It loads the brick's
// module from data/, runs its lifecycle up to Start, runs the services named on standard input and prints their results.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;

namespace SystemDeviceHost
{
    /// <summary>
    /// The example host. Command line: <c>SystemDeviceHost.exe [--open FILE]</c>. Each input line is
    /// <c>SERVICE_ID</c> or <c>SERVICE_ID ARGUMENT</c> (the rest of the line is the one string argument), or
    /// <c>save FILE</c>. A synchronous service's result values are printed one per line (<c>null</c> when there is no
    /// result); an asynchronous service prints <c>STARTED &lt;id&gt;</c>, then <c>FINISHED &lt;id&gt;</c> and its result
    /// values when it ends. Events, errors and dialog boxes print as they come. End of input releases the brick.
    /// </summary>
    public static class Program
    {
        /// <summary>Starts the brick, runs the input lines, releases the brick.</summary>
        public static int Main(string[] args)
        {
            string projectFile = null;
            if (args.Length == 2 && args[0] == "--open")
            {
                projectFile = Path.GetFullPath(args[1]);
            }
            else if (args.Length != 0)
            {
                Console.Error.WriteLine("usage: SystemDeviceHost.exe [--open FILE]");
                return 2;
            }

            Kernel kernel = Start(AppDomain.CurrentDomain.BaseDirectory, projectFile, Console.Out);
            try
            {
                bool prompt = !Console.IsInputRedirected;
                TextReader input = new StreamReader(Console.OpenStandardInput());
                while (true)
                {
                    if (prompt)
                    {
                        Console.Write("> ");
                    }
                    string line = input.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    RunLine(kernel, line);
                }
            }
            finally
            {
                kernel.Release();
            }
            return 0;
        }

        /// <summary>
        /// Loads the stand-in bricks (data/Host), the function states' parameters manager (data/FunctionModule) and the
        /// system device module (data/SystemDeviceModule) under the root folder, opens the project file if one is given,
        /// starts the kernel and announces the FDT and Cet.FrameDtm domains of data/Informations.xml.
        /// </summary>
        public static Kernel Start(string root, string projectFile, TextWriter output)
        {
            Kernel kernel = new Kernel(root);
            kernel.Output = output;
            kernel.LoadModule(@"data\Host\module.config", @"data\Host\module.context");
            kernel.LoadModule(@"data\FunctionModule\module.config", null);
            kernel.LoadModule(@"data\SystemDeviceModule\module.config", @"data\SystemDeviceModule\module.context");
            if (projectFile != null)
            {
                kernel.OpenProject(projectFile);
            }
            kernel.Start();
            kernel.AnnounceDomain("FDT");
            kernel.AnnounceDomain("Cet.FrameDtm");
            return kernel;
        }

        /// <summary>Runs one input line: <c>save FILE</c>, or a service id with an optional argument.</summary>
        public static void RunLine(Kernel kernel, string line)
        {
            line = line.Trim();
            if (line.Length == 0)
            {
                return;
            }
            int space = line.IndexOf(' ');
            string id = space < 0 ? line : line.Substring(0, space);
            string argument = space < 0 ? null : line.Substring(space + 1).Trim();
            object[] arguments = argument == null ? new object[0] : new object[] { argument };
            IServicesManager services = kernel.ServicesManager;
            try
            {
                if (id == "save" && argument != null)
                {
                    kernel.SaveProject(Path.GetFullPath(argument));
                }
                else if (!services.SynchronousServiceRegistered(id) && services.AsynchronousServiceRegistered(id))
                {
                    bool started = services.Start(id, null, new Launcher(kernel), arguments);
                    kernel.WriteOutput((started ? "STARTED " : "NOT STARTED ") + id);
                }
                else
                {
                    kernel.WriteOutput(Format(services.ExecuteInternalService(id, arguments)));
                }
            }
            catch (Exception e)
            {
                services.NotifyError(ErrorLevel.Error, id + ": " + e);
            }
        }

        /// <summary>The values of a result, one per line; <c>null</c> for no result or a null value.</summary>
        public static string Format(object[] result)
        {
            if (result == null || result.Length == 0)
            {
                return "null";
            }
            List<string> lines = new List<string>();
            foreach (object value in result)
            {
                lines.Add(FormatValue(value));
            }
            return string.Join(Environment.NewLine, lines.ToArray());
        }

        private static string FormatValue(object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is string)
            {
                return (string)value;
            }
            IEnumerable items = value as IEnumerable;
            if (items != null)
            {
                List<string> parts = new List<string>();
                foreach (object item in items)
                {
                    parts.Add(FormatValue(item));
                }
                return "{" + string.Join(", ", parts.ToArray()) + "}";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Prints the result of an asynchronous service when it ends.</summary>
        private sealed class Launcher : IAsynchronousServiceLauncher
        {
            private readonly Kernel kernel;

            public Launcher(Kernel kernel)
            {
                this.kernel = kernel;
            }

            public void NotifyAsynchronousServiceExecutionFinished(string serviceId, IServiceOwner owner, object[] result)
            {
                kernel.WriteOutput("FINISHED " + serviceId + Environment.NewLine + Format(result));
            }
        }
    }
}
