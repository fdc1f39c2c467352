// Example host: does the frame's part for the System Device brick through the stand-in kernel. It loads the brick's
// module from data/, runs its lifecycle up to Start, runs the services named on standard input and prints their results.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.FM;
using DeviceView.CommandPanel.Commands.Generic.Component;
using DeviceView.CommandPanel.Panels.Generic;
using GUILibraryInterfaces.DialogBox;
using ParametersManager.Valorizations.Attributes;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.SystemTools;

namespace SystemDeviceHost
{
    /// <summary>
    /// The example host. Command line: <c>SystemDeviceHost.exe [--open FILE]</c>. Each input line is
    /// <c>SERVICE_ID</c> or <c>SERVICE_ID ARGUMENTS</c> (the rest of the line, its arguments separated by a TAB;
    /// <c>bool:VALUE</c> and <c>int:VALUE</c> are a bool and an int, any other a string), or one of the frame's screens:
    /// <c>save FILE</c>, <c>get PATH</c>, <c>set PATH VALUE</c>, <c>panel COMPONENT VALUE</c>,
    /// <c>dialog ID ANSWER [LOGIN PASSWORD [NEW_PASSWORD]]</c>, <c>call METHOD ARGUMENTS</c>. A service runs once the
    /// brick's authorization check accepts it. A synchronous service's result values are printed one per line (<c>null</c>
    /// when there is no result); an asynchronous service prints <c>STARTED &lt;id&gt;</c>, then <c>FINISHED &lt;id&gt;</c>
    /// and its result values when it ends. Events, errors and dialog boxes print as they come. End of input releases the brick.
    /// </summary>
    public static class Program
    {
        /// <summary>Starts the brick, runs the input lines, releases the brick.</summary>
        [STAThread]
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

        /// <summary>Runs one input line: one of the frame's screens, or a service id with its arguments.</summary>
        public static void RunLine(Kernel kernel, string line)
        {
            line = line.Trim();
            if (line.Length == 0)
            {
                return;
            }
            string id;
            string name;
            object[] arguments = Parse(line, out id);
            string argument = line.Substring(id.Length).Trim();
            object[] values = Parse(argument, out name);
            IServicesManager services = kernel.ServicesManager;
            SystemDeviceBrick brick = kernel.ElementsProvider.GetElement<SystemDeviceBrick>(kernel.DomainId + "#SystemDeviceModule#SystemDevice");
            try
            {
                if (id == "save" && argument.Length > 0)
                {
                    kernel.SaveProject(Path.GetFullPath(argument));
                }
                else if (id == "get" || id == "set")
                {
                    IAttribute attribute = brick.ExtraDataParametersManager.GetAttribute(name) ?? brick.ParametersManager.GetAttribute(name);
                    if (id == "set")
                    {
                        attribute.ChangeFromString(kernel, values.Length > 0 ? (string)values[0] : string.Empty);
                    }
                    kernel.WriteOutput(attribute.AsString());
                }
                else if (id == "panel")
                {
                    ComponentBase component = ComponentManager.ForCommandPanelOwner(brick)[name];
                    MethodInfo setValue = component.GetType().GetMethod("SetValue");
                    setValue.Invoke(component, new[] { kernel, Convert.ChangeType(values[0], setValue.GetParameters()[1].ParameterType, CultureInfo.InvariantCulture) });
                }
                else if (id == "dialog")
                {
                    string[] answer = ((string)values[0]).Split(' ');
                    kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(kernel.DomainId + "#Host#FunctionsManager")
                        .QueueDialogAnswer(name, (DialogBoxResult)Enum.Parse(typeof(DialogBoxResult), answer[0]), answer.Skip(1).ToArray());
                }
                else if (id == "call")
                {
                    kernel.WriteOutput(FormatValue(Call(brick, name, values)));
                }
                else if (!((ServicesManager)services).IsAuthorized(id, arguments))
                {
                    return;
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

        /// <summary>The id before the first space, and the arguments after it (separated by a TAB, bool: and int: typed).</summary>
        private static object[] Parse(string line, out string id)
        {
            int space = line.IndexOf(' ');
            id = space < 0 ? line : line.Substring(0, space);
            if (space < 0)
            {
                return new object[0];
            }
            return Array.ConvertAll(line.Substring(space + 1).Trim().Split('\t'), text =>
                text.StartsWith("bool:") ? bool.Parse(text.Substring(5))
                : text.StartsWith("int:") ? int.Parse(text.Substring(4), CultureInfo.InvariantCulture)
                : (object)text);
        }

        /// <summary>
        /// Runs a public method of the brick as the frame's screens do: its arguments converted to the parameter types;
        /// the factory settings and macro configurations screens hand in the project's own collector.
        /// </summary>
        private static object Call(SystemDeviceBrick brick, string name, object[] arguments)
        {
            Func<ParameterInfo, bool> given = p => p.ParameterType != typeof(IHierarchyDataProvidersCollector);
            MethodInfo method = typeof(SystemDeviceBrick).GetMethods().First(m => m.Name == name && m.GetParameters().Count(given) == arguments.Length);
            Queue<object> values = new Queue<object>(arguments);
            return method.Invoke(brick, method.GetParameters().Select(p => given(p)
                ? Convert.ChangeType(values.Dequeue(), p.ParameterType, CultureInfo.InvariantCulture) : new HierarchyDataProvidersCollectorDefault()).ToArray());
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
