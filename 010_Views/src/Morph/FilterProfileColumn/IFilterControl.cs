using Morph.CSContracts.Actions;
using System;

namespace Morph.FilterProfileColumn
{
    /// <summary>
    /// A tab of the filter and profile window: it loads the data of one column of an action's
    /// output, can stop that load, and tells the window when a filter was applied.
    /// </summary>
    internal interface IFilterControl
    {
        void ShowData(ActionBase action, string columnName);

        void CancelAsync();

        event EventHandler FilterApplied;
    }
}
