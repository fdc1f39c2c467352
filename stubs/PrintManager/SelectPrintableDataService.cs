// Stand-in for the host print manager's selection screen (CD.PrintManager.Services): the service behind the
// SelectPrintableData function, where the user picks the data to print; here every data of the printable data
// hierarchy is taken and printed into a report file.
using System.IO;
using ArchitectureLayer.Services;
using CD.PrintManager.Architecture;

namespace CD.PrintManager.Services
{
    /// <summary>
    /// Service "SelectPrintableData": prints along the print manager's hierarchy into the file given as argument
    /// (default Print.xml in the application root; relative paths from the application root) and returns { report path }.
    /// </summary>
    public class SelectPrintableDataService : SynchronousService
    {
        /// <summary>Id of the service (and of the function that runs it).</summary>
        public const string ServiceId = "SelectPrintableData";

        private readonly PrintManagerBrick printManager;

        /// <summary>Creates the service of a print manager.</summary>
        public SelectPrintableDataService(PrintManagerBrick printManager)
            : base(ServiceId, printManager)
        {
            this.printManager = printManager;
        }

        /// <inheritdoc />
        protected override object[] DoExecute(params object[] arguments)
        {
            string file = arguments != null && arguments.Length > 0 ? arguments[0] as string : null;
            string path = kernel.GetFullAbsoluteDataPath(null, string.IsNullOrEmpty(file) ? "Print.xml" : file);
            printManager.PrintHierarchy(path);
            return new object[] { path };
        }
    }
}
