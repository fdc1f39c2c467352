// Stand-in for the host GUI library's grid record comparer
// (ExtGUILibrary.Controls.Syncfusion.ExtPSGridGrouping.GridDescriptor.PSRecordComparer): compares two cell texts.
using System;
using System.Globalization;

namespace ExtGUILibrary.Controls.Syncfusion.ExtPSGridGrouping.GridDescriptor
{
    /// <summary>
    /// Order of two cell texts: null or empty first; two numbers (invariant culture) by value; otherwise the texts,
    /// invariant culture, case ignored, then case as a tie-breaker.
    /// </summary>
    public class PSRecordComparer
    {
        /// <summary>Creates a comparer.</summary>
        public PSRecordComparer()
        {
        }

        /// <summary>Negative when x comes before y, 0 when equal, positive after.</summary>
        public int Compare(string x, string y)
        {
            bool xEmpty = string.IsNullOrEmpty(x);
            bool yEmpty = string.IsNullOrEmpty(y);
            if (xEmpty || yEmpty)
            {
                return xEmpty == yEmpty ? 0 : (xEmpty ? -1 : 1);
            }

            double xNumber;
            double yNumber;
            if (double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out xNumber)
                && double.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out yNumber))
            {
                return xNumber.CompareTo(yNumber);
            }

            int result = string.Compare(x, y, StringComparison.InvariantCultureIgnoreCase);
            return result != 0 ? result : string.Compare(x, y, StringComparison.InvariantCulture);
        }
    }
}
