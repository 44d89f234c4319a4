/*
 * Edits a RunningTotalAction through a WPF form. ShowPropertiesOverride copies the action's stored
 * values into the text box, combos and group selector. GetPropertyChangesOverride compares the
 * form with the action and records each differing property as an old/new pair, and Apply writes
 * the form back into the action. The properties below read and write the widgets directly, so the
 * form holds the edited state until Apply. A change in rsGroups or cboMode re-runs
 * SetVisibilityOfControls, which shows the group and ranking controls only when they apply and
 * then raises a property-changed notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Engine;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for RunningTotalTransformationControl.xaml (the editor of RunningTotalAction)
    /// </summary>
    internal partial class RunningTotalActionControl : ActionEditorBase
    {
        #region Constructors

        /// ------------------------------------------------------------------------------------
        public RunningTotalActionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Public properties, events and methods

        /// ------------------------------------------------------------------------------------
        public RunningTotalAction CastedTransformation
        {
            // Action is cast directly, so this editor only works on a RunningTotalAction; any
            // other action type throws InvalidCastException the first time this is read.
            get { return (RunningTotalAction) Action; }
        }

        /// ------------------------------------------------------------------------------------
        public override void ShowPropertiesOverride()
        {
            // The prevalidation label is visible only while the first input is not calculated,
            // which is also when the group column picker has no field list to offer.
            WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, lblPrevalidation);

            NewColumnName = CastedTransformation.NewColumnName;

            // The stored target column is passed both to GetKnownColumns and as the initial
            // selection of the combo.
            cboTargetColumnName.Initialize(
                GetKnownColumns(CastedTransformation.TargetColumnName), CastedTransformation.TargetColumnName);

            cboMode.Initialize(CastedTransformation.Mode);
            cboRankingType.Initialize(CastedTransformation.RankingType);
            // Goes through the private property, so true selects index 1 of rsGroups and false
            // selects index 0.
            ResetInsideGroups = CastedTransformation.ResetInsideGroups;

            if (!Action.IsFirstInputCalculated)
            {
                // In limited mode the picker gets a null field list and starts from the stored
                // GroupColumns only, because there are no input fields to list yet.
                ctlGroupColumns.LimitedMode = true;
                ctlGroupColumns.Initialize(null, CastedTransformation.GroupColumns, true);
            }
            else
            {
                ctlGroupColumns.LimitedMode = false;
                // With a calculated input the picker lists the first input dataset's field names
                // and preselects the stored group columns.
                ctlGroupColumns.Initialize(CastedTransformation.FirstInput.Dataset.FieldNames,
                    CastedTransformation.GroupColumns, true);
            }

            // Runs last so the visibility of the group and ranking controls matches all the values
            // just loaded.
            SetVisibilityOfControls();
        }

        /// ------------------------------------------------------------------------------------
        public override void SetInitialFocus()
        {
            txtNewColumnName.Focus();
        }

        /// ------------------------------------------------------------------------------------
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // The getter trims the text, so trailing spaces alone are not a change: typing "Sum  "
            // when "Sum" is stored reports nothing.
            if (NewColumnName != CastedTransformation.NewColumnName)
                propertyChanges.Add(nameof(RunningTotalAction.NewColumnName), CastedTransformation.NewColumnName, NewColumnName);

            if (TargetColumnName != CastedTransformation.TargetColumnName)
                propertyChanges.Add(nameof(RunningTotalAction.TargetColumnName), CastedTransformation.TargetColumnName, TargetColumnName);

            if (Mode != CastedTransformation.Mode)
                propertyChanges.Add(nameof(RunningTotalAction.Mode), CastedTransformation.Mode, Mode);

            // Ranking type only counts for Rank and RankDescending. For other modes a differing combo
            // value is not reported, which matches Apply leaving the stored ranking type alone.
            if (Mode.IsOneOf(RunningTotalMode.Rank, RunningTotalMode.RankDescending) &&
                RankingType != CastedTransformation.RankingType)
            {
                propertyChanges.Add(nameof(RunningTotalAction.RankingType), CastedTransformation.RankingType, RankingType);
            }

            if (ResetInsideGroups != CastedTransformation.ResetInsideGroups)
            {
                propertyChanges.Add(nameof(RunningTotalAction.ResetInsideGroups), CastedTransformation.ResetInsideGroups,
                    ResetInsideGroups);
            }

            // The GroupColumns getter returns an empty collection when ResetInsideGroups is off,
            // so turning the option off with groups stored reports GroupColumns changing to empty.
            if (!CollectionUtil.AreSetsEqual(CastedTransformation.GroupColumns, GroupColumns))
            {
                propertyChanges.Add(nameof(RunningTotalAction.GroupColumns), CastedTransformation.GroupColumns,
                    GroupColumns);
            }
        }

        /// ------------------------------------------------------------------------------------
        public override void Apply()
        {
            // Apply does no checks of its own and writes the form as it stands, with NewColumnName
            // already trimmed.
            CastedTransformation.NewColumnName = NewColumnName;
            CastedTransformation.TargetColumnName = TargetColumnName;

            CastedTransformation.Mode = Mode;
            // In other modes the stored ranking type is kept, so switching back to Rank or
            // RankDescending restores it.
            if (Mode.IsOneOf(RunningTotalMode.Rank, RunningTotalMode.RankDescending))
                CastedTransformation.RankingType = RankingType;

            CastedTransformation.ResetInsideGroups = ResetInsideGroups;
            // When ResetInsideGroups is off this clears the stored group columns, because the
            // getter then returns an empty collection.
            CastedTransformation.GroupColumns = GroupColumns;
        }

        /// ------------------------------------------------------------------------------------
        public override bool Validate()
        {
            // Checks run in order: the name text box, the name as a column name, the target
            // selection, then the group columns. The first failure returns false and later checks
            // are skipped.
            if (!ValidationHelper.ValidateTextBox(txtNewColumnName,
                RunningTotalActionStrings.SectionNewColumnName, false, null, false))
            {
                return false;
            }

            if (!ValidationHelper.ValidateColumnName(txtNewColumnName,
                RunningTotalActionStrings.SectionNewColumnName))
            {
                return false;
            }

            if (!cboTargetColumnName.ValidateSelection(RunningTotalActionStrings.SectionTargetColumnName, null))
                return false;

            // Group columns are checked only when resetting inside groups, since otherwise they
            // are hidden and Apply stores an empty list.
            if (ResetInsideGroups && !ctlGroupColumns.Validate())
                return false;

            return true;
        }

        #endregion

        #region Private methods

        /// ------------------------------------------------------------------------------------
        private void SetVisibilityOfControls()
        {
            // The group heading and the group picker are shown or hidden together.
            WpfUtil.SetVisibility(ResetInsideGroups, tbGroupColumns, ctlGroupColumns);

            WpfUtil.SetVisibility(Mode.IsOneOf(RunningTotalMode.Rank, RunningTotalMode.RankDescending),
                grdRankingType);

            // Raised after every visibility update, so each selection change in rsGroups or
            // cboMode also produces a property-changed notification.
            RaisePropertyChanged(EventArgs.Empty);
        }

        #endregion

        #region Properties

        /// ------------------------------------------------------------------------------------
        public string NewColumnName
        {
            get { return txtNewColumnName.Text.Trim(); }
            set { txtNewColumnName.Text = value; }
        }

        /// ------------------------------------------------------------------------------------
        public string TargetColumnName
        {
            // There is no setter; the combo is filled and selected through Initialize in
            // ShowPropertiesOverride.
            get { return cboTargetColumnName.SelectedValue; }
        }

        /// ------------------------------------------------------------------------------------
        public RunningTotalMode Mode
        {
            get { return cboMode.SelectedEnumValue<RunningTotalMode>(); }
            set { cboMode.SelectedValue = value; }
        }

        /// ------------------------------------------------------------------------------------
        public RankingType RankingType
        {
            get { return cboRankingType.SelectedEnumValue<RankingType>(); }
            set { cboRankingType.SelectedValue = value; }
        }

        /// ------------------------------------------------------------------------------------
        private bool ResetInsideGroups
        {
            // Index 1 means the total resets inside groups; index 0 means it runs across the whole
            // dataset.
            get { return rsGroups.SelectedIndex == 1; }
            set { rsGroups.SelectedIndex = (value ? 1 : 0); }
        }

        /// ------------------------------------------------------------------------------------
        private StringCollection GroupColumns
        {
            get
            {
                // An empty collection, not the picker's selection, so hidden group choices never
                // reach Apply or the change list.
                if (!ResetInsideGroups)
                    return new StringCollection();

                return new StringCollection(ctlGroupColumns.SelectedItems);
            }
        }

        #endregion

        #region Event handlers

        /// ------------------------------------------------------------------------------------
        private void rsGroups_SelectionChanged(object sender, ConnectorErrorEventArgs e)
        {
            SetVisibilityOfControls();
        }

        /// ------------------------------------------------------------------------------------
        private void cboMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetVisibilityOfControls();
        }

        #endregion
    }
}
