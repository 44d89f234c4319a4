/*
 * A WPF user control for editing a ParameterCollection that belongs to a Module: a list on the
 * left shows each parameter's name, value and description, and a preview pane on the right edits
 * the selected one. LoadParameters stores the collection and module, builds the add-parameter
 * menus and list columns, then refreshes the list. Adding, deleting, pasting and confirming
 * preview edits all end in UpdateParameter, which assigns the collection to the module and
 * re-evaluates it. Before an add, a list edit or an auto-scroll, pending preview input is
 * collected through ConfirmParameterChanges, and a false result stops the operation. Copy and
 * paste exchange parameters as XML under a custom clipboard format, and pane widths and list
 * layout are kept in the application settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Parameters;
using System.Windows.Markup;
using Morph.CSContracts.Configuration;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.FSContracts;

namespace AnalysisViews
{
    /// <summary>
    /// Interaction logic for ParametersControl.xaml.
    /// </summary>
    internal sealed partial class ParameterEditor : UserControl, IComponentConnector
    {
        /// <summary>
        /// The collection being edited; the list's icon and text callbacks receive row indexes that
        /// refer to positions in it.
        /// </summary>
        private ParameterCollection parameters;
        /// <summary>
        /// Receives the collection on every UpdateParameter so that evaluation runs in this
        /// module's context.
        /// </summary>
        private Module module;

        /// <summary>
        /// Custom clipboard format shared by CopyParameters, CanPaste and PasteParameters; all
        /// three must use the same value for a copy to be pastable here.
        /// </summary>
        private string ParameterClipboardFormat => Resources.GetString(-1667669885);

        public ParameterEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fields are assigned before anything else because the menu setup, preview update and
        /// refresh all read them. Any exception is reported through AppHost instead of reaching the
        /// caller.
        /// </summary>
        public void LoadParameters(ParameterCollection parameters, Module module)
        {
            try
            {
                this.parameters = parameters;
                this.module = module;

                // The same set of parameter types is offered in two places, the toolbar drop-down
                // and the add button group.
                InitParameterAddButtonGroup(AddParameterToolButtonGroup.DropDownMenu.Items);
                InitParameterAddButtonGroup(AddParameterButtonGroup.Items);
                InitParameterPopulateMenuItems();
                this.ParameterPreview.UpdateModuleParameters(this.parameters);

                RefreshParameters();
            }
            catch (Exception e)
            {
                AppHost.ShowException(e, null);
            }
        }

        /// <summary>
        /// Limits the maximum width of grid splitter child A to the window width minus the detail pane minimum width.
        /// </summary>
        private void ParameterEditor_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: with a new width of 1000 and a splitter column 5 wide, the left column may
            // grow to at most 645; Math.Max keeps the limit at zero when the control is narrower
            // than the splitter plus 350.
            var splitterMaxWidth = Math.Max(0, e.NewSize.Width - this.SplitterColumn.ActualWidth - 350);
            this.LeftColumn.MaxWidth = splitterMaxWidth;

            // Setting MaxWidth alone does not shrink a column that is already wider, so the width
            // is clamped explicitly.
            if (this.LeftColumn.ActualWidth > splitterMaxWidth)
            {
                this.LeftColumn.Width = new GridLength(splitterMaxWidth);
            }
        }

        /// <summary>
        /// Enabled states are recomputed each time a menu opens, so the paste entries follow the
        /// clipboard as it is at that moment.
        /// </summary>
        private void ParameterAddButtonGroup_ContextMenuOpened(object sender, RoutedEventArgs e)
        {
            UpdateCommandStates();
        }

        private void ParameterAddButtonGroup_Opened(object sender, RoutedEventArgs e)
        {
            UpdateCommandStates();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            DeleteParameter();
        }

        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            PasteParameters();
        }

        private void CopyName_Click(object sender, RoutedEventArgs e)
        {
            CopyName();
        }

        private void CopyValue_Click(object sender, RoutedEventArgs e)
        {
            CopyValue();
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            CopyParameters();
        }

        private void EditList_Click(object sender, RoutedEventArgs e)
        {
            // Pending preview input is collected first; if it cannot be collected, the list dialog
            // is not opened.
            if (!ConfirmParameterChanges())
            {
                return;
            }

            if (ParameterDialog<ParameterBase>.QueryListModify(
                this.parameters,
                "Name",
                null,
                Translate("Title_EditParameters"),
                ParameterComboBoxItem.GetParameterImage,
                GetParameterListItemText,
                Window.GetWindow(this)))
            {
                // Only a true result from the dialog causes a refresh; otherwise the list is left
                // as it is.
                RefreshParameters();
            }
        }

        private void ParameterEditor_EditorChanged(object sender, EventArgs e)
        {
            RefreshParameters();
        }

        /// <summary>
        /// Updates the display.
        /// </summary>
        public void RefreshParameters()
        {
            // Does nothing until LoadParameters has supplied a collection.
            if (this.parameters != null)
            {
                this.ParameterList.UpdateParameters(this.parameters);
                // The selection is cleared after the rebuild, so callers always get an unselected
                // list.
                this.ParameterList.SelectedItem = null;
                this.ParameterList.Refresh();

                UpdateCommandStates();
            }
        }

        /// <summary>
        /// Recomputes the title, pane visibility and enabled states from the current selection and
        /// collection; the title text is rewritten only for no selection or several selected items.
        /// </summary>
        private void UpdateCommandStates()
        {
            // update pane titles
            if (CollectionUtil.IsListNullOrEmpty(this.GetSelectedParameters()))
            {
                this.ParameterTitleLabel.Text = Translate("Parameter_None");
            }
            else if (this.GetSelectedParameters().Count > 1)
            {
                this.ParameterTitleLabel.Text = Translate("Parameter_Multiple");
            }

            // update pane visibility
            WpfUtil.SetVisibility(this.GetSelectedParameter() == null, this.ParameterTitleLabel);
            WpfUtil.SetVisibility(this.GetSelectedParameter() != null, this.ParameterPreview);

            // update menus
            WpfUtil.EnableControls(this.ParameterList.IsEditorModeActive(), this.EditButton);
            WpfUtil.EnableControls(CanCopyParameters(), this.ContextAddButton);
            WpfUtil.EnableControls(CanCopyName(), this.CopyNameMenuItem, this.ContextCopyNameMenuItem);
            WpfUtil.EnableControls(CanCopyValue(), this.CopyValueMenuItem, this.ContextValueMenuItem);
            WpfUtil.EnableControls(CanPaste(), this.PasteButton, this.PasteMenuItem);
            // Example: with a single parameter, MoveUpButton and EditListMenuItem are disabled;
            // they become enabled from two parameters on. This line needs a loaded collection.
            WpfUtil.EnableControls(this.parameters.Count > 1, this.MoveUpButton, this.EditListMenuItem);
        }

        private void AddParameter(Type type)
        {
            try
            {
                // Only when the preview holds a parameter is its input collected; a failed
                // collection aborts the add and leaves the collection unchanged.
                if (this.ParameterPreview.Parameter != null)
                {
                    // failed to save input, do not proceed
                    if (!ConfirmParameterChanges())
                    {
                        return;
                    }
                }

                ParameterBase newPb = ParameterBase.Create(type);
                // The type supplies its default name, which is then made unique against the names
                // already in the collection.
                newPb.Name = NameGenerator.GetUnique(newPb.NewParameterName, this.parameters.Names, false);
                this.parameters.Add(newPb);

                // Everything is deselected first so that only the new parameter ends up selected
                // and scrolled into view.
                this.ParameterList.SelectAll(false);
                this.ParameterList.SelectedItem = newPb;
                this.ParameterList.BringSelectionIntoView();
                UpdateParameter();
            }
            catch (Exception e)
            {
                AppHost.ShowException(e, null);
            }
        }

        private void DeleteParameter()
        {
            try
            {
                // Uses SelectedItems, so it counts every selected row even when
                // GetSelectedParameter returns null because the selection is inactive.
                List<ParameterBase> toRemove = this.GetSelectedParameters();

                // With one item the question names it; with several it shows the count.
                if (Dialogs.ShowYesNo(toRemove.Count == 1
                        ? string.Format(Translate("Question_DeleteParameter"), this.GetSelectedParameter().Name)
                        : string.Format(Translate("Question_DeleteParameterMultiple"), toRemove.Count),
                        Window.GetWindow(this)))
                {
                    // The scroll callback, which collects pending preview input, is detached while
                    // items are removed and afterwards reattached as the sole handler.
                    this.ParameterList.ShouldScrollToItem = null;
                    foreach (var pb in toRemove)
                    {
                        this.ParameterList.DeleteEditItem(pb, false);
                    }

                    // After removal the collection is re-evaluated and the preview is rebound to
                    // whatever is now selected.
                    UpdateParameter();
                    UpdateParameterBindings();
                    this.ParameterList.ShouldScrollToItem = QueryContinueAutoScrollToParameter;
                }
            }
            catch (Exception e)
            {
                AppHost.ShowException(e, null);
            }
        }

        public ParameterBase GetSelectedParameter()
        {
            // Returns a parameter only when an item is selected and the list's selection is
            // active; otherwise null even if rows are highlighted.
            if ((this.ParameterList.SelectedItem == null) ||
                !this.ParameterList.IsSelectionActive(false))
            {
                return null;
            }

            return (ParameterBase)this.ParameterList.SelectedItem;
        }

        public void SetSelectedParameter(ParameterBase pb)
        {
            this.ParameterList.SelectedItem = pb;
            UpdateCommandStates();
        }

        public List<ParameterBase> GetSelectedParameters()
        {
            return this.ParameterList.SelectedItems.Cast<ParameterBase>().ToList();
        }

        private bool IsParametersUnedited()
        {
            // Returns true when the edited collection differs from the project's parameters,
            // compared element by element with ParameterComparer; ConfirmAndApply treats true as a
            // reason to ask about applying changes.
            return !Enumerable.SequenceEqual(this.parameters, AppHost.GetProject().Parameters, new ParameterComparer(false));
        }

        /// <summary>
        /// Evaluates the currently edited parameter.
        /// </summary>
        private void UpdateParameter()
        {
            // The module gets the edited collection before evaluation, so additions and deletions
            // are seen; the list is then told its data changed so displayed values follow.
            this.module.Parameters = this.parameters;
            Morph.Engine.Parameters.EvaluateInModule(this.module);
            this.ParameterList.OnParameterDataChanged();
        }

        /// <summary>
        /// Applies pending edits of the previewed parameter.
        /// </summary>
        /// <returns> True if nothing was pending or the edits were applied, false if they could not be collected. </returns>
        public bool ConfirmParameterChanges()
        {
            if (this.ParameterPreview.Parameter == null)
            {
                return true;
            }

            // CollectData returns false when the preview input cannot be taken over; in that case
            // nothing is evaluated.
            if (this.ParameterPreview.CollectData())
            {
                UpdateParameter();
                return true;
            }

            return false; // collect failed
        }

        /// <summary>
        /// Returns false when the user cancels or pending input cannot be collected, true when the
        /// user answers yes, and null when the user answers no or when there is nothing to apply.
        /// </summary>
        public bool? ConfirmAndApply()
        {
            bool clickedOk = true;
            bool needsSave = this.ParameterPreview.NeedsSave();
            // The question is asked when the preview has unsaved input or the collection differs
            // from the project's.
            if (needsSave || IsParametersUnedited())
            {
                bool? result = Dialogs.ShowYesNoCancel(Translate("Question_ApplyChanges"), this);
                if (result == null)
                {
                    return false;
                }

                // clickedOk holds true, so this compares the dialog answer with yes.
                if (result == clickedOk)
                {
                    // Only preview input needs collecting; differences in the collection itself
                    // are already held in this.parameters.
                    if (needsSave)
                    {
                        if (!ConfirmParameterChanges())
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return null;
        }

        public string GetColumnWidth()
        {
            return ConfigurationUtil.GridLengthToString(LeftColumn.Width);
        }

        public void SetColumnWidth(string splitterWidth)
        {
            // A null or empty setting leaves the current width unchanged.
            if (!string.IsNullOrEmpty(splitterWidth))
            {
                LeftColumn.Width = ConfigurationUtil.GridLengthFromString(splitterWidth);
            }
        }

        /// <summary>
        /// Initializes the common parameter types group.
        /// </summary>
        private void InitParameterAddButtonGroup(ItemCollection items)
        {
            AddParameterButton(items, Translate("Parameter_Text"), typeof(TextParameter));
            AddParameterButton(items, Translate("Parameter_FilePath"), typeof(FilePathParameter));
            AddParameterButton(items, Translate("Parameter_FolderPath"), typeof(FolderPathParameter));
            AddParameterButton(items, Translate("Parameter_Date"), typeof(DateParameter));
            AddParameterButton(items, Translate("Parameter_CheckBox"), typeof(CheckBoxParameter));
            AddParameterButton(items, Translate("Parameter_FixedList"), typeof(FixedListParameter));
            AddParameterButton(items, Translate("Parameter_MultipleChoice"), typeof(MultipleChoiceParameter));
            // Calculated parameters are set apart from the input types by a separator.
            items.Add(new Separator());
            AddParameterButton(items, Translate("Parameter_Calculated"), typeof(CalculatedParameter));
        }

        /// <summary>
        /// Adds a button to the common parameter types group.
        /// </summary>
        private void AddParameterButton(ItemCollection items, string header, Type parameterType)
        {
            // The parameter type is passed with the header and read back from the item's Tag in
            // the click handler, so one handler serves every type.
            ParameterMenuItem button = MenuItemFactory.CreateImageMenuItem(
                header,
                ParameterComboBoxItem.GetParameterImage(parameterType),
                null,
                parameterType,
                (sender, e) =>
                {
                    Type type = (Type)((MenuItem)sender).Tag;
                    AddParameter(type);
                });
            button.Template = (ControlTemplate)FindResource("AddParameterButtonTemplate");

            items.Add(button);
        }

        /// <summary>
        /// Initializes the common parameter list.
        /// </summary>
        private void InitParameterPopulateMenuItems()
        {
            this.ParameterList.SetHeader(Translate(Resources.GetString(-1667670197)));
            this.ParameterList.Columns.Add(new ParameterColumn(
                Translate("Column_Name"), "Name", 150));
            ParameterColumns columns = this.ParameterList.Columns;
            ParameterColumn valueColumn = new ParameterColumn(
                Translate("Column_Value"), "Value", 200);
            valueColumn.SetForeground(Brushes.Gray);
            columns.Add(valueColumn);

            // Before scrolling to an item the list asks QueryContinueAutoScrollToParameter, which
            // succeeds only if pending preview input can be collected; selection changes rebind
            // the preview.
            this.ParameterList.ShouldScrollToItem += QueryContinueAutoScrollToParameter;
            this.ParameterList.ItemSelected += UpdateParameterBindings;
            // The icon and text callbacks receive row indexes into this.parameters.
            this.ParameterList.QueryItemIcons = GetParameterIcons;
            this.ParameterList.QueryItemText = GetParameterListItemText;
        }

        private void ParameterList_KeyUp(object sender, KeyEventArgs e)
        {
            // Handled is set so the Delete key is not processed further once the deletion has been
            // offered.
            if (e.Key == Key.Delete)
            {
                DeleteParameter();
                e.Handled = true;
            }
        }

        private ImageSource[] GetParameterIcons(int index)
        {
            return new ImageSource[]{
                ParameterComboBoxItem.GetParameterImage(this.parameters[index])
            };
        }

        private string GetParameterListItemText(int index, int subIndex)
        {
            ParameterBase pb = this.parameters[index];
            // Example: subIndex 0 gives the name, 1 the value, and 2 or higher falls through to
            // the description.
            return subIndex == 0 ? pb.Name : subIndex == 1 ? pb.Value : GetParameterListItemText(pb);
        }

        private string GetParameterListItemText(ParameterBase pb)
        {
            return pb.Description;
        }

        private bool QueryContinueAutoScrollToParameter(int index)
        {
            return this.ConfirmParameterChanges();
        }

        private void UpdateParameterBindings()
        {
            // Rebinds the preview to the active selection, or to null, and gives it the current
            // collection before menu states are refreshed.
            this.ParameterPreview.Parameter = this.GetSelectedParameter();
            this.ParameterPreview.UpdateModuleParameters(this.parameters);
            UpdateCommandStates();
        }

        #region Edit
        private bool CanCopyParameters()
        {
            return this.ParameterList.IsEditorModeActive();
        }

        private bool CanCopyName()
        {
            return this.ParameterList.IsEditorModeActive() &&
                this.ParameterList.SelectedItems.Count == 1 &&
                this.GetSelectedParameter() != null;
        }

        private bool CanCopyValue()
        {
            if (!CanCopyName())
                return false;

            // For calculated parameters the evaluated Result is checked instead of Value: it must
            // be present and its value must not be Nothing. Other types need a non-empty Value.
            var pb = this.GetSelectedParameter() as CalculatedParameter;
            if (pb != null)
            {
                return OptionExt.IsSome(pb.Result) && !pb.Result.Value.IsNothing;
            }

            return !string.IsNullOrEmpty(this.GetSelectedParameter().Value);
        }

        private bool CanPaste()
        {
            // Only the custom format counts; plain text on the clipboard does not enable pasting.
            return Clipboard.ContainsData(ParameterClipboardFormat);
        }

        public void CopyParameters()
        {
            if (!this.CanCopyParameters())
            {
                return;
            }

            try
            {
                XDocument document = new XDocument();
                document.Add(new XElement(Translate(Resources.GetString(-1667643889))));
                foreach (ParameterBase pb in this.GetSelectedParameters())
                {
                    // Each parameter is saved as a child element named after its runtime type
                    // name, which PasteParameters hands to ParameterBase.Create to rebuild the
                    // same type.
                    document.Root.Add(pb.Save(pb.GetType().Name));
                }

                string xml = document.ToString();
                ClipboardStore.SetData(ParameterClipboardFormat, xml, null);
                UpdateCommandStates();
            }
            catch (Exception e)
            {
                // Failures are logged and the exception message is shown in an error dialog.
                Logger.Error(e, null);
                Dialogs.ShowError(string.Format(Translate(Resources.GetString(-1667669850)), e.Message), Window.GetWindow(this));
            }
        }

        public void CopyName()
        {
            if (!this.CanCopyName())
            {
                return;
            }

            ClipboardHelper.SetText(this.GetSelectedParameter().Name);
            UpdateCommandStates();
        }

        public void CopyValue()
        {
            if (!this.CanCopyValue())
            {
                return;
            }

            var pb = this.GetSelectedParameter() as CalculatedParameter;
            // Calculated parameters copy the string form of their evaluated result, other types
            // their Value text.
            ClipboardHelper.SetText(pb != null
                    ? pb.Result.Value.ToString()
                    : this.GetSelectedParameter().Value);
            UpdateCommandStates();
        }

        public void PasteParameters()
        {
            try
            {
                if (!this.CanPaste())
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                // The name list grows with every pasted parameter, so duplicates within one paste
                // also get distinct names. Example: with "Path" present and two pasted "Path"
                // elements, each gets a name differing from "Path" and from the other.
                List<string> names = this.parameters.Names.ToList();
                // The existing selection is cleared so that only pasted parameters end up
                // selected.
                this.ParameterList.SelectAll(false);

                foreach (var item in XDocument.Parse(Clipboard.GetData(ParameterClipboardFormat).ToString()).Root.Elements())
                {
                    // Elements whose name Create cannot map give null and are skipped.
                    var pb = ParameterBase.Create(item.Name.ToString());

                    if (pb != null)
                    {
                        pb.Read(item);
                        pb.Name = NameGenerator.GetUnique(pb.Name, names, false);
                        this.parameters.Add(pb);
                        names.Add(pb.Name);
                        this.ParameterList.SelectedItems.Add(pb);
                    }
                }

                UpdateParameter();
                // The wait cursor is reset in both the success and the error path; the finally
                // block does not touch it.
                Mouse.OverrideCursor = null;
            }
            catch (Exception e)
            {
                Mouse.OverrideCursor = null;
                Logger.Error(e, null);
                Dialogs.ShowError(string.Format(Translate(Resources.GetString(-1667669780)), e.Message), Window.GetWindow(this));
            }
            finally
            {
                // Runs even after an error: the first selected item becomes the current item and
                // the list is told the active grid changed, so parameters pasted before a failure
                // stay selected.
                if (this.ParameterList.SelectedItems.Cast<object>().Any())
                {
                    this.ParameterList.SelectedItem = this.ParameterList.SelectedItems.Cast<object>().First();
                    this.ParameterList.OnActiveGridChanged(this.ParameterList.SelectedItem, false);
                }
            }
        }
        #endregion

        public void LoadColumnLayout()
        {
            // Restores the splitter width and list layout from ParametersDialogConfiguration;
            // SaveColumnLayout writes the same two settings back.
            SetColumnWidth(AppHost.GetSettings().ParametersDialogConfiguration.ParameterPaneWidth);
            LayoutStore.Restore(ParameterList, AppHost.GetSettings().ParametersDialogConfiguration.ListBoxSettings);
        }

        public void SaveColumnLayout()
        {
            AppHost.GetSettings().ParametersDialogConfiguration.ParameterPaneWidth = GetColumnWidth();
            LayoutStore.Save(ParameterList, AppHost.GetSettings().ParametersDialogConfiguration.ListBoxSettings);
        }

        protected string Translate(string key)
        {
            // A missing translation yields an empty string, never null.
            return Localizer.Localize(this, key) ?? string.Empty;
        }
    }
}
