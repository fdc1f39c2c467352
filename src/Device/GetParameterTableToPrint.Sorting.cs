using System.Collections.Generic;
using ExtGUILibrary.Controls.Syncfusion.ExtPSGridGrouping.GridSetting;
using ParametersManager.Valorizations.Parameters;

namespace RENLAVO.SysDev.Device
{
    public abstract partial class GetParameterTableToPrint
    {
        #region Sorting

        /// <summary>
        /// Gets the comparer sorting the parameters of a table according to the sort order of the visible columns
        /// of the table setting, or null when no visible column is sorted (the parameters then keep their model order).
        /// </summary>
        protected virtual IComparer<IParameter> ParameterComparer
        {
            get
            {
                bool sortedColumnExists = false;
                // Uses the same test as the comparer when it picks its columns: visible and
                // SortOrder above zero.
                foreach (ColumnSetting columnSetting in m_tableSetting.ColumnSettings)
                {
                    if (!columnSetting.Hidden && (columnSetting.SortOrder > 0))
                    {
                        sortedColumnExists = true;
                        break;
                    }
                }
                // With no such column the comparer would tie every pair, so null lets the caller
                // skip sorting and keep model order.
                if (!sortedColumnExists)
                {
                    return null;
                }
                return new SortedColumnsParameterComparer(m_tableSetting, kernel.ServicesManager.ExecuteInternalService);
            }
        }

        #endregion
    }
}
