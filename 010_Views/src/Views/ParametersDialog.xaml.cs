/*
 * Runs a modal dialog that edits a working copy of the project's parameter list and commits it
 * back only on request. Loading clones the current project's parameters into a private collection
 * bound to the list. Each add, delete, note or row change recomputes the differences against the
 * project, which enable OK and Apply. Committing validates every parameter, evaluates a project
 * copy with the new list, swaps the list into the project, invalidates transformations tied to
 * added or deleted names, records an undo command and raises a static notification. Closing with
 * pending differences asks the user first, and window placement is restored on construction and
 * saved on close.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Views
{
    /// <summary>
    /// Interaction logic for ParametersDialog.xaml
    /// </summary>
    internal sealed partial class ParametersDialog : DialogWindowBase
    {
        /// <summary>
        /// Working clone bound as the list's ItemsSource; edits change only this collection until
        /// ApplyChanges assigns it to the project.
        /// </summary>
        private ParameterCollection parameters;

        /// <summary>
        /// Static, so one set of subscribers is shared by every dialog instance; it is changed only
        /// through AddParametersChanged and RemoveParametersChanged.
        /// </summary>
        private static EventHandler parametersChanged;

        #region Construction

        public ParametersDialog()
        {
            InitializeComponent();

            this.Loaded += new System.Windows.RoutedEventHandler(OnDialogLoaded);
            // Placement is restored before the window is shown, so it opens at the saved location
            // and size.
            RestorePlacement();

            // Rows exist only once the generator has produced containers, so each row is set up
            // here rather than when the items are assigned; FindParameterRow would otherwise find
            // no row.
            parametersList.ItemContainerGenerator.StatusChanged += new System.EventHandler((sender, args)=>
            {
                if (parametersList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                {
                    foreach (Parameter p in parametersList.Items)
                    {
                        InitializeParameterRow(p);
                    }
                }
            });

            ((INotifyCollectionChanged)parametersList.Items).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnItemsCollectionChanged);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Manual keeps the window from resizing itself to its content, so the grip and the
            // restored size stay in effect.
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // A null result means keep the dialog open; true or false let it close.
                var dialogResult = ConfirmClose();
                if (!dialogResult.HasValue)
                {
                    e.Cancel = true;
                }
                else
                {
                    // Placement is saved only when the close actually goes ahead.
                    SavePlacement();
                    base.OnClosing(e);
                }
            }
            catch (Exception ex)
            {
                // Errors are reported here rather than propagated out of the closing handler.
                ReportError(ex, null);
            }
        }

        #endregion

        #region Event Handling

        private void OnDialogLoaded(object sender, EventArgs e)
        {
            try
            {
                WpfUtil.RemoveWindowMinimizeButton(this);
                this.LoadStyles<Button>(ResourceStrings.Lookup(1419669679), new string[] { ResourceStrings.Lookup(1419722373) });
                // Parameters are loaded after the window is loaded, so the list and panels
                // referenced by UpdateControls exist.
                LoadParameters();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only additions and removals change the count, which drives the empty panel and the
            // reorder button.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add
                || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                UpdateControls();
            }
        }

        #endregion

        #region Implementation

        private void LoadParameters()
        {
            // Cloning keeps the project's own list untouched; Revert calls this again to throw
            // away all edits.
            this.parameters = AppServices.GetDefault().Parameters.Clone();
            this.parametersList.ItemsSource = this.parameters;
            UpdateControls();
        }

        private void UpdateControls()
        {
            // The empty panel shows only when there are no parameters and the toolbar only when
            // there is at least one.
            WpfUtil.SetVisibility(!parameters.Any(), EmptyPanel);
            WpfUtil.SetVisibility(parameters.Any(), ParameterToolbarPanel);

            PropertyChangeList cl = GetChanges();
            // OK and Apply are enabled from the change list built by GetChanges, so they stay
            // disabled while the working list matches the project.
            okButton.IsEnabled = cl.agl();
            applyButton.IsEnabled = okButton.IsEnabled;
            // Reordering needs at least two parameters.
            reorderButton.IsEnabled = parameters.Count() > 1;            
        }

        private void InitializeParameterRow(Parameter parameter)
        {
            ParameterRow container = FindParameterRow(parameter);
            // The row receives every other parameter but itself; with A, B and C, the row for B
            // gets A and C.
            container.qqj(this.parameters.Except(new Parameter[] { parameter }));
        }

        private void OnNameTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                UpdateControls();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnParameterRowChanged(object sender, EventArgs e)
        {
            try
            {
                this.UpdateControls();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnNameKeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits like OK and closes only when the commit succeeds.
            if (e.Key == Key.Return)
            {
                if (ApplyChanges())
                {
                    this.DialogResult = true;
                }
            }
        }

        private void OnAddParameterClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Parameter parameter = new Parameter();
                // The new parameter starts unnamed and is highlighted for the user; an empty name
                // would fail ValidateInput on commit.
                parameters.Add(parameter);
                this.UpdateControls();
                ItemHighlighter.Highlight(parametersList, parameter, ResourceStrings.Lookup(1419659068));
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnDeleteParameterClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ImageButton imageButton = (ImageButton)sender;
                // Each row's delete button carries its parameter in Tag.
                parameters.Remove((Parameter)imageButton.Tag);
                this.UpdateControls();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnEditNoteClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ImageButton button = (ImageButton)sender;
                Parameter parameter = (Parameter)button.Tag;
                string note = parameter.Note;
                // The note is limited to 1000 characters and stored trimmed only when the input
                // dialog returns true.
                if (TextInputDialog.ShowTextInput(ref note, ResourceStrings.Lookup(1419669030), 1000, false, true, null, this))
                {
                    parameter.Note = note.Trim();
                    UpdateControls();
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnReorderClick(object sender, RoutedEventArgs e)
        {
            ReorderDialog<Parameter>.ShowReorderDialog(parameters, ResourceStrings.Lookup(1419670717), null, ResourceStrings.Lookup(1419722388), this);
        }

        private void OnRevertClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reloading from the project discards every edit made since the last load.
                this.LoadParameters();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            if (this.ApplyChanges())
            {
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Validates the user input values, and gives the user
        /// appropriate feedback if the validation fails.
        /// </summary>
        private bool ValidateInput()
        {
            foreach (Parameter parameter in parameters)
            {
                // Names that are null, empty or only whitespace are rejected; the row is
                // highlighted and the loop stops at the first failure.
                if (parameter.Name == null || parameter.Name.Trim().Length == 0)
                {
                    ItemHighlighter.Highlight(parametersList, parameter, ResourceStrings.Lookup(1419659068));
                    MessageService.ShowError(ResourceStrings.Lookup(1419667524), this);
                    return false;
                }

                if (!ValidationUtil.IsValidParameterName(parameter.Name))
                {
                    ItemHighlighter.Highlight(parametersList, parameter, ResourceStrings.Lookup(1419659068));
                    MessageService.ShowError(ResourceStrings.Lookup(1419721524), this);
                    return false;
                }

                // Each row runs its own checks and shows its own feedback, so no message is shown
                // here.
                if (!FindParameterRow(parameter).qqk())
                {
                    return false;
                }
            }            

            // Runs after every parameter passed its own checks; the lookup lets the helper find
            // the text box for a given name.
            if (!ValidationHelper.ValidateAll(parameters.Names, (name) =>
            {
                return FindNameTextBox(name);
            },
            ResourceStrings.Lookup(1419657212), null))
            {
                return false;
            }
            
            return true;
        }

        private TextBox FindNameTextBox(string name)
        {
            // Matches the trimmed name case-sensitively; First throws if no parameter matches.
            // Names are non-null here because ValidateInput has already checked them.
            Parameter parameter = parameters.First(p =>
            {
                return string.Compare(p.Name.Trim(), name, false) == 0;
            });

            var cl = WpfUtil.FindItemControl<TextBox>(parametersList, parameter, ResourceStrings.Lookup(1419659068), false);
            return cl;
        }

        private ParameterRow FindParameterRow(Parameter parameter)
        {
            var cl = WpfUtil.FindItemControl<ParameterRow>(parametersList, parameter, ResourceStrings.Lookup(1419657159), true);
            return cl;
        }

        private PropertyChangeList GetChanges()
        {
            PropertyChangeList result = new PropertyChangeList(AppServices.GetDefault());
            // SequenceEqual compares position by position, so reordering alone counts as a change;
            // with no difference the returned list is empty.
            if (!parameters.SequenceEqual(AppServices.GetDefault().Parameters, new ParameterComparer(true)))
            {
                result.agj(ResourceStrings.Lookup(1419642940), AppServices.GetDefault().Parameters, parameters);
            }
            return result;
        }

        private bool ApplyChanges()
        {
            try
            {
                // Nothing is changed in the project unless every check passes.
                if (!this.ValidateInput())
                {
                    return false;
                }

                var changeSet = GetChanges();
                // With no differences nothing is written, but true is still returned so OK and
                // Enter close the dialog.
                if (changeSet.agl())
                {
                    ErrorReporter.eql(changeSet);

                    // Evaluate a copy with the new parameters
                    Project copyProject = AppServices.GetDefault().Copy();
                    copyProject.Parameters = parameters;
                    Morph.Engine.Parameters.Evaluate(Morph.Engine.EvaluationContext.GlobalExpressionContext(copyProject));

                    // Added and deleted parameters must be computed before the assignment below;
                    // afterwards both sides are the same collection and no difference remains.
                    var deletedParameters = ClipboardHelper.cqz(AppServices.GetDefault().Parameters, parameters);
                    var addedParameters = ClipboardHelper.cra(AppServices.GetDefault().Parameters, parameters);

                    // The working collection itself becomes the project's list, so a later
                    // GetChanges compares it with itself and finds no change.
                    AppServices.GetDefault().Parameters = parameters;

                    // Transformations depending on a name are invalidated when a parameter with
                    // that name is added or deleted.
                    addedParameters.ForEach(p => Morph.Engine.ModelServices.InvalidateParameterDependentTransformations(AppServices.GetDefault(), p.Name));

                    deletedParameters.ForEach(p => Morph.Engine.ModelServices.InvalidateParameterDependentTransformations(AppServices.GetDefault(), p.Name));

                    AppServices.gqg().kas();
                    // The change set is wrapped in a ChartUndoCommand and passed to the object
                    // returned by gqg.
                    AppServices.gqg().kar(new ChartUndoCommand(AppServices.gqg(), changeSet, null));
                    AppServices.gqg().kbc();                    
                    AppServices.gqg().kbe();

                    // Subscribers are told only after the project holds the new list; auto-run
                    // starts only if the project has it enabled.
                    OnParametersChanged(this, EventArgs.Empty);
                    if (AppServices.GetDefault().AutoRun)
                    {
                        AutoRunService.fdx();
                    }
                }                                
                return true;
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
                return false;
            }
        }

        private bool? ConfirmClose()
        {
            // With no pending differences the dialog closes without asking.
            bool? result = true;

            var cl = GetChanges();
            if (cl.agl())
            {
                // True means apply and close, false means close and discard the edits.
                result = MessageService.dxt(ResourceStrings.Lookup(1419722419), this);

                if ((result == true) && !ApplyChanges())
                {
                    // A failed apply turns the answer into null, which cancels the close and keeps
                    // the edits.
                    result = null;
                }
            }

            return result;
        }
        private void RestorePlacement()
        {
            WindowPlacement.epl(this, AppServices.gpc().ParametersDialogLocationAndSize, false);
        }

        private void SavePlacement()
        {
            WindowPlacement.epn(this, AppServices.gpc().ParametersDialogLocationAndSize);
        }

        #endregion

        /// <summary>
        /// Hides Window.ShowDialog; returns true only when DialogResult is true, which OK and Enter
        /// set after a successful apply. False or null give false.
        /// </summary>
        public static new bool ShowDialog()
        {
            bool cl = true;
            ParametersDialog pd = new ParametersDialog();
            return ((Window)pd).ShowDialog() == cl;
        }

        public static void AddParametersChanged(EventHandler handler)
        {
            // Lock-free add: if another thread replaced the field between the read and
            // CompareExchange, the loop retries with the newer value.
            EventHandler eh = parametersChanged;
            EventHandler eh2;
            do
            {
                eh2 = eh;
                EventHandler eh3 = (EventHandler)Delegate.Combine(eh2, handler);
                eh = System.Threading.Interlocked.CompareExchange(ref parametersChanged, eh3, eh2);
            }
            while (eh != eh2);
        }
        public static void RemoveParametersChanged(EventHandler handler)
        {
            // Same retry loop as AddParametersChanged, using Delegate.Remove.
            EventHandler eh = parametersChanged;
            EventHandler eh2;
            do
            {
                eh2 = eh;
                EventHandler eh3 = (EventHandler)Delegate.Remove(eh2, handler);
                eh = System.Threading.Interlocked.CompareExchange(ref parametersChanged, eh3, eh2);
            }
            while (eh != eh2);
        }
        protected static void OnParametersChanged(object sender, EventArgs e)
        {
            // Invokes all current subscribers with the given sender.
            if (parametersChanged != null)
                parametersChanged(sender, e);
        }
    }
}
