using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;
using Morph;
using Morph.CSContracts;
using Morph.Parameters;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;


namespace Views
{
    /// <summary>
    /// Displays the call parameters of an action.
    /// </summary>
    internal sealed class CallParametersControl2 : UserControl
    {
        private readonly ScrollHost _runningStatusItemsScrollViewer;
        private readonly StackPanel _runningStatusItemsControl;
        private readonly TextBlock _noRunningStatusItemsTextBlock;
        private TableIterationSettings ActionInvocation;      // The action whose arguments we display
        private ParameterCollection ActionParameterCollection;   // The parameter values of the action

        #region CONSTRUCTOR

        public CallParametersControl2()
        {
            _runningStatusItemsControl = ControlFactory.CreateStackPanel(Orientation.Vertical, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);                // Control that lists the call parameters
            _noRunningStatusItemsTextBlock = ControlFactory.CreateTextBlock("No action selected", new Thickness(10), HorizontalAlignment.Center, VerticalAlignment.Top, true, false, false, null, null);   // Control to display if no parameters
            ScrollBarVisibility hor = ScrollBarVisibility.Disabled;
            ScrollBarVisibility ver = ScrollBarVisibility.Auto;
            this._runningStatusItemsScrollViewer = ControlFactory.CreateContentScroller(null, false, null, hor, ver, (Brush)FindResource("FileOverviewBackground"));                   // Scroll viewer that holds both
            this.Content = this._runningStatusItemsScrollViewer;
        }

        #endregion

        #region DISPLAY

        /// <summary>
        /// Displays the call arguments of a given action.
        /// </summary>
        /// <param name="action"></param>
        public void ShowAction(TableIterationSettings action)
        {
            // The panel is cleared first, so a previous action's boxes never remain, even when the
            // new action has no parameters.
            this.ActionInvocation = action;                                                                             // Remember action
            this._runningStatusItemsControl.Children.Clear();                                               // Display no parameters
            if (!CollectionUtil.IsListNullOrEmpty(action.GetParameters()))                                               // Parameter values have been specified
            {
                // The boxes are built on this cloned collection. UpdateFromDataset later finds
                // each box by reference to an object in this same collection, so it must not be
                // replaced between the two calls.
                this.ActionParameterCollection = action.ResolveParameters().Clone();                                        // Clone parameters, for naming only

                foreach (CallParameter callParameter in action.GetParameters())                                          // Display all arguments
                {
                    // A call parameter whose name is not among the resolved parameters throws
                    // here, which leaves the panel partly filled.
                    var param = this.ActionParameterCollection.GetByName(callParameter.ParameterName) ?? throw new Exception("Unknown action parameter " + callParameter.ParameterName + ".");
                    ParameterValueControl paramControl = ParameterValuesControl.CreateForParameter(param, this.ActionParameterCollection); // Create a parameter value box for the parameter
                    paramControl.Margin = new Thickness(5, 5, 5, 10);
                    this._runningStatusItemsControl.Children.Add(paramControl);                                         // Add the box to the list of parameter values                
                    paramControl.Parameter = param;                                                                     // Display actual computed parameter
                    paramControl.IsReadOnly = true;
                    paramControl.SetBackground((Brush)this.FindResource("WindowBackground"));
                }
                // Display parameters in the scroll viewer
                this._runningStatusItemsScrollViewer.Content = this._runningStatusItemsControl;
            }
            else // No action arguments, display an appropriate message
            {
                // With no parameters the message replaces the list, and ActionParameterCollection
                // keeps whatever an earlier action left in it.
                this._runningStatusItemsScrollViewer.Content = this._noRunningStatusItemsTextBlock;
            }
        }

        #endregion

        #region MANAGE

        /// <summary>
        /// Copies the parameter values from a dataset record to the displayed action arguments.
        /// </summary>
        /// <param name="data">Dataset to take the values from.</param>
        /// <param name="record">Index of the record to use for substitution.</param>
        public void UpdateFromDataset(Dataset data, int record)
        {
            // Display actual parameters
            foreach (CallParameter callParameter in ActionInvocation.GetParameters())                                  // Display all arguments
            {
                // This needs a prior ShowAction for this same action that found parameters;
                // otherwise ActionInvocation or ActionParameterCollection may be null or stale.
                var param = this.ActionParameterCollection.GetByName(callParameter.ParameterName) ?? throw new Exception("Unknown action parameter " + callParameter.ParameterName + ".");
                // The match is by reference identity. It yields null after ClearParameters or for
                // a stale collection, and the assignments below then throw.
                var paramControl = this._runningStatusItemsControl.Children.OfType<ParameterValueControl>().FirstOrDefault((as_) => Object.ReferenceEquals(as_.Parameter, param));
                if (callParameter.Value.Type == TypifiedTextType.CALL_PARAMETER_IS_COLUMN_NAME) // Substitute the value from the record for the parameter
                {
                    // The column is resolved by name for each call, and record is the row index
                    // into data.
                    int fieldIndex = data.GetFieldIndex(callParameter.Value.Value);  // Get the column index
                    // The cell is formatted with ColumnFormat.DEFAULT_CULTURE rather than the
                    // current UI culture.
                    string paramValueString = ContractsUtil.GetCellText(ContractsUtil.GetCell(data, fieldIndex, record), ColumnFormat.DEFAULT_CULTURE, null);  // Get the value of the record for the column
                    paramControl.Value = paramValueString;
                } else  if (callParameter.Value.Type == TypifiedTextType.CALL_PARAMETER_IS_PARAMETER) // Substitute the value from the parameter for the parameter
                {
                    // This parameter is looked up in the global module parameters, not in the
                    // action's own collection.
                    var param2 = Global.Module.Parameters.GetByName(callParameter.Value.Value) ?? throw new Exception("Unknown action parameter " + callParameter.Value.Value + " for use as call parameter.");
                    paramControl.Value = param2.EvaluatedValueToString();
                }
                // We do not substitute constants.
            }
        }

        #endregion

        /// <summary>
        /// Only the boxes are removed; the scroll viewer content and the stored action stay as they
        /// were.
        /// </summary>
        public void ClearParameters()
        {
            _runningStatusItemsControl.Children.Clear();
        }
    }
}
