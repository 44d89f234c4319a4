/*
 * Shows a call action's parameters as read-only editors in a scrolling host and fills their values
 * from a dataset row. LoadAction must run first: it binds one editor per entry of action.nlw() to
 * a parameter taken from a clone of action.nml(). FillValuesFromDataset then finds each editor by
 * the identity of that parameter object. If nlw() is null or empty, the host shows a message
 * instead of editors.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Parameters;

namespace Views
{
    internal sealed class CallParametersPanel : UserControl
    {
        /// <summary>
        /// The control's only direct content; LoadAction switches its content between contentPanel
        /// and messageText.
        /// </summary>
        private readonly ScrollHost scroller;
        private readonly StackPanel contentPanel;
        private readonly TextBlock messageText;
        private CallAction action;
        private ParameterCollection parameters;

        public CallParametersPanel()
        {
            contentPanel = ControlFactory.hvg(Orientation.Vertical, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
            messageText = ControlFactory.huw(ResourceStrings.hzz(-1197628651), new Thickness(10), HorizontalAlignment.Center, VerticalAlignment.Top, true, false, false, null, null);

            scroller = ControlFactory.huz(null, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, (Brush)FindResource(ResourceStrings.hzz(-1197628444)));
            Content = scroller;
        }

        public void LoadAction(CallAction callAction)
        {
            action = callAction;
            contentPanel.Children.Clear();
            if (!CollectionUtil.IsListNullOrEmpty(action.nlw()))
            {
                var inputParameters = action.nml();
                parameters = inputParameters.Clone();
                foreach (var f in action.nlw())
                {
                    // A name with no matching parameter aborts loading with an exception naming
                    // it; editors already added stay in the panel.
                    var t = parameters.GetByName(f.ParameterName)
                            ?? throw new Exception(ResourceStrings.hzz(-1197627774) + f.ParameterName + ResourceStrings.hzz(-1197628034));

                    var h = ParameterValuesControl.CreateForParameter(t, parameters);
                    h.Margin = new Thickness(5, 5, 5, 10);
                    contentPanel.Children.Add(h);

                    h.Parameter = t;
                    h.IsReadOnly = true;
                    h.__n2b47ddf88cbb299dd8d720d1((Brush)FindResource(ResourceStrings.hzz(-1197611309)));
                }

                scroller.Content = contentPanel;
            }
            else
            {
                scroller.Content = messageText;
            }
        }

        public void FillValuesFromDataset(Dataset dataset, int row)
        {
            foreach (var f in action.nlw())
            {
                var t = parameters.GetByName(f.ParameterName) 
                        ?? throw new Exception(ResourceStrings.hzz(-1197627774) + f.ParameterName + ResourceStrings.hzz(-1197628034));

                // Editors are matched by object identity, which works only because LoadAction set
                // each editor's Parameter from this same collection.
                var h = contentPanel.Children.OfType<ParameterEditor>().FirstOrDefault((editor) => ReferenceEquals(editor.Parameter, t));
                // Only field references are filled; for a field at index 3 and row 7 the editor
                // gets the text of cell (3, 7).
                if (f.Value.Type == TypifiedTextType.FieldReference)
                {
                    var i = dataset.GetFieldIndex(f.Value.Value);
                    var v = ContractsUtil.GetCellText(ContractsUtil.GetCell(dataset, i, row));
                    h.Value = v;
                }
            }
        }

        public void ClearParameters()
        {
            // Only the editors go; the scroller still shows the now empty panel, and action and
            // parameters stay set.
            contentPanel.Children.Clear();
        }
    }
}
