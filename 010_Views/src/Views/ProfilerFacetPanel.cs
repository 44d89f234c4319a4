/*
 * Shows, for one column, how many cells fall into each value category (numbers and their kinds,
 * text and its kinds, booleans, nulls, errors) as bar meters, and lets the user pick categories
 * with five toggles and two radio groups. BindAsync binds the base, creates a profiler facet view
 * when none is given, gives the radio groups unique names and queues a display refresh. Each user
 * click turns all seven controls into a ProfilerFacetOptions and sends it to the view.
 * ApplyDisplayData reads the view's state back and rewrites the controls and meters. The footer
 * and title report how many toggles are checked.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.CSContracts.Facets;
using Morph.CSContracts.Filters;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// ProfilerFacetPanel.xaml の相互作用ロジック
    /// </summary>
    internal sealed partial class ProfilerFacetPanel : FacetColumnControl
    {
        public ProfilerFacetPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides the base accessor with a cast, so a bound view of another type throws
        /// InvalidCastException here; a null base view comes back as null.
        /// </summary>
        public new ProfilerFacetView GetFacetView()
        {
            return (ProfilerFacetView)base.GetFacetView();
        }

        //--------------------------------
        // load
        //--------------------------------

        public async override Task BindAsync(string name,
            int columnIndex,
            MetaColumn column,
            FacetViewBase facetView,
            FacetPresentationInfo presentation,
            DatasetFacetService datasetService)
        {
            // The base binding runs before anything below reads the facet view or the dataset
            // service.
            await base.BindAsync(name, columnIndex, column, facetView, presentation, datasetService);

            if (facetView == null)
            {
                // With no view bound yet, this disables every toggle and radio, so nothing can be
                // clicked while the view is created asynchronously.
                UpdateControlStates();

                // CancellationToken.None means this creation cannot be cancelled once started.
                var view = await GetDatasetService().CreateProfilerFacetViewAsync(columnIndex, CancellationToken.None);
                SetFacetView(view);
            }

            // Runs on every bind, including when a view was passed in.
            AssignGroupNames();
            Apply();

            UpdateControlStates();
            UpdateFooter();
        }

        //--------------------------------

        public override void Apply()
        {
            Refresh();
            UpdateControlStates();
        }

        public override void Refresh()
        {
            // BeginInvoke queues ApplyDisplayData on the UI thread and returns at once, so the
            // UpdateControlStates call in Apply runs before the refresh; ApplyDisplayData calls
            // UpdateControlStates again once it has set the controls.
            Dispatcher.BeginInvoke(new Action(ApplyDisplayData));
        }

        public override void OnActivated()
        {
            base.OnActivated();

            // Activation clears every toggle and sets both modes to All, then PushSelectionState
            // sends that cleared state to the view.
            SetNumbersChecked(false);
            SetTextChecked(false);
            SetBooleansChecked(false);
            SetNullsChecked(false);
            SetErrorsChecked(false);
            SetNumbersMode(ProfilerFacetOptions.NumberCategory.All);
            SetTextMode(ProfilerFacetOptions.TextCategory.All);

            UpdateControlStates();
            PushSelectionState();
            UpdateFooter();
        }

        /// <summary>
        /// A profiler filter can always be turned into an action.
        /// </summary>
        public override bool CanApply() => true;

        //--------------------------------

        private void Toggle_Click(object sender, RoutedEventArgs e)
        {
            UpdateControlStates();
            PushSelectionState();

            UpdateFooter();

            OnCollapsed(EventArgs.Empty);
        }

        private void ModeRadio_Checked(object sender, RoutedEventArgs e)
        {
            UpdateControlStates();
            PushSelectionState();

            UpdateFooter();

            OnCollapsed(EventArgs.Empty);
        }

        /// <summary>
        /// Builds a full snapshot of all seven controls on every call, so the view always gets the
        /// complete selection, never only the control that changed.
        /// </summary>
        private void PushSelectionState()
        {
            var state = new ProfilerFacetOptions
            {
                Numbers = IsNumbersChecked(),
                Text = IsTextChecked(),
                Booleans = IsBooleansChecked(),
                Errors = IsErrorsChecked(),
                Nulls = IsNullsChecked(),
                NumbersMode = GetNumbersMode(),
                TextMode = GetTextMode()
            };

            GetFacetView().SetSelectionState(state);
        }

        //--------------------------------

        private void AssignGroupNames()
        {
            // One GUID serves both groups, and the two different prefixes keep the number radios
            // and the text radios in separate groups. The GUID makes the names unique to this
            // instance, so WPF does not make these radios exclusive with those of another panel in
            // the same window.
            var id = Guid.NewGuid();

            var groupName = $"{ResourceStrings.ResolveString(548505553)}{id}";

            NumbersZeroRadio.GroupName = groupName;
            NumbersOneRadio.GroupName = groupName;
            NumbersTwoRadio.GroupName = groupName;
            NumbersFiveRadio.GroupName = groupName;
            NumbersSixRadio.GroupName = groupName;

            var groupName2 = $"{ResourceStrings.ResolveString(548505538)}{id}";

            TextZeroRadio.GroupName = groupName2;
            TextTwoRadio.GroupName = groupName2;
            TextOneRadio.GroupName = groupName2;
        }

        //--------------------------------

        private void UpdateControlStates()
        {
            // With no view, all thirteen controls are disabled. Otherwise the toggles are enabled
            // and each radio group follows its toggle. For example, Numbers checked and Text
            // unchecked enables the five number radios and disables the three text radios.
            if (base.GetFacetView() == null)
            {
                WpfUtil.EnableControls(false, NumbersToggle, TextToggle, BooleansToggle, NullsToggle, ErrorsToggle,
                    NumbersZeroRadio, NumbersOneRadio, NumbersTwoRadio, NumbersFiveRadio, NumbersSixRadio,
                    TextZeroRadio, TextTwoRadio, TextOneRadio);
                return;
            }

            WpfUtil.EnableControls(true, NumbersToggle, TextToggle, BooleansToggle, NullsToggle, ErrorsToggle);

            WpfUtil.EnableControls(IsNumbersChecked(), NumbersZeroRadio, NumbersOneRadio, NumbersTwoRadio, NumbersFiveRadio, NumbersSixRadio);
            WpfUtil.EnableControls(IsTextChecked(), TextZeroRadio, TextTwoRadio, TextOneRadio);
        }

        //--------------------------------

        private bool IsNumbersChecked()
        {
            // Reads Nullable.Value, so the toggle must never be in the indeterminate state; a null
            // IsChecked throws InvalidOperationException. The same holds for the other Is…Checked
            // and Get…Mode readers.
            return NumbersToggle.IsChecked.Value;
        }

        private void SetNumbersChecked(bool test)
        {
            NumbersToggle.IsChecked = test;
        }

        private bool IsTextChecked()
        {
            return TextToggle.IsChecked.Value;
        }

        private void SetTextChecked(bool test)
        {
            TextToggle.IsChecked = test;
        }

        private bool IsBooleansChecked()
        {
            return BooleansToggle.IsChecked.Value;
        }

        private void SetBooleansChecked(bool test)
        {
            BooleansToggle.IsChecked = test;
        }
        private bool IsErrorsChecked()
        {
            return ErrorsToggle.IsChecked.Value;
        }

        private void SetErrorsChecked(bool test)
        {
            ErrorsToggle.IsChecked = test;
        }

        private bool IsNullsChecked()
        {
            return NullsToggle.IsChecked.Value;
        }

        private void SetNullsChecked(bool test)
        {
            NullsToggle.IsChecked = test;
        }

        /// <summary>
        /// Checks the radios in a fixed order and the first checked one wins: Zero→All,
        /// One→Integer, Two→NonInteger, Five→Date, Six→DateWithTime. If no radio is checked it
        /// falls back to All.
        /// </summary>
        private ProfilerFacetOptions.NumberCategory GetNumbersMode()
        {
            if (NumbersZeroRadio.IsChecked.Value)
            {
                return ProfilerFacetOptions.NumberCategory.All;
            }

            if (NumbersOneRadio.IsChecked.Value)
            {
                return ProfilerFacetOptions.NumberCategory.Integer;
            }

            if (NumbersTwoRadio.IsChecked.Value)
            {
                return ProfilerFacetOptions.NumberCategory.NonInteger;
            }

            if (NumbersFiveRadio.IsChecked.Value)
            {
                return ProfilerFacetOptions.NumberCategory.Date;
            }

            if (NumbersSixRadio.IsChecked.Value)
            {
                return ProfilerFacetOptions.NumberCategory.DateWithTime;
            }

            return ProfilerFacetOptions.NumberCategory.All;
        }

        /// <summary>
        /// The inverse of GetNumbersMode. All and any value not listed check the Zero radio. Only
        /// one radio is set here; the shared group name clears the others.
        /// </summary>
        private void SetNumbersMode(ProfilerFacetOptions.NumberCategory test)
        {
            switch (test)
            {
                case ProfilerFacetOptions.NumberCategory.Integer:
                    NumbersOneRadio.IsChecked = true;
                    break;
                case ProfilerFacetOptions.NumberCategory.NonInteger:
                    NumbersTwoRadio.IsChecked = true;
                    break;
                case ProfilerFacetOptions.NumberCategory.Date:
                    NumbersFiveRadio.IsChecked = true;
                    break;
                case ProfilerFacetOptions.NumberCategory.DateWithTime:
                    NumbersSixRadio.IsChecked = true;
                    break;
                default:
                    NumbersZeroRadio.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Zero→All, Two→NonEmpty, One→Empty, checked in that order, with All when none is checked.
        /// </summary>
        private ProfilerFacetOptions.TextCategory GetTextMode()
        {
            if (TextZeroRadio.IsChecked.Value)
            {
                return ProfilerFacetOptions.TextCategory.All;
            }

            if (TextTwoRadio.IsChecked.Value)
            {
                return ProfilerFacetOptions.TextCategory.NonEmpty;
            }

            if (TextOneRadio.IsChecked.Value)
            {
                return ProfilerFacetOptions.TextCategory.Empty;
            }

            return ProfilerFacetOptions.TextCategory.All;
        }

        /// <summary>
        /// All and any value not listed check the Zero radio.
        /// </summary>
        private void SetTextMode(ProfilerFacetOptions.TextCategory test)
        {
            switch (test)
            {
                case ProfilerFacetOptions.TextCategory.Empty:
                    TextOneRadio.IsChecked = true;
                    break;
                case ProfilerFacetOptions.TextCategory.NonEmpty:
                    TextTwoRadio.IsChecked = true;
                    break;
                default:
                    TextZeroRadio.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// The bar shows the category's current count as a percentage of the unfiltered column
        /// length, and the label shows the raw count. For example, a current count of 25 in a
        /// column of 200 gives 12.5.
        /// </summary>
        private void UpdateCategoryMeter(ProfilerFacetState state, CellCategory category)
        {
            BarIndicator control = GetCategoryMeter(category);
            CountPair dm = state.GetPair(category);

            double value = 0;
            // A zero length leaves the value at 0 instead of dividing by zero.
            if (base.GetFacetView().UnfilteredColumnLength > 0)
            {
                value = (double)dm.Current / base.GetFacetView().UnfilteredColumnLength * 100;
            }

            control.Value = value;
            control.Text = dm.Current.ToString();
        }

        /// <summary>
        /// Maps each of the eleven categories that ApplyDisplayData refreshes to its meter control.
        /// Any other category gives null.
        /// </summary>
        private BarIndicator GetCategoryMeter(CellCategory category)
        {
            switch (category)
            {
                case CellCategory.Number_All:
                    return CategoryMeter6;
                case CellCategory.Number_Integer:
                    return CategoryMeter7;
                case CellCategory.Number_Fractional:
                    return CategoryMeter8;
                case CellCategory.Number_DateWithoutTime:
                    return CategoryMeter11;
                case CellCategory.Number_DateWithTime:
                    return CategoryMeter12;
                case CellCategory.Text_All:
                    return CategoryMeter3;
                case CellCategory.Text_NonEmpty:
                    return CategoryMeter5;
                case CellCategory.Text_Empty:
                    return CategoryMeter4;
                case CellCategory.Bool:
                    return CategoryMeter2;
                case CellCategory.Null:
                    return CategoryMeter0;
                case CellCategory.Error:
                    return CategoryMeter1;
            }

            return null;
        }

        private void ApplyDisplayData()
        {
            // The controls are only rewritten when the view exists and is neither invalid nor
            // updating; otherwise only the footer is refreshed.
            if (base.GetFacetView() != null && !base.GetFacetView().IsInvalid && !base.GetFacetView().IsUpdating)
            {
                // Here the view's state drives the controls, which is the reverse of
                // PushSelectionState. The toggles and modes are set before UpdateControlStates so
                // it enables the radios for the state just loaded.
                ProfilerFacetState state = GetFacetView().GetDisplayData();
                ProfilerFacetOptions options = state.Mode;

                SetNumbersChecked(options.Numbers);
                SetTextChecked(options.Text);
                SetBooleansChecked(options.Booleans);
                SetNullsChecked(options.Nulls);
                SetErrorsChecked(options.Errors);
                SetNumbersMode(options.NumbersMode);
                SetTextMode(options.TextMode);
                UpdateControlStates();

                UpdateCategoryMeter(state, CellCategory.Number_All);
                UpdateCategoryMeter(state, CellCategory.Number_Integer);
                UpdateCategoryMeter(state, CellCategory.Number_Fractional);
                UpdateCategoryMeter(state, CellCategory.Number_DateWithoutTime);
                UpdateCategoryMeter(state, CellCategory.Number_DateWithTime);
                UpdateCategoryMeter(state, CellCategory.Text_All);
                UpdateCategoryMeter(state, CellCategory.Text_NonEmpty);
                UpdateCategoryMeter(state, CellCategory.Text_Empty);
                UpdateCategoryMeter(state, CellCategory.Bool);
                UpdateCategoryMeter(state, CellCategory.Null);
                UpdateCategoryMeter(state, CellCategory.Error);
            }

            UpdateFooter();
        }

        //--------------------------------

        public override bool IsFiltered() => GetFacetView()?.HasSelection ?? false;

        /// <summary>
        /// Reports the view's HasChanges, and false when there is no view.
        /// </summary>
        public override bool HasSelection() => GetFacetView()?.HasChanges ?? false;

        /// <summary>
        /// When not filtered, returns a fixed resource string. Otherwise returns the number of
        /// checked toggles followed by a resource suffix; for example, Numbers and Nulls checked
        /// gives "2" plus the suffix.
        /// </summary>
        public override string GetTitle()
        {
            if (IsFiltered() == false)
            {
                return ResourceStrings.ResolveString(548506871);
            }

            return $"{CountSelected()}{ResourceStrings.ResolveString(548661124)}";
        }

        private void UpdateFooter()
        {
            var ctrl = FooterStatus;

            var hasSelection = IsFiltered();
            var hasChanged = HasSelection();
            var selectedCount = CountSelected();

            // Built the same way as the filtered title, but it is always shown, even when the
            // count is 0.
            var text = $"{selectedCount}{ResourceStrings.ResolveString(548661124)}";

            ctrl.ShowMessage(hasSelection, hasChanged, text,
                new bool?());
        }

        /// <summary>
        /// Counts the five toggles only, so the result is 0 to 5; the radio modes are not counted.
        /// </summary>
        private int CountSelected()
        {
            int c = 0;

            if (IsNumbersChecked())
            {
                c++;
            }

            if (IsTextChecked())
            {
                c++;
            }

            if (IsBooleansChecked())
            {
                c++;
            }

            if (IsNullsChecked())
            {
                c++;
            }

            if (IsErrorsChecked())
            {
                c++;
            }

            return c;
        }

        /// <summary>
        /// Each footer event is forwarded to a base event: Dismissed raises OnValueChanged, Retried
        /// raises OnSelectionChanged and Cleared raises OnRefreshed.
        /// </summary>
        private void FooterStatus_Dismissed(object sender, EventArgs e)
        {
            OnValueChanged(e);
        }


        private void FooterStatus_Retried(object sender, EventArgs e)
        {
            OnSelectionChanged(e);
        }

        private void FooterStatus_Cleared(object sender, EventArgs e)
        {
            OnRefreshed(e);
        }
    }
}
