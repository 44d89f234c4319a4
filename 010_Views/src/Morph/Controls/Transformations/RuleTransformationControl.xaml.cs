/*
 * Edits a rule transformation: a target column, new or existing, an ordered list of rules, a
 * no-match option and a default-value expression. ShowPropertiesOverride loads these into child
 * controls. GetPropertyChangesOverride compares them with the stored transformation. Apply writes
 * them back. Event handlers tie the no-match radio buttons to the default-value box. Typing a
 * default selects the default option, choosing keep or make-empty clears the default, and choosing
 * a new column disables keep-original.
 */
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Controls.Transformations
{
   internal partial class RuleTransformationControl : ActionEditorBase
   {
      #region Constructors..................................................

      public RuleTransformationControl()
      {
         InitializeComponent();
      }

      #endregion

      public RuleTransformation CastedTransformation
      {
         get { return (RuleTransformation)GetAction(); }
      }

      #region Public Methods................................................

      public override void ShowPropertiesOverride()
      {
         WpfUtil.SetVisibility(!GetAction().IsFirstInputCalculated, lblPrevalidation);
         this.ctlAddReplaceColumn.LoadColumn(CastedTransformation.AddReplaceColumn, CastedTransformation.FirstInput);
         this.ctlRules.SetDataset(GetAction().FirstInput);
         Rules = CastedTransformation.Rules.Clone();

         // Field-name suggestions come from the first input's dataset, so they are offered only
         // once that input has been calculated.
         if (GetAction().IsFirstInputCalculated)
         {
            ctlDefaultValue.SetSuggestions(GetAction().FirstInput.Dataset.FieldNames);
         }

         DefaultValue = CastedTransformation.DefaultValue.Clone();
         // The stored option is assigned after the default value. If loading the default triggers
         // ctlDefaultValue_ValueChanged, the stored option set here still wins.
         NoMatchOption = CastedTransformation.NoMatchOption;
      }


      public override void SetInitialFocus()
      {
         // With no column named or no rules yet, focus goes to the column picker; otherwise the
         // first rule is selected so editing starts there.
         if (string.IsNullOrEmpty(CastedTransformation.AddReplaceColumn.ColumnName) ||
             !Rules.Any())
         {
            this.ctlAddReplaceColumn.FocusNewColumn();
         }
         else
         {
            this.ctlRules.SelectFirstRule();
         }
      }


      public override void Apply()
      {
         this.ctlAddReplaceColumn.ApplyChanges();
         CastedTransformation.NoMatchOption = NoMatchOption;
         CastedTransformation.DefaultValue = DefaultValue;
         CastedTransformation.Rules = Rules;
         // Trimming runs on the collection just stored, so each stored rule's If text loses
         // surrounding whitespace. For example, " x > 1 " becomes "x > 1".
         foreach (Rule rule in CastedTransformation.Rules)
            rule.If = rule.If.Trim();
      }


      /// <summary>
      /// Checks run in order and stop at the first failure: column name, then rules, then the
      /// default expression. A blank default is accepted unless UseDefaultValue is chosen.
      /// </summary>
      public override bool Validate()
      {
         if (!ctlAddReplaceColumn.ValidateColumnName("I18N_098_AddReplace2_Column_Name_CW_required"))
            return false;

         if (!ctlRules.ValidateRules())
            return false;

         if ((NoMatchOption == NoMatchOption.UseDefaultValue) &&
             !ctlDefaultValue.IsValidExpression("I18N_091_NoMatchOption_DefaultValue"))
            return false;

         return true;
      }


      public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
      {
         if (Rules == null) // This will occur if the transformation's dialog wasn't opened before cancel or apply
            return;

         ctlAddReplaceColumn.RecordChanges(propertyChanges);

         // RuleComparer compares the lists pairwise in order, so reordering rules alone counts as
         // a change.
         if (!Rules.SequenceEqual(CastedTransformation.Rules, new RuleComparer()))
         {
            propertyChanges.Add("Rules", CastedTransformation.Rules, Rules); // No translation required
         }

         if (NoMatchOption != CastedTransformation.NoMatchOption)
         {
            propertyChanges.Add("No Match Option", CastedTransformation.NoMatchOption, NoMatchOption); // No translation required
         }

         if (!DefaultValue.Equals(CastedTransformation.DefaultValue))
         {
            propertyChanges.Add("Default Value", CastedTransformation.DefaultValue, DefaultValue); // No translation required
         }
      }

      #endregion

      #region User Interface Event Handling.................................

      void ctlAddReplaceColumn_SelectionChanged(object sender, EventArgs e)
      {
         // Keep-original is only enabled for an existing column. If it was checked when a new
         // column is picked, Make-empty is checked instead, so one option stays selected.
         rbNoMatchKeepOriginal.IsEnabled = !ctlAddReplaceColumn.IsNewColumnSelected();
         if (!rbNoMatchKeepOriginal.IsEnabled && rbNoMatchKeepOriginal.IsChecked.Value)
         {
            rbNoMatchMakeEmpty.IsChecked = true;
         }
      }


      /// <summary>
      /// Edits inside a rule are passed up as a child change without setting the changed icon.
      /// Adding or removing rules below does both.
      /// </summary>
      void ctlRules_PropertyChanged(object sender, EventArgs e)
      {
         OnChildChanged(EventArgs.Empty);
      }


      void ctlRules_CollectionChanged(object sender, EventArgs e)
      {
         GetContext().SetTransformationChangedIcon();
         OnChildChanged(EventArgs.Empty);
      }


      void rbNoMatchOption_Checked(object sender, RoutedEventArgs e)
      {
         // Only the keep-original and make-empty buttons clear the default; checking Use default
         // leaves any text in place.
         if (HelperUtil.IsOneOf((RadioButton)sender, rbNoMatchKeepOriginal, rbNoMatchMakeEmpty))
         {
            ctlDefaultValue.Value = string.Empty;
         }
      }


      void ctlDefaultValue_ValueChanged(object sender, EventArgs e)
      {
         // Any non-empty default switches the option to UseDefaultValue; clearing the text leaves
         // the option as it was.
         if (!string.IsNullOrEmpty(ctlDefaultValue.Value))
         {
            NoMatchOption = NoMatchOption.UseDefaultValue;
         }
      }

      #endregion

      #region Private Properties.............................................

      public RuleCollection Rules
      {
         get
         {
            return ctlRules.GetRules();
         }

         set
         {
            ctlRules.SetRules(value);
         }
      }


      public NoMatchOption NoMatchOption
      {
         // Keep-original and make-empty are tested first; if neither is checked the result is
         // UseDefaultValue.
         get
         {
            if (rbNoMatchKeepOriginal.IsChecked.Value)
               return NoMatchOption.KeepOriginalValue;

            if (rbNoMatchMakeEmpty.IsChecked.Value)
               return NoMatchOption.MakeValueEmpty;

            return NoMatchOption.UseDefaultValue;
         }

         set
         {
            // All three buttons are assigned, so exactly one ends up checked for any enum value.
            rbNoMatchKeepOriginal.IsChecked = value == NoMatchOption.KeepOriginalValue;
            rbNoMatchMakeEmpty.IsChecked = value == NoMatchOption.MakeValueEmpty;
            rbNoMatchUseDefault.IsChecked = value == NoMatchOption.UseDefaultValue;
         }
      }


      public TypifiedExpression DefaultValue
      {
         get
         {
            return ctlDefaultValue.TypifiedExpression;
         }

         set
         {
            ctlDefaultValue.TypifiedExpression = value;
         }
      }

      #endregion
   }
}
