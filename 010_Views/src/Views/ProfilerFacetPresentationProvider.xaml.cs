/*
 * A WPF facet editor for one column's profile. It has five checkboxes for cell categories:
 * numbers, text, booleans, nulls and errors. Numbers and text each also have a radio group that
 * picks a display mode, and progress bars show per-category counts. Data flows both ways:
 * OnViewUpdated copies the view's display data into the controls on the dispatcher, while the
 * checkbox and radio handlers read the controls back into a ProfilerFacetOptions and push it to
 * the view. After either direction, the status strip is refreshed from the view's selection and
 * change flags.
 */
namespace Views
{
    using Morph.CSContracts.Filters;
    using Morph.CSContracts.Facets;
    using Morph.FSContracts;
    using Morph.Wpf.Common.Utils;
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    internal sealed partial class CharPicker : FacetEditorBase
    {
        public CharPicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast throws InvalidCastException if the current view is not a ProfilerFacetView; a
        /// null view passes through as null.
        /// </summary>
        public ProfilerFacetView GetFacetView()
        {
            return (ProfilerFacetView)this.FacetView();
        }

        /// <summary>
        /// Loads the base editor, ensures a profiler view exists, then prepares and fills the
        /// controls; the radio group names must be set before any radio is checked.
        /// </summary>
        public async override Task LoadFacetAsync(string dataSource,
            int tableIndex,
            MetaColumn column,
            FacetViewBase view,
            FacetPresentationInfo facetInfo,
            DatasetFacetService facetService)
        {
            await base.LoadFacetAsync(dataSource,
                tableIndex,
                column,
                view,
                facetInfo,
                facetService);

            // A profiler view for the table is built only when the caller passed none;
            // CancellationToken.None means this creation cannot be cancelled.
            if (view == null)
            {
                var profilerView = await this.FacetService().CreateProfilerFacetViewAsync(tableIndex, CancellationToken.None);
                this.SetFacetView(profilerView);
            }

            // WPF makes same-named radio groups mutually exclusive across the whole visual root,
            // so a fresh Guid keeps two open editors from unchecking each other's radios.
            this.AssignUniquePanelGroupNames();
            // OnDataLoaded only queues the control refresh on the dispatcher, so the two calls
            // after it work on the current control state and run again when the queued work
            // finishes.
            this.OnDataLoaded();
            this.EnableInternalState();
            this.UpdateReturnValues();
        }

        public override void OnDataLoaded()
        {
            // The enable pass here runs before the queued refresh, so it reflects the checkboxes
            // as they are now.
            this.OnViewUpdated();
            this.EnableInternalState();
        }

        public override void OnViewUpdated()
        {
            // BeginInvoke returns at once and runs the body later on the UI thread, so callers
            // must not expect the controls to be filled when this method returns.
            this.Dispatcher.BeginInvoke(new Action(
                () => {
                    // Controls are left as they are while there is no view, the view is invalid,
                    // or it is mid-update; only the status strip is refreshed then.
                    if (this.FacetView() != null && this.FacetView().IsInvalid == false)
                    {
                        if (this.FacetView().IsUpdating == false)
                        {
                            var profilerState = this.GetFacetView().GetDisplayData();
                            var options = profilerState.Mode;

                            this.NumbersCheck.IsChecked = options.Numbers;
                            this.TextCheck.IsChecked = options.Text;
                            this.BooleansCheck.IsChecked = options.Booleans;
                            this.NullsCheck.IsChecked = options.Nulls;
                            this.ErrorsCheck.IsChecked = options.Errors;
                            // Runs after the five checkboxes are set so each radio group's enabled
                            // state matches the new checkbox values.
                            this.EnableInternalState();

                            this.NumbersDisplayModeControl(options.NumbersMode);
                            this.TextDisplayModeControl(options.TextMode);

                            // Each of the eleven categories here has a bar in
                            // RowControlFromCategory, so none of these calls gets a null control.
                            this.ConfigureRowControl(profilerState, CellCategory.Text);
                            this.ConfigureRowControl(profilerState, CellCategory.Numeric);
                            this.ConfigureRowControl(profilerState, CellCategory.NumericParsedFromText);
                            this.ConfigureRowControl(profilerState, CellCategory.DateTimeParsedFromText);
                            this.ConfigureRowControl(profilerState, CellCategory.TimespanParsedFromText);
                            this.ConfigureRowControl(profilerState, CellCategory.Logical);
                            this.ConfigureRowControl(profilerState, CellCategory.LogicalParsedFromText);
                            this.ConfigureRowControl(profilerState, CellCategory.Empty);
                            this.ConfigureRowControl(profilerState, CellCategory.Null);
                            this.ConfigureRowControl(profilerState, CellCategory.EmptyParsedFromText);
                            this.ConfigureRowControl(profilerState, CellCategory.Errors);
                        }
                    }

                    // Placed outside both checks so the status strip is refreshed even when the
                    // view was missing, invalid or updating.
                    this.UpdateReturnValues();
                }));
        }

        public override void ResetSelection()
        {
            // Sets all five checkboxes off and each radio group back to its first option, then
            // pushes that state to the view before refreshing the status.
            base.ResetSelection();
            this.SetNumbersOption(false);
            this.SetTextOption(false);
            this.SetBooleanOption(false);
            this.SetNulledOption(false);
            this.SetErrorOption(false);
            this.NumbersDisplayModeControl(ProfilerFacetOptions.NumberCategory.Numeric);
            this.TextDisplayModeControl(ProfilerFacetOptions.TextCategory.Text);
            this.EnableInternalState();
            this.UpdateInternalState();
            this.UpdateReturnValues();
        }

        public override bool SupportsSelection => true;

        #region View Control Event Handlers

        /// <summary>
        /// Order matters: enabling first keeps the radio groups in line with the checkbox, the view
        /// must get the new options before UpdateReturnValues reads its selection and change flags,
        /// and the event is raised last.
        /// </summary>
        private void MainCheckBoxesChanged(object sender, RoutedEventArgs e)
        {
            this.EnableInternalState();
            this.UpdateInternalState();
            this.UpdateReturnValues();
            this.RaiseFacetSelectionRequired(EventArgs.Empty);
        }

        /// <summary>
        /// Same sequence as MainCheckBoxesChanged, so a mode change reaches the view before the
        /// status refresh and the event.
        /// </summary>
        private void RadioButtonChanged(object sender, RoutedEventArgs e)
        {
            this.EnableInternalState();
            this.UpdateInternalState();
            this.UpdateReturnValues();
            this.RaiseFacetSelectionRequired(EventArgs.Empty);
        }

        /// <summary>
        /// Builds a full options snapshot from the current control state using the getter overloads
        /// and hands it to the view; it reads every control, not just the one that changed.
        /// </summary>
        private void UpdateInternalState()
        {
            var newState = new ProfilerFacetOptions()
            {
                Numbers = this.ShowNumbersOption(),
                Text = this.ShowTextOption(),
                Booleans = this.ShowBooleanOption(),
                Errors = this.ShowErrorOption(),
                Nulls = this.ShowNulledOption(),
                NumbersMode = this.NumbersDisplayModeControl(),
                TextMode = this.TextDisplayModeControl()
            };

            this.GetFacetView().SetSelectionState(newState);
        }

        private void AssignUniquePanelGroupNames()
        {
            // One Guid serves both groups, which stay apart only through their PanelA_ and PanelB_
            // prefixes.
            Guid groupUid = Guid.NewGuid();

            string numbersGroupName = string.Format($"PanelA_{groupUid}");
            this.NumberRadioZero.GroupName = numbersGroupName;
            this.NumberRadioOne.GroupName = numbersGroupName;
            this.NumberRadioTwo.GroupName = numbersGroupName;
            this.NumberRadioFive.GroupName = numbersGroupName;
            this.NumberRadioSix.GroupName = numbersGroupName;

            string textGroupName = string.Format($"PanelB_{groupUid}");
            this.TextRadioZero.GroupName = textGroupName;
            this.TextRadioOne.GroupName = textGroupName;
            this.TextRadioTwo.GroupName = textGroupName;
        }

        /// <summary>
        /// With a view, the checkboxes are enabled and each radio group follows its checkbox; for
        /// example, an unchecked Numbers box disables all five number radios. Without a view, all
        /// thirteen controls are disabled.
        /// </summary>
        private void EnableInternalState()
        {
            if (this.FacetView() != null)
            {
                WpfUtil.EnableControls(true, this.NumbersCheck, this.TextCheck,
                    this.BooleansCheck, this.NullsCheck, this.ErrorsCheck);

                WpfUtil.EnableControls(this.ShowNumbersOption(), this.NumberRadioZero,
                    this.NumberRadioOne, this.NumberRadioTwo,
                    this.NumberRadioFive, this.NumberRadioSix);

                WpfUtil.EnableControls(this.ShowTextOption(), this.TextRadioZero,
                    this.TextRadioOne, this.TextRadioTwo);
            }
            else
            {
                WpfUtil.EnableControls(false, this.NumbersCheck, this.TextCheck,
                    this.BooleansCheck, this.NullsCheck, this.ErrorsCheck,
                    this.NumberRadioZero, this.NumberRadioOne, this.NumberRadioTwo,
                    this.NumberRadioFive, this.NumberRadioSix,
                    this.TextRadioZero, this.TextRadioTwo, this.TextRadioOne);
            }
        }

        /// <summary>
        /// IsChecked is a bool?, and .Value throws InvalidOperationException if the box is ever
        /// indeterminate (null). The other Show* getters rely on the same rule.
        /// </summary>
        private bool ShowNumbersOption()
        {
            return this.NumbersCheck.IsChecked.Value;
        }

        private void SetNumbersOption(bool value)
        {
            this.NumbersCheck.IsChecked = value;
        }

        private bool ShowTextOption()
        {
            return this.TextCheck.IsChecked.Value;
        }

        private void SetTextOption(bool value)
        {
            this.TextCheck.IsChecked = value;
        }

        private bool ShowBooleanOption()
        {
            return this.BooleansCheck.IsChecked.Value;
        }

        private void SetBooleanOption(bool value)
        {
            this.BooleansCheck.IsChecked = value;
        }

        private bool ShowErrorOption()
        {
            return this.ErrorsCheck.IsChecked.Value;
        }

        private void SetErrorOption(bool value)
        {
            this.ErrorsCheck.IsChecked = value;
        }

        private bool ShowNulledOption()
        {
            return this.NullsCheck.IsChecked.Value;
        }

        private void SetNulledOption(bool value)
        {
            this.NullsCheck.IsChecked = value;
        }

        /// <summary>
        /// Radios are tested in a fixed order and the first checked one wins; with none checked,
        /// the result is Numeric.
        /// </summary>
        private ProfilerFacetOptions.NumberCategory NumbersDisplayModeControl()
        {
            if (this.NumberRadioZero.IsChecked.Value)
            {
                return ProfilerFacetOptions.NumberCategory.Numeric;
            }
            else if (this.NumberRadioOne.IsChecked.Value)
            {
                return ProfilerFacetOptions.NumberCategory.NumericParsedFromText;
            }
            else if (this.NumberRadioTwo.IsChecked.Value)
            {
                return ProfilerFacetOptions.NumberCategory.DateTimeParsedFromText;
            }
            else if (this.NumberRadioFive.IsChecked.Value)
            {
                return ProfilerFacetOptions.NumberCategory.TimespanParsedFromText;
            }
            else if (this.NumberRadioSix.IsChecked.Value)
            {
                return ProfilerFacetOptions.NumberCategory.LogicalParsedFromText;
            }
            // default
            return ProfilerFacetOptions.NumberCategory.Numeric;
        }

        /// <summary>
        /// Checking one radio unchecks the rest of its group through the shared GroupName. Values
        /// not matched by any case fall back to the first radio, as the getter does.
        /// </summary>
        private void NumbersDisplayModeControl(ProfilerFacetOptions.NumberCategory option)
        {
            switch (option)
            {
                case ProfilerFacetOptions.NumberCategory.Numeric:
                    this.NumberRadioZero.IsChecked = true;
                    break;
                case ProfilerFacetOptions.NumberCategory.NumericParsedFromText:
                    this.NumberRadioOne.IsChecked = true;
                    break;
                case ProfilerFacetOptions.NumberCategory.DateTimeParsedFromText:
                    this.NumberRadioTwo.IsChecked = true;
                    break;
                case ProfilerFacetOptions.NumberCategory.TimespanParsedFromText:
                    this.NumberRadioFive.IsChecked = true;
                    break;
                case ProfilerFacetOptions.NumberCategory.LogicalParsedFromText:
                    this.NumberRadioSix.IsChecked = true;
                    break;
                default:
                    // default
                    this.NumberRadioZero.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Radio Two maps to TextAsNumber and radio One to TextAsDate, so the radio names do not
        /// follow the enum order. The setter below uses the same pairing.
        /// </summary>
        private ProfilerFacetOptions.TextCategory TextDisplayModeControl()
        {
            if (this.TextRadioZero.IsChecked.Value)
            {
                return ProfilerFacetOptions.TextCategory.Text;
            }

            else if (this.TextRadioTwo.IsChecked.Value)
            {
                return ProfilerFacetOptions.TextCategory.TextAsNumber;
            }
            else if (this.TextRadioOne.IsChecked.Value)
            {
                return ProfilerFacetOptions.TextCategory.TextAsDate;
            }

            // default
            return ProfilerFacetOptions.TextCategory.Text;
        }

        private void TextDisplayModeControl(ProfilerFacetOptions.TextCategory option)
        {
            switch (option)
            {
                case ProfilerFacetOptions.TextCategory.Text:
                    this.TextRadioZero.IsChecked = true;
                    break;
                case ProfilerFacetOptions.TextCategory.TextAsNumber:
                    this.TextRadioTwo.IsChecked = true;
                    break;
                case ProfilerFacetOptions.TextCategory.TextAsDate:
                    this.TextRadioOne.IsChecked = true;
                    break;
                default:
                    // default
                    this.TextRadioZero.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// The bar value is the share of the unfiltered column, in percent. For example, 25
        /// matching cells out of 200 give 12.5. A zero-length column gives 0 rather than dividing
        /// by zero, and the label shows the raw count.
        /// </summary>
        private void ConfigureRowControl(ProfilerFacetState profilerState, CellCategory category)
        {
            var control = this.RowControlFromCategory(category);
            var cellStatistic = profilerState.GetPair(category);

            double percent = (this.FacetView().UnfilteredColumnLength > 0) ?
                (((double)cellStatistic.Current / (double)this.FacetView().UnfilteredColumnLength) * 100) : 0d;

            control.Value = percent;
            control.Text = cellStatistic.Current.ToString();
        }

        /// <summary>
        /// Bar names do not follow category order. Any category not listed returns null, which
        /// ConfigureRowControl would then dereference.
        /// </summary>
        private ProgressIndicator RowControlFromCategory(CellCategory category)
        {
            switch (category)
            {
                case CellCategory.Text:
                    return this.Category3Bar;
                case CellCategory.Logical:
                    return this.Category2Bar;
                case CellCategory.LogicalParsedFromText:
                    return this.Category12Bar;
                case CellCategory.Numeric:
                    return this.Category6Bar;
                case CellCategory.NumericParsedFromText:
                    return this.Category7Bar;
                case CellCategory.DateTimeParsedFromText:
                    return this.Category8Bar;
                case CellCategory.TimespanParsedFromText:
                    return this.Category11Bar;
                case CellCategory.Empty:
                    return this.Category4Bar;
                case CellCategory.EmptyParsedFromText:
                    return this.Category5Bar;
                case CellCategory.Errors:
                    return this.Category1Bar;
                case CellCategory.Null:
                    return this.Category0Bar;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The three Status handlers forward the strip's apply, reset and close requests unchanged
        /// as this editor's own events.
        /// </summary>
        private void StatusApplyRequested(object sender, EventArgs e)
        {
            this.RaiseApplyRequested(e);
        }

        private void StatusResetRequested(object sender, EventArgs e)
        {
            this.RaiseResetRequested(e);
        }

        private void StatusCloseRequested(object sender, EventArgs e)
        {
            this.RaiseCloseRequested(e);
        }

        #endregion View Control Event Handlers

        #region FacetProvider - Public Functions

        /// <summary>
        /// Both flags come from the view and are false while no view is set.
        /// </summary>
        public override bool HasSelection => this.GetFacetView()?.HasSelection ?? false;

        public override bool HasChanges => this.GetFacetView()?.HasChanges ?? false;

        /// <summary>
        /// With a view selection and, say, Numbers and Text checked, this returns "2 on"; without a
        /// selection it returns "Nothing".
        /// </summary>
        public override string GetStatusText()
        {
            if (this.HasSelection)
            {
                return $"{this.HowManyModesOperational()} on";
            }
            return "Nothing";
        }

        /// <summary>
        /// Unlike GetStatusText, this always sends the "N on" form, even when there is no
        /// selection, for example "0 on".
        /// </summary>
        private void UpdateReturnValues()
        {
            this.Status.UpdateTransmittableState(
                this.HasSelection,
                this.HasChanges,
                $"{this.HowManyModesOperational()} on",
                null);
        }

        #endregion FacetProvider - Public Functions

        /// <summary>
        /// How many display modes are on, to facilitate the 
        /// descriptive text.
        /// </summary>
        private int HowManyModesOperational()
        {
            // Counts only the five checkboxes, so the result is 0 to 5; radio modes never add to
            // it.
            int result = 0;

            if (this.ShowNumbersOption()) result++;
            if (this.ShowTextOption()) result++;
            if (this.ShowBooleanOption()) result++;
            if (this.ShowNulledOption()) result++;
            if (this.ShowErrorOption()) result++;

            return result;
        }
    }
}
