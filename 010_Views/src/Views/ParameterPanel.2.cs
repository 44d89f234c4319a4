/*
 * Builds one editor per query parameter in a vertical panel inside a vertically scrolling viewer,
 * and copies edited values back into the parameters. LoadQuery wraps the given parameters in a new
 * collection, stores the query and rebuilds the editors. When a query is present, a text line and
 * an image button that opens the query editor are added below the editors. If that editor changes
 * the query, the parameters are taken from the edited query, the editors are rebuilt and the
 * changes flag is set. Validation and value extraction both walk the editors in panel order.
 */
namespace Views {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Queries;
    using Morph.CSContracts.Util;
    using Morph.Wpf.Common.Utils;
    using WpfUtil = Morph.CSContracts.Util.WpfUtil;

    /// <summary>
    /// Panel with an editor for each parameter of a query.
    /// </summary>
    internal sealed class ParameterPanel : UserControl {

        private readonly Grid _layoutGrid;
        private readonly StackPanel _editorsPanel;
        private bool _hasChanges;
        private ParameterCollection _parameters;
        private Query _query;

        public ParameterPanel() {
            _layoutGrid = new Grid();
            // Row 0, with auto height, holds optional info messages; row 1, with star height,
            // holds the editors.
            WpfUtil.AddGridRows(_layoutGrid, new GridLength[] { GridLength.Auto, new GridLength(1d, GridUnitType.Star) });
            _editorsPanel = ControlFactory.CreateStackPanel(Orientation.Vertical, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
            WpfUtil.AddToGrid(_editorsPanel, _layoutGrid, 0, 1, 1, 1);
            Content = ControlFactory.CreateContentScroller(_layoutGrid, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
        }

        private void BuildEditors() {
            // Handlers are detached before the panel is cleared so that discarded editors stop
            // writing into parameters.
            foreach (ParameterEditor editor in _editorsPanel.Children.OfType<ParameterEditor>()) {
                editor.RemoveValueChanged(new EventHandler(Editor_ValueChanged));
            }
            _editorsPanel.Children.Clear();
            if (!CollectionUtil.IsEnumerableNullOrEmpty<ParameterBase>(GetParameters())) {
                foreach (ParameterBase parameter in GetParameters()) {
                    // The kind of editor is chosen from the parameter, and the whole collection is
                    // passed along as well.
                    ParameterEditor editor = Morph.Parameters.ParameterValuesControl.CreateForParameter(parameter, GetParameters());
                    editor.SetCaption(parameter.DisplayName);
                    editor.SetParameterForAdditionalData(parameter);
                    editor.Parameter = parameter;
                    editor.Margin = new Thickness(10d, 5d, 10d, 5d);
                    editor.Value = parameter.Value;
                    // The handler is subscribed only after Value is set, so the initial assignment
                    // is not handled as an edit.
                    editor.AddValueChanged(new EventHandler(Editor_ValueChanged));
                    _editorsPanel.Children.Add(editor);
                }
            }
            if (_query != null) {
                _editorsPanel.Children.Add(ControlFactory.CreateTextBlock(
                    ResourceStrings.GetString(-1197654188),
                    new Thickness(10d, 5d, 10d, 5d),
                    HorizontalAlignment.Stretch,
                    VerticalAlignment.Center,
                    true,
                    false,
                    false,
                    null,
                    null));
                _editorsPanel.Children.Add(ControlFactory.CreateImageButton(
                    ResourceStrings.GetString(-1197654265),
                    ImageLoader.GetImage(ResourceStrings.GetString(-1197654021)),
                    null,
                    34d,
                    24d,
                    24d,
                    new Thickness(10d, 0d, 10d, 5d),
                    new Thickness(5d, 0d, 5d, 0d),
                    HorizontalAlignment.Left,
                    VerticalAlignment.Center,
                    ResourceStrings.GetString(-1197651245),
                    Orientation.Horizontal,
                    null,
                    new RoutedEventHandler((sender, e) => EditQuery())));
            }
        }

        public bool ValidateParameters(Action onInvalid) {
            foreach (ParameterEditor editor in _editorsPanel.Children.OfType<ParameterEditor>()) {
                // Stops at the first editor that fails, so the editors after it are not validated.
                if (!editor.Validate(onInvalid)) {
                    return false;
                }
            }
            return true;
        }

        public void AddInfoMessage(string message) {
            // Each call adds another block to the same cell in row 0, above the editors.
            WpfUtil.AddToGrid(new InfoMessageBlock { Text = message, Margin = new Thickness(10d) }, _layoutGrid, 0, 0, 1, 1);
        }

        private void Editor_ValueChanged(object sender, EventArgs e) {
            ParameterEditor editor = (ParameterEditor)sender;
            // The value is written back only when the editor's Tag holds a parameter.
            ParameterBase parameter = editor.Tag as ParameterBase;
            if (parameter != null) {
                parameter.Value = editor.Value;
            }
        }

        public KeyValuePair<string, string>[] GetParameterValues() {
            // The array is sized by the parameter count, or zero when there are none, and is
            // filled in editor order; for example, editors for "From" and "To" give [("From", v1),
            // ("To", v2)].
            KeyValuePair<string, string>[] values = new KeyValuePair<string, string>[CollectionUtil.IsListNullOrEmpty((IList)GetParameters()) ? 0 : GetParameters().Count];
            List<ParameterEditor> editors = _editorsPanel.Children.OfType<ParameterEditor>().ToList();
            for (int i = 0; i <= editors.Count - 1; i++) {
                values[i] = new KeyValuePair<string, string>(editors[i].Parameter.Name, editors[i].Value);
            }
            return values;
        }

        private void EditQuery() {
            if (_query == null) {
                return;
            }
            JobRunner.Run(new Action(ShowQueryEditor), true, null);
        }

        public bool GetHasChanges() {
            return _hasChanges;
        }

        private void SetHasChanges(bool value) {
            _hasChanges = value;
        }

        public ParameterCollection GetParameters() {
            return _parameters;
        }

        private void SetParameters(ParameterCollection value) {
            _parameters = value;
        }

        public void LoadQuery(IEnumerable<ParameterBase> parameters, Query query) {
            SetParameters(new ParameterCollection(parameters));
            _query = query;
            BuildEditors();
        }

        private void ShowQueryEditor() {
            // The clone lets a cancelled dialog restore the previous query and lets a confirmed
            // one be compared for changes.
            Query original = _query.Clone();
            if (!Morph.Queries.QueryWindow.ShowQueryDialog(ref _query, null, null, Window.GetWindow(this))) {
                _query = original;
                return;
            }
            // When the confirmed query equals the clone, nothing is rebuilt and the changes flag
            // keeps its current value.
            if (!original.Equals(_query)) {
                SetParameters(_query.Parameters);
                BuildEditors();
                SetHasChanges(true);
            }
        }
    }
}
