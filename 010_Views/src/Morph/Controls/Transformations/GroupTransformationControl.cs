/*
 * Edits a group transformation: a summary column to add or replace, a group value expression, a
 * lookup column with its chosen values, and whether to group all but the selected values.
 * ShowPropertiesOverride loads each child control from the transformation,
 * GetPropertyChangesOverride records what differs, Apply writes it back, and Validate checks the
 * column name and lookup selection. Picking a different lookup column reloads the values editor
 * for that column's format.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Transformations;
using Morph.Controls;
using Morph.FSContracts;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for GroupTransformationControl.xaml
    /// </summary>
    internal partial class GroupTransformationControl
    {
        #region Construction

        public GroupTransformationControl()
        {
            InitializeComponent();
        }

        #endregion 

        #region Properties

        /// <summary>
        /// The action cast to a group transformation; the cast throws for any other action type.
        /// </summary>
        public GroupTransformation CastedTransformation
        {
            get
            {
                return (GroupTransformation)GetAction();
            }
        }
        #endregion

        #region Methods
        public override void ShowPropertiesOverride()
        {
            //validation only done if previous actions already evaluated
            WpfUtil.SetVisibility(!CastedTransformation.IsFirstInputCalculated, lblPrevalidation);

            // The add/replace control gets the first input along with the column so it can work
            // against that input.
            ctlAddReplaceColumn.LoadColumn(CastedTransformation.AddReplaceColumn, CastedTransformation.FirstInput);
            GroupAllButSelected = CastedTransformation.GroupAllButSelected;
            // The handler is detached so initializing the combo does not reload the values editor;
            // that reload is done explicitly below.
            cboLookupColumnName.SelectionChanged -= cboLookupColumnName_SelectionChanged;
            cboLookupColumnName.Initialize(GetInputValues(CastedTransformation.LookupColumnName), CastedTransformation.LookupColumnName);
            cboLookupColumnName.SelectionChanged += cboLookupColumnName_SelectionChanged;
            // Field names are read from the first input's dataset only when that input has been
            // calculated.
            if (CastedTransformation.IsFirstInputCalculated)
            {
                ctlGroupValue.SetSuggestions(CastedTransformation.FirstInput.Dataset.FieldNames);
            }
            // GetPropertyChangesOverride later compares this expression with the transformation's
            // by Equals.
            GroupValue = CastedTransformation.GroupValue.Clone();

            Column lookupColumn = CastedTransformation.Table.Columns.FindByKey(CastedTransformation.LookupColumnName);
            // A lookup column not found in the table, for example an empty name, falls back to
            // String format.
            ColumnFormat columnFormat = lookupColumn == null ? ColumnFormat.String : lookupColumn.Format;
            ctlValues.ShowProperties(CastedTransformation.Values, CastedTransformation.FirstInput, CastedTransformation.LookupColumnName, columnFormat);
            // The values editor stays hidden while no lookup column is chosen.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(CastedTransformation.LookupColumnName), ctlValues);
            GetContext().SetLayout();
        }

        public override void SetInitialFocus()
        {
            // Focus goes to the new column when the input is calculated, otherwise to the group
            // value expression.
            if (CastedTransformation.IsFirstInputCalculated)
            {
                ctlAddReplaceColumn.FocusNewColumn();
            }
            else
            {
                ctlGroupValue.FocusExpression();
            }
        }

        /// <summary>
        /// The add/replace control records its changes first and the values editor last; the three
        /// fields in between are compared directly.
        /// </summary>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            ctlAddReplaceColumn.RecordChanges(propertyChanges);
            if (!GroupValue.Equals(CastedTransformation.GroupValue))
            {
                propertyChanges.AddPropertyChange(Resources.PropertyActionGroupValue, CastedTransformation.GroupValue, GroupValue);
            }
            if (LookupColumnName != CastedTransformation.LookupColumnName)
            {
                propertyChanges.AddPropertyChange(Resources.PropertyActionJoinLookupColumnToLookupColumnName, CastedTransformation.LookupColumnName, LookupColumnName);
            }
            if (GroupAllButSelected != CastedTransformation.GroupAllButSelected)
            {
                propertyChanges.AddPropertyChange(Resources.PropertyActionGroupAllButSelected, CastedTransformation.GroupAllButSelected, GroupAllButSelected);
            }
            ctlValues.GetPropertyChanges(propertyChanges);
        }

        public override void Apply()
        {
            ctlAddReplaceColumn.ApplyChanges();
            CastedTransformation.GroupAllButSelected = GroupAllButSelected;
            CastedTransformation.LookupColumnName = LookupColumnName;
            CastedTransformation.GroupValue = GroupValue;
            // The values editor applies its edits before its values are read back into the
            // transformation.
            ctlValues.Apply();
            CastedTransformation.Values = ctlValues.GetValues();
        }

        /// <summary>
        /// Stops at the first failing check, so only one message is shown at a time.
        /// </summary>
        public override bool Validate()
        {
            if(!ctlAddReplaceColumn.ValidateColumnName(Resources.HeadingAddReplaceSummaryColumn))
            {
                return false;
            }
            if(!cboLookupColumnName.ValidateSelection(Resources.PropertyActionLookupColumnName, null))
            {
                return false;
            }
            return true;
        }

        public override void Revert()
        {
            // Only the values editor is reverted here.
            ctlValues.Revert();
        }

        public override void Dispose()
        {
            // The child values editor is disposed before the base.
            ctlValues.Dispose();
            base.Dispose();
        }
        #endregion

        #region Event Handlers

        private void cboLookupColumnName_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // An empty selection returns early without hiding the values editor, which keeps
            // whatever it showed.
            if(string.IsNullOrEmpty(LookupColumnName))
            {
                return;
            }
            WpfUtil.SetVisibility(true, ctlValues);
            Column lookupColumn = CastedTransformation.Table.Columns.FindByKey(LookupColumnName);
            ColumnFormat columnFormat = lookupColumn == null ? ColumnFormat.String : lookupColumn.Format;
            // Unlike ShowPropertiesOverride, this uses the combo's current column rather than the
            // stored one, so the values follow the new choice before Apply.
            ctlValues.ShowProperties(CastedTransformation.Values, CastedTransformation.FirstInput, LookupColumnName, columnFormat);
            GetContext().SetLayout();
        }
        #endregion

        #region Properties

        public string LookupColumnName
        {
            get
            {
                return cboLookupColumnName.SelectedValue;
            }
        }

        /// <summary>
        /// Index 1 of the radio set means group all but selected and index 0 means group selected;
        /// true maps to 1.
        /// </summary>
        private bool GroupAllButSelected
        {
            get
            {
                return rsGroupSelected.SelectedIndex == 1;
            }
            set
            {
                rsGroupSelected.SelectedIndex = value ? 1 : 0;
            }
        }

        public TypifiedExpression GroupValue
        {
            get
            {
                return ctlGroupValue.TypifiedExpression;
            }
            set
            {
                ctlGroupValue.TypifiedExpression = value;
            }
        }
        #endregion
    }
}
