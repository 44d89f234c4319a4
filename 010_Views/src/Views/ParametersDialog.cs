/*
 * Provides a modal editor for the project's parameters that works on a cloned list and commits it
 * only after validation. Loading clones the project parameters and binds the clone to the item
 * list. Every add, remove or edit then runs updateControl, which compares the clone with the
 * project to enable Apply and Revert. OK, Return and closing with Yes run validateChange. That
 * method checks names, row values and duplicates, then evaluates a project copy before it replaces
 * the project's parameters, invalidates dependent data and pushes an undo step. Closing with
 * pending changes asks whether to save, and a failed save keeps the window open.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed partial class ParametersDialog : LocalizedWindow
    {
        /// <summary>
        /// Working copy cloned from the project in loadParameters; every edit goes here, and the
        /// project is touched only inside validateChange.
        /// </summary>
        private ParameterCollection parameters;
        #region construction

        /// <summary>
        /// Placement is restored in the constructor, before the window is shown, while parameters
        /// are loaded later in onLoaded once the visual tree exists.
        /// </summary>
        public ParametersDialog()
        {
            InitializeComponent();

            Loaded += this.onLoaded;
            persistLocationAndSize();

            // Rows only exist once the generator reports ContainersGenerated, so each row's error
            // state is set here. Each row gets every other parameter: for parameters a, b and c,
            // row b receives a and c.
            ParameterList.ItemContainerGenerator.StatusChanged += (sender, e) =>
                                                               {
                                                                   if (ParameterList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                                                                   {
                                                                       foreach (var parameter in ParameterList.Items.Cast<Parameter>())
                                                                       {
                                                                           findContainerDescribingRow(parameter).setError(parameters
                                                                                   .Except(new[] { parameter }));
                                                                       }
                                                                   }
                                                               };

            (ParameterList.Items as INotifyCollectionChanged).CollectionChanged += (sender, e) =>
                {
                    // Only Add and Remove refresh the controls; other collection actions such as
                    // Move or Reset do not reach updateControl through this handler.
                    if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
                    {
                        updateControl();
                    }
                };
        }

        /// <summary>
        /// These settings come after base.OnInitialized, by which time markup values have been
        /// applied, so they take precedence over any resize or sizing mode set there.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
        }

        /// <summary>
        /// Hides Window.Show with a static method, so callers always get a new modal instance
        /// through ShowDialog.
        /// </summary>
        public static new void Show()
        {
            var dialog = new ParametersDialog();
            dialog.ShowDialog();
        }

        #endregion construction

        /// <summary>
        /// Closing is vetoed only when confirmClose returns null; true or false both save placement
        /// and let the close go on. An exception is shown to the user and leaves the close
        /// uncancelled.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                if (!confirmClose().HasValue)
                {
                    e.Cancel = true;
                }
                else
                {
                    saveLocationAndSize();
                    base.OnClosing(e);
                }
            }
            catch (Exception ex)
            {
                ShowError(ex, null);
            }
        }

        #region event handlers

        /// <summary>
        /// Localizing the reset button before loadParameters means its text is ready when the list
        /// first appears.
        /// </summary>
        private void onLoaded(object e, EventArgs v)
        {
            try
            {
                this.RemoveWindowMinimizeButton();
                this.LocalizeControls<Button>("resetButtonControl", new[] { "resetButtonControlFocused" });

                loadParameters();
            }
            catch (Exception ex)
            {
                ShowError(ex, null);
            }
        }

        private void onParameterChanged(object e, EventArgs v)
        {
            try
            {
                updateControl();
            }
            catch (Exception ex)
            {
                ShowError(ex, null);
            }
        }

        /// <summary>
        /// Return commits only when validation passes, and the assignment ends the modal dialog.
        /// </summary>
        private void onPreviewKeyDown(object e, KeyEventArgs v)
        {
            if (v.Key == Key.Return && validateChange())
            {
                DialogResult = true;
            }
        }
        
        /// <summary>
        /// Adds a blank parameter and then focuses its "p_Name" control, so the user starts typing
        /// the name at once.
        /// </summary>
        private void onAdd(object e, RoutedEventArgs v)
        {
            try
            {
                var newParameter = new Parameter();
                parameters.Add(newParameter);
                updateControl();
                ItemNavigator.FocusItem(ParameterList, newParameter, "p_Name");
            }
            catch (Exception el)
            {
                ShowError(el, null);
            }
        }

        /// <summary>
        /// The clicked button's Tag carries the Parameter it belongs to, so removal needs no index
        /// lookup.
        /// </summary>
        private void onRemove(object e, RoutedEventArgs v)
        {
            try
            {
                var ic = (ImageButton)e;
                parameters.Remove((Parameter)ic.Tag);
                updateControl();
            }
            catch (Exception el)
            {
                ShowError(el, null);
            }
        }
        
        /// <summary>
        /// The note is read from the button's Tag parameter and written back trimmed only when the
        /// editor dialog returns true. Cancelling leaves the note unchanged.
        /// </summary>
        private void onNote(object e, RoutedEventArgs v)
        {
            try
            {
                var ic = (ImageButton)e;
                var value = ((Parameter)ic.Tag).Note;
                if (EditMultilineString.ShowDialog(ref value, Literals.notePopupCaption, 1000, false, true, null, this))
                {
                    ((Parameter)ic.Tag).Note = value.Trim();
                    updateControl();
                }
            }
            catch (Exception ex)
            {
                ShowError(ex, null);
            }
        }

        /// <summary>
        /// Reordering goes through a separate prompt dialog that acts directly on the working list.
        /// </summary>
        private void onResetListState(object e, RoutedEventArgs v)
        {
            CollectionActions<Parameter>.Reorder(parameters, Literals.reorderParametersCaption, null, Literals.reorderParametersPrompt, this);
        }

        /// <summary>
        /// Reloading re-clones from the project, which discards any unsaved edits in the working
        /// list.
        /// </summary>
        private void onRefresh(object e, RoutedEventArgs v)
        {
            try
            {
                loadParameters();
            }
            catch (Exception ex)
            {
                ShowError(ex, null);
            }
        }

        /// <summary>
        /// Shares the commit path with the Return key: it validates, then sets DialogResult only on
        /// success.
        /// </summary>
        private void finishChange(object e, RoutedEventArgs v)
        {
            if (validateChange())
            {
                DialogResult = true;
            }
        }
        #endregion event handlers

        private void loadParameters()
        {
            // Cloning isolates edits; the project's own list is left unchanged until
            // validateChange assigns the working list to it.
            parameters = AppContext.GetProject().Parameters.Clone();
            ParameterList.ItemsSource = parameters;
            updateControl();
        }

        private void updateControl()
        {
            // Exactly one of the empty-message panel and the list host is visible, depending on
            // whether any parameters exist.
            WpfUtil.SetVisibility(!parameters.Any(), new UIElement[] { EmptyMessagePanel });
            WpfUtil.SetVisibility(parameters.Any(), new UIElement[] { ParameterListHost });
            var changes = validationMethodToResult();
            // Apply and Revert are enabled only while the working list differs from the project's
            // list.
            ApplyButton.IsEnabled = changes.HasChanges();
            RevertButton.IsEnabled = ApplyButton.IsEnabled;
            // Remove stays disabled while one parameter or none is left.
            RemoveParameterButton.IsEnabled = parameters.Count > 1;
        }

        /// <summary>
        /// Stops at the first failure and focuses the offending name. For the names "a" and " ",
        /// "a" passes and the blank second name triggers the empty-name warning. The duplicate
        /// check runs only after every row has passed its own checks.
        /// </summary>
        private bool errorOutInvalidValues()
        {
            foreach (var p in parameters)
            {
                if (string.IsNullOrWhiteSpace(p.Name))
                {
                    ItemNavigator.FocusItem(ParameterList, p, "p_Name");
                    DialogService.ShowWarning(Literals.emptyPName, this);
                    return false;
                }

                if (!ValidationUtil.IsValidParameterName(p.Name))
                {
                    ItemNavigator.FocusItem(ParameterList, p, "p_Name");
                    DialogService.ShowWarning(Literals.invalidPName, this);
                    return false;
                }

                var findContainerResult = findContainerDescribingRow(p);

                if (!findContainerResult.validateValueString())
                {
                    return false;
                }
            }

            // findTextBox lets the duplicate checker find and focus the name box for a duplicated
            // name.
            if (!InputValidator.CheckDuplicates(parameters.Names, findTextBox, Literals.duplicatePNames, null))
            {
                return false;
            }

            return true;
        }

        private TextBox findTextBox(string name)
        {
            // First throws if no stored name, once trimmed, matches exactly; the comparison is
            // case-sensitive and does not trim the name it receives.
            var p = parameters.First(_ => string.Compare(_.Name.Trim(), name, false) == 0);

            var result = WpfUtil.FindItemControl<TextBox>(ParameterList, p, "p_Name", false);
            return result;
        }

        /// <summary>
        /// The final true argument and null control name ask for the row container itself rather
        /// than a named child control.
        /// </summary>
        private ParameterRow findContainerDescribingRow(Parameter parameter)
        {
            return WpfUtil.FindItemControl<ParameterRow>(ParameterList, parameter, null, true);
        }

        /// <summary>
        /// Builds a change list against the current project; the list records a change only when
        /// the working list differs from the project's list under ParameterComparer(true).
        /// </summary>
        private ChangeList validationMethodToResult()
        {
            var originalCommand = new ChangeList(AppContext.GetProject());

            if (!parameters.SequenceEqual(AppContext.GetProject().Parameters, new ParameterComparer(true)))
            {
                originalCommand.AddChange(Literals.modifyParameters, AppContext.GetProject().Parameters, parameters);
            }

            return originalCommand;
        }

        /// <summary>
        /// Any exception from checks, evaluation or commit is shown to the user and reported as
        /// false, so callers keep the dialog open.
        /// </summary>
        private bool validateChange()
        {
            try
            {
                if (!errorOutInvalidValues())
                {
                    return false;
                }

                var result = validationMethodToResult();

                if (result.HasChanges())
                {
                    ActionLogger.Log(result);

                    // Evaluation runs on a copy first, so an expression that fails to evaluate
                    // throws here, before the real project has been changed.
                    var project = AppContext.GetProject().Copy();
                    project.Parameters = parameters;
                    Morph.Engine.Parameters.Evaluate(Morph.Engine.EvaluationContext.GlobalExpressionContext(project));

                    // Changed and removed parameters must be computed before the assignment below;
                    // afterwards both sides would be the same list and nothing would be found.
                    var changedParameters = CellFormatter.GetChanged(AppContext.GetProject().Parameters, parameters);
                    var removedParameters = CellFormatter.GetRemoved(AppContext.GetProject().Parameters, parameters);

                    // The project now holds the working list object itself, so a later
                    // confirmClose sees no changes and closes without prompting.
                    AppContext.GetProject().Parameters = parameters;

                    // Dependent transformations are invalidated by name for every removed and
                    // every changed parameter.
                    removedParameters.ForEach(p => Morph.Engine.ModelServices.InvalidateParameterDependentTransformations(AppContext.GetProject(), p.Name));
                    changedParameters.ForEach(p => Morph.Engine.ModelServices.InvalidateParameterDependentTransformations(AppContext.GetProject(), p.Name));

                    // Pending edits are committed before the undo step is pushed, so the undo step
                    // is recorded after them.
                    AppContext.GetMainModel().CommitPendingEdits();
                    AppContext.GetMainModel().PushUndo(new CommandAction(AppContext.GetMainModel(), result, null));
                    AppContext.GetMainWindow().RefreshView();
                    AppContext.GetMainModel().MarkModified();
                    AppContext.GetMainModel().Revalidate();

                    // A new run starts only when the project's AutoRun flag is set.
                    if (AppContext.GetProject().AutoRun)
                    {
                        ModelRunner.Run();
                    }
                }

                // Returns true both after a commit and when nothing changed.
                return true;
            }
            catch (Exception ex)
            {
                ShowError(ex, null);
                return false;
            }
        }

        /// <summary>
        /// With no changes the result is true and no prompt is shown. Otherwise the user's answer
        /// is returned, except that a true answer whose save fails becomes null, which keeps the
        /// window open.
        /// </summary>
        private bool? confirmClose()
        {
            bool? result = true;
            var changes = validationMethodToResult();
            if (changes.HasChanges())
            {
                result = DialogService.AskYesNoCancel(Literals.saveParameterChanges, this);
                if (result == true && !validateChange())
                {
                    result = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Restores this window's placement from the saved settings entry for the parameters
        /// dialog.
        /// </summary>
        private void persistLocationAndSize()
        {
            ConnectorBindingHelper.RestorePlacement(this, AppContext.GetSettings().ParametersDialogLocationAndSize, false);
        }

        /// <summary>
        /// Called from OnClosing only on the path that lets the window close, so a vetoed close
        /// saves no placement.
        /// </summary>
        private void saveLocationAndSize()
        {
            ConnectorBindingHelper.SavePlacement(this, AppContext.GetSettings().ParametersDialogLocationAndSize);
        }
    }
}
