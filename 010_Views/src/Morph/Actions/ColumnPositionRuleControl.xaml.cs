/*
 * Edits a column position rule through two combo boxes, one for the position and one for the name
 * of the column to follow. Initialize stores the rule and dataset and fills both boxes, so it must
 * run before ShowProperties, GetPropertyChanges or Apply, which all read the stored rule.
 * GetPropertyChanges reports differences between the selections and the rule without changing it,
 * while Apply writes the selections back into the rule. Every selection change raises
 * PropertyChanged.
 */
using System;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    /// <summary>
    /// Interaction logic for ColumnPositionRuleControl.xaml
    /// </summary>
    partial class ColumnPositionRuleControl
    {
      #region Private Data
      private ColumnPositionRule _columnPositionRule;
      private MetaDataset        _metaDataset;
      #endregion
        
      #region Constructor
      /// <summary>
      /// The default constructor.
      /// </summary>
      public ColumnPositionRuleControl ()
      {
        InitializeComponent ();
      }
      #endregion

      /// <summary>
      /// Initialisation method.
      /// </summary>
      public void Initialize (ColumnPositionRule columnPositionRule, MetaDataset metaDataset)
      {
        _columnPositionRule = columnPositionRule;
        _metaDataset = metaDataset;

        ShowProperties ();
      }

      /// <summary>
      /// Show actual values.
      /// </summary>
      public void ShowProperties ()
      {
        cboPosition.Initialize<ColumnPosition> (_columnPositionRule.Position, null);
        // The rule's current AfterColumnName is passed both to the column-name lookup and as the
        // initial selection.
        cboAfterColumnName.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(_metaDataset, _columnPositionRule.AfterColumnName), _columnPositionRule.AfterColumnName, false);
      }


      /// <summary>
      /// Collect changes.
      /// </summary>
      /// <param name="propertyChanges">Changes collected here.</param>
      public void GetPropertyChanges(NamedItemCollection propertyChanges)
      {
        if (Position != _columnPositionRule.Position)
        {
          propertyChanges.AddItem(_columnPositionRule, @"Position", _columnPositionRule.Position, Position);
        }

        // The column name counts only when the position is AfterColumn, so a leftover name in the
        // hidden box is never reported for other positions.
        if (Position == ColumnPosition.AfterColumn && AfterColumnName != _columnPositionRule.AfterColumnName)
        {
          propertyChanges.AddItem(_columnPositionRule, @"AfterColumnName", _columnPositionRule.AfterColumnName, AfterColumnName);
        }
      }

      /// <summary>
      /// Apply modifications to action.
      /// </summary>
      public void Apply()
      {
        _columnPositionRule.Position = Position;
        // For any other position the stored AfterColumnName is kept as it was rather than cleared.
        if (_columnPositionRule.Position == ColumnPosition.AfterColumn)
        {
          _columnPositionRule.AfterColumnName = AfterColumnName;
        }
      }

      ColumnPosition Position
      {
        get { return cboPosition.SelectedEnumValue<ColumnPosition> (); }
      }

      /// <summary>
      /// Name of the column after which the column is placed.
      /// </summary>
      public string AfterColumnName
      {
        get { return cboAfterColumnName.SelectedValue; }
        set { cboAfterColumnName.SelectedValue = value; }
      }

      private void cboPosition_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
        // The column-name box is shown only while AfterColumn is selected, matching when its value
        // is used.
        WpfUtil.SetVisibility((Position == ColumnPosition.AfterColumn), cboAfterColumnName);
        OnPropertyChanged(EventArgs.Empty);
      }

      private void cboAfterColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
        OnPropertyChanged(EventArgs.Empty);
      }

      public event EventHandler PropertyChanged;

      protected virtual void OnPropertyChanged(EventArgs e)
      {
        PropertyChanged?.Invoke(this, e);
      }
    }
}
