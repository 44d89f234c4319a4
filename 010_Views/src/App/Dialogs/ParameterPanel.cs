/*
 * Lists one value control per parameter in a vertical stack, with an optional header note above
 * it, and writes edited values back into the matching parameter objects. LoadParameters must be
 * called first: it stores the parameters and query and builds the controls. When a query is given,
 * an edit button opens the query dialog. Accepting a changed query replaces the parameter set,
 * rebuilds the controls and sets the modified flag. GetParameterValues and ValidateParameters read
 * the controls, not the parameter objects, so they only reflect the latest build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.Parameters;
using Morph.Queries;
using Orientation = System.Windows.Controls.Orientation;

namespace App.Dialogs
{
    /// <summary>
    /// Panel that shows the values of parameters.
    /// </summary>
    internal sealed class ParameterPanel : UserControl
    {
        /// <summary>
        /// Outer grid with an auto-sized row 0 for an optional header note and a star-sized row 1
        /// holding the parameter stack.
        /// </summary>
        private readonly Grid _Content;
        private readonly StackPanel _parameterPanel;
        /// <summary>
        /// Only EditQuery sets this, and only to true, so once the query has been changed it stays
        /// set for the life of the panel.
        /// </summary>
        private bool _isParameterUpdateNeeded;
        private ParameterCollection _parameters;
        private Query _query;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ParameterPanel()
        {
            // Outer grid.
            _Content = new Grid();
            WpfUtil.AddGridRows(_Content, GridLength.Auto, new GridLength(1, GridUnitType.Star));
            // Parameters panel.
            _parameterPanel = ControlFactory.NewStackPanel(Orientation.Vertical, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
            // Row 1, below the header row that AddHeaderText fills.
            WpfUtil.AddToGrid(_parameterPanel, _Content, 0, 1, 1, 1);
            this.Content = ControlFactory.NewScrollViewer(_Content, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
        }

        private void UpdateParameterPanel()
        {
            // Handlers are detached before the controls are cleared, so a discarded control that
            // still raises ValueChanged cannot write into a parameter.
            foreach (var parameterValueControl in this._parameterPanel.Children.OfType<ParameterValueControl>())
            {
                parameterValueControl.RemoveValueChanged(ParameterValueControl_ValueChanged);
            }

            this._parameterPanel.Children.Clear();
            // A null or empty collection builds no value controls, but the query section below can
            // still be added.
            if (!CollectionUtil.IsEnumerableNullOrEmpty(this.GetParameters()))
            {
                foreach (ParameterBase parameter in this.GetParameters())
                {
                    // The whole collection is passed along with the parameter being shown.
                    ParameterValueControl control = ParameterValuesControl.CreateForParameter(parameter, this.GetParameters());
                    control.SetLabelText(parameter.DisplayName);
                    control.SetParameterForAdditionalData(parameter);
                    control.Parameter = parameter;
                    control.Margin = new Thickness(10, 5, 10, 5);
                    // The control starts from the parameter's current value, so a rebuild after a
                    // query edit shows the edited values.
                    control.Value = parameter.Value;
                    // Each control is added in collection order; GetParameterValues relies on this
                    // order to pair array slots with controls.
                    control.AddValueChanged(ParameterValueControl_ValueChanged);
                    this._parameterPanel.Children.Add(control);
                }
            }

            // The heading and edit button follow the value controls in the stack and are not
            // ParameterValueControl, so validation and value reading skip them.
            if (this._query != null)
            {
                this._parameterPanel.Children.Add(
                    ControlFactory.NewTextBlock("Parameters", new Thickness(10, 5, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null));

                this._parameterPanel.Children.Add(ControlFactory.NewImageButton(
                    "Edit Parameters...",
                    ResourceKeys.GetImageSource("Edit"),
                    null,
                    34,
                    24,
                    24,
                    new Thickness(10, 0, 10, 5),
                    new Thickness(5, 0, 5, 0),
                    HorizontalAlignment.Left,
                    VerticalAlignment.Center,
                    "ImageButtonToolbar",
                    Orientation.Horizontal,
                    null,
                    (o, e) => this.EditParameters()
                ));
            }
        }

        /// <summary>
        /// Validates.
        /// </summary>
        /// <param name="showInvalidMessage">a method that shows invalid messages</param>
        /// <returns>true if it validates</returns>
        public bool ValidateParameters(Action showInvalidMessage)
        {
            // Controls are checked in display order, and the first failure stops the loop, so
            // later controls are not validated.
            foreach (var parameterValueControl in this._parameterPanel.Children.OfType<ParameterValueControl>())
            {
                if (!parameterValueControl.Validate(showInvalidMessage))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a header text above the parameters.
        /// </summary>
        /// <param name="text">the text</param>
        public void AddHeaderText(string text)
        {
            // The note goes into row 0, column 0 of the outer grid; each call adds another element
            // to the same cell.
            WpfUtil.AddToGrid(new NoteTextBlock { Text = text, Margin = new Thickness(10) }, _Content, 0, 0, 1, 1);
        }

        /// <summary>
        /// Initialize.
        /// </summary>
        /// <param name="parameters">the parameters</param>
        /// <param name="query">the query</param>
        public void LoadParameters(IEnumerable<ParameterBase> parameters, Query query)
        {
            // The input sequence is wrapped in a new collection, so the panel keeps its own
            // collection object.
            this.SetParameters(new ParameterCollection(parameters));
            this._query = query;
            this.UpdateParameterPanel();
        }

        /// <summary>
        /// Gets the parameters as key/value pairs.
        /// </summary>
        /// <returns>key/value pairs</returns>
        public KeyValuePair<string, string>[] GetParameterValues()
        {
            // The array length is the parameter count, or 0 when no parameters are loaded. With
            // three parameters there are three controls, and slot i gets the name and current
            // value of control i.
            KeyValuePair<string, string>[] parameters = new KeyValuePair<string, string>[CollectionUtil.IsListNullOrEmpty(this.GetParameters()) ? 0 : this.GetParameters().Count];
            List<ParameterValueControl> children = this._parameterPanel.Children.OfType<ParameterValueControl>().ToList();
            for (int i = 0; i <= children.Count - 1; i++)
            {
                KeyValuePair<string, string> pair = new KeyValuePair<string, string>(children[i].Parameter.Name, children[i].Value);
                parameters[i] = pair;
            }

            return parameters;
        }

        private void EditParameters()
        {
            if (this._query == null)
            {
                return;
            }
            // The dialog is started through DeferredActions instead of directly from the button's
            // click handler.
            DeferredActions.Run(this.EditQuery, true, null);
        }

        private void EditQuery()
        {
            // The clone snapshots the query before the dialog, which receives the field by
            // reference and may change or replace it.
            Query clone = this._query.Clone();
            if (!QueryWindow.ShowQueryDialog(ref this._query, null, null, Window.GetWindow(this)))
            {
                // On cancel, the snapshot is put back, so nothing edited in the dialog is kept.
                this._query = clone;
            }
            else if (!clone.Equals(this._query))
            {
                // This runs only when the dialog was accepted and the query differs from the
                // snapshot; an accepted but unchanged query leaves the panel and the flag as they
                // are.
                this.SetParameters(this._query.Parameters);
                this.UpdateParameterPanel();
                this.SetModified(true);
            }
        }

        /// <summary>
        /// Gets a value indicating whether parameters need updating.
        /// </summary>
        public bool IsModified()
        {
            return this._isParameterUpdateNeeded;
        }

        private void SetModified(bool value)
        {
            this._isParameterUpdateNeeded = value;
        }

        /// <summary>
        /// Gets the collection of parameters.
        /// </summary>
        public ParameterCollection GetParameters()
        {
            return this._parameters;
        }

        private void SetParameters(ParameterCollection value)
        {
            this._parameters = value;
        }

        private void ParameterValueControl_ValueChanged(object sender, EventArgs e)
        {
            ParameterValueControl c = (ParameterValueControl)sender;
            // The value is written back only when the control's Tag holds a ParameterBase;
            // otherwise the change is ignored.
            ParameterBase parameter = c.Tag as ParameterBase;
            if (parameter != null)
            {
                parameter.Value = c.Value;
            }
        }
    }
}
