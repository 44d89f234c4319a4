/*
 * Edits a clone of a replace-columns transformation's list of name/expression pairs, bound as the
 * ItemsSource of ctlItems, and writes it back on Apply. When row containers are generated, each
 * row's name combo is filled. Once the first input is calculated, each row's expression editor
 * also gets that input's field names as suggestions. The row count decides whether Add and Reorder
 * are enabled. Validate requires at least one row, no blank names and unique names.
 */
namespace Morph.Controls.Transformations
{
  using System;
  using System.Collections.Specialized;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using CSContracts;
  using CSContracts.Transformations;
  using CSContracts.Util;
  using Views;

  /// <summary>
  /// A control to configure a ReplaceColumnsTransformation.
  /// </summary>
  internal partial class ReplaceColumnsTransformationControl
  {
    public ReplaceColumnsTransformationControl()
    {
      this.InitializeComponent();

      this.ctlItems.ItemContainerGenerator.StatusChanged += this.ctlItems_ItemContainerGenerator_StatusChanged;
      ((INotifyCollectionChanged)this.ctlItems.Items).CollectionChanged += this.ctlItems_CollectionChanged;
    }

    #region IPropertiesControl

    public ReplaceColumnsTransformation CastedTransformation
    {
      get
      {
        return (ReplaceColumnsTransformation)this.GetAction();
      }
    }

    public override void ShowPropertiesOverride()
    {
      WpfUtil.SetVisibility(!this.GetAction().IsFirstInputCalculated, this.lblPrevalidation);

      // Rebinding raises a reset rather than Add or Remove, and ctlItems_CollectionChanged ignores
      // resets, so button availability is set explicitly here.
      this.Columns = this.CastedTransformation.Columns.Clone();

      this.SetAvailabilityOfControls();
    }

    public override void SetInitialFocus()
    {
      // Focuses the first row's Name combo, or the Add button when there are no rows.
      if (!this.Columns.IsListNullOrEmpty())
      {
        this.SelectItemByIndex(this.ctlItems, 0, "Name");
      }
      else
      {
        this.btnAdd.Focus();
      }
    }

    public override void Apply()
    {
      this.CastedTransformation.Columns = this.Columns;
    }

    public override bool Validate()
    {
      // Checks run in order: an empty list, then blank names, then duplicates, each stopping at
      // the first failure.
      if (this.Columns.IsListNullOrEmpty())
      {
        this.btnAdd.Focus();
        MessageService.ShowError("Please add at least one column before closing this dialog", null);
        return false;
      }

      foreach (var column in this.Columns)
      {
        if (string.IsNullOrWhiteSpace(column.Name))
        {
          this.SelectItemByValue(this.ctlItems, column, "Name");
          MessageService.ShowError("Please select a column name or delete empty column names before closing this dialog", null);
          return false;
        }
      }

      // GetFirstColumnNameComboBox is passed as the lookup from a column name to its row's combo.
      if (!ValidationHelper.ValidateAll(this.Columns.Names, this.GetFirstColumnNameComboBox, "Assigned column names must be unique.", null))
      {
        return false;
      }

      return true;
    }

    public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
    {
      if (this.Columns == null)
      {
        return;
      }

      // The comparison follows order, using NameExpressionPairComparer, so a reorder alone is
      // reported as a change.
      if (!this.Columns.SequenceEqual(this.CastedTransformation.Columns, new NameExpressionPairComparer()))
      {
        propertyChanges.Add("Columns", this.CastedTransformation.Columns, this.Columns);
      }
    }

    #endregion

    #region Others

    private void SetAvailabilityOfControls()
    {
      // Add stays enabled only while there are fewer rows than input fields; with three fields and
      // three rows it is disabled. The && keeps FirstInput.Dataset from being read before the
      // first input is calculated. Reorder needs at least two rows.
      this.btnAdd.IsEnabled = this.GetAction().IsFirstInputCalculated && (this.ctlItems.Items.Count < this.CastedTransformation.FirstInput.Dataset.Fields.Count());
      this.btnReorder.IsEnabled = (this.ctlItems.Items.Count > 1);
    }

    #endregion

    #region GetFirstColumnNameComboBox helper method

    private Control GetFirstColumnNameComboBox(string columnName)
    {
      // Names are trimmed before matching, so " A" finds the row named "A"; First throws if no row
      // matches.
      var firstItemWithThisColumnName = this.Columns.First(e => e.Name.Trim() == columnName);
      return WpfUtil.FindItemControl<MissableComboBox>(this.ctlItems, firstItemWithThisColumnName, "Name", false);
    }

    #endregion

    #region UI

    private void ctlItems_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
    {
      if (this.ctlItems.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
      {
        foreach (NameExpressionPair column in this.ctlItems.Items)
        {
          // Every Name combo is reinitialized on each generation, with the row's current name as
          // the selection.
          WpfUtil.FindItemControl<MissableComboBox>(this.ctlItems, column, "Name", true).Initialize(this.GetInputValues(column.Name), column.Name);

          // Suggestions are set only once the first input is calculated, since only then is its
          // dataset's field list read.
          if (this.GetAction().IsFirstInputCalculated)
          {
            WpfUtil.FindItemControl<TypifiedExpressionEditor>(this.ctlItems, column, "CodeSnippet", true).SetSuggestions(this.GetAction().FirstInput.Dataset.FieldNames);
          }
        }
      }
    }

    private void ctlItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Only Add and Remove change the row count that drives the buttons, so other actions are
      // ignored.
      if ((e.Action == NotifyCollectionChangedAction.Add) || (e.Action == NotifyCollectionChangedAction.Remove))
      {
        this.SetAvailabilityOfControls();
      }
    }

    private void cboName_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      this.OnChildChanged(EventArgs.Empty);
    }

    private void ctlExpression_ValueOrTypeChanged(object sender, EventArgs e)
    {
      this.OnChildChanged(EventArgs.Empty);
    }

    private void btnAdd_Click(object sender, RoutedEventArgs e)
    {
      this.Columns.Add(new NameExpressionPair());
      this.GetContext().NotifyPropertiesChanged();
    }

    private void btnRemove_Click(object sender, RoutedEventArgs e)
    {
      var button = (ImageButton)sender;
      // Removes only the row whose button was clicked; the button's Tag holds that pair.
      this.Columns.Remove((NameExpressionPair)button.Tag);
      this.GetContext().NotifyPropertiesChanged();
    }

    private void btnReorder_Click(object sender, RoutedEventArgs e)
    {
      // Passes the bound collection itself, not a copy, to the reorder dialog.
      ReorderDialog<NameExpressionPair>.ShowReorderDialog(this.Columns, "Reorder Columns", null, ResourceStrings.Lookup(1419645737), null);
    }

    #endregion

    #region Properties

    public NameExpressionPairCollection Columns
    {
      get { return (NameExpressionPairCollection)this.ctlItems.ItemsSource; }
      set
      {
        // Clearing ItemsSource first makes ctlItems regenerate its rows even when the same
        // collection is assigned again.
        this.ctlItems.ItemsSource = null;
        this.ctlItems.ItemsSource = value;
      }
    }

    #endregion
  }
}
