/*
 * Edits a replace transformation: it picks a column from the first input, sets a missing-value
 * option and fills a grid of values for that column. ShowPropertiesOverride loads the controls
 * from the stored transformation. GetPropertyChangesOverride compares the controls with the stored
 * values. Apply writes the controls back and then recalculates. The combo box's selected column
 * drives the values control, so choosing a different column re-initializes that grid for the new
 * column.
 */
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Controls.Transformations
{
   internal partial class ReplaceTransformationControl : ActionEditorBase
   {
      #region Constructors..................................................

      public ReplaceTransformationControl()
      {
         InitializeComponent();
      }

      #endregion

      public ReplaceTransformation CastedTransformation
      {
         get { return (ReplaceTransformation)GetAction(); }
      }

      #region Public Methods................................................

      public override void ShowPropertiesOverride()
      {
         WpfUtil.SetVisibility(!GetAction().IsFirstInputCalculated, lblPrevalidation);

         // The handler is detached while the combo box is filled so that loading the stored column
         // does not run cboColumnName_SelectionChanged. That handler would initialize the values
         // control and set the changed icon a second time. It is reattached right after so that
         // later user selections are handled.
         this.cboColumnName.SelectionChanged -= new SelectionChangedEventHandler(cboColumnName_SelectionChanged);
         this.cboColumnName.Initialize(GetInputValues(CastedTransformation.ColumnName), CastedTransformation.ColumnName);
         this.cboColumnName.SelectionChanged += new SelectionChangedEventHandler(cboColumnName_SelectionChanged);

         MissingValueOption = CastedTransformation.MissingValueOption;

         Column column = CastedTransformation.Table.Columns.FindByKey(ColumnName);
         this.ctlValues.Initialize(CastedTransformation.Values, CastedTransformation.FirstInput, CastedTransformation.ColumnName);
         // The values grid stays hidden until a column is named; the selection handler makes it
         // visible once one is chosen.
         WpfUtil.SetVisibility(!string.IsNullOrEmpty(CastedTransformation.ColumnName), ctlValues);
         GetContext().SetTransformationChangedIcon();
      }


      public override void SetInitialFocus()
      {
         if (string.IsNullOrEmpty(ColumnName))
            cboColumnName.Focus();
         else
            this.ctlValues.SetInitialFocus();
      }


      /// <summary>
      /// A property is recorded only when the control value differs from the stored one, with the
      /// stored value as old and the control value as new. The values control then appends its own
      /// differences to the same list.
      /// </summary>
      public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
      {
         if (this.ColumnName != CastedTransformation.ColumnName)
            propertyChanges.Add("Column Name", CastedTransformation.ColumnName, this.ColumnName);

         if (this.MissingValueOption != CastedTransformation.MissingValueOption)
            propertyChanges.Add("Missing Value Option", CastedTransformation.MissingValueOption, this.MissingValueOption);

         this.ctlValues.GetPropertyChanges(propertyChanges);
      }


      public override void Apply()
      {
         // The values control commits its pending grid edits before its rows are read. Empty rows
         // are dropped before the values are stored. Calculate runs last so it works on the new
         // column, option and values.
         CastedTransformation.ColumnName = ColumnName;
         CastedTransformation.MissingValueOption = MissingValueOption;
         this.ctlValues.PerformFinalValuesGridChanges();
         CastedTransformation.Values = this.ctlValues.GetValuesAfterRemovingEmptyRows();
         CastedTransformation.Calculate();
      }


      public override bool Validate()
      {
         // Only the column selection is checked here; an empty values grid does not stop Apply.
         if (!cboColumnName.ValidateSelection("I18N_006_Validate_Column_Name_required", null))
            return false;

         return true;
      }


      public override void Revert()
      {
         this.ctlValues.FinalizeTransformationValidationAndApplicationIfThere();
      }


      public override void Dispose()
      {
         this.ctlValues.Dispose();
         base.Dispose();
      }

      #endregion

      #region User Interface Event Handling.................................

      void cboColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         // An empty selection returns early, so clearing the combo box never hides or resets the
         // values grid.
         if (string.IsNullOrEmpty(ColumnName))
            return;

         WpfUtil.SetVisibility(true, ctlValues);
         Column column = CastedTransformation.Table.Columns.FindByKey(ColumnName);
         this.ctlValues.Initialize(CastedTransformation.Values, CastedTransformation.FirstInput, ColumnName);
         GetContext().SetTransformationChangedIcon();
      }

      #endregion

      #region Private Properties.............................................

      /// <summary>
      /// The name of the column to replace a value within.
      /// </summary>
      public string ColumnName
      {
         // Reads the combo box directly, so it holds the unapplied selection rather than the
         // transformation's stored column.
         get
         {
            return cboColumnName.SelectedValue;
         }
      }


      /// <summary>
      /// The option maps to the selector by position, so index 0 is the enum member with value 0.
      /// The selector's option order must match the enum's numeric values.
      /// </summary>
      ReplaceMissingValueOption MissingValueOption
      {
         get
         {
            return (ReplaceMissingValueOption)rsMissingValueOption.SelectedIndex;
         }

         set
         {
            rsMissingValueOption.SelectedIndex = (int)value;
         }
      }
      #endregion
   }
}
