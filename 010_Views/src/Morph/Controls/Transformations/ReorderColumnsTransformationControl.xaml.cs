/*
 * Lets the user build an ordered list of column position rules for a reorder transformation. It
 * edits a clone of the transformation's rules, which is written back only by Apply. The rule list
 * is the ItemsSource of ctlRules, so PositionRules and the displayed rows are the same collection.
 * Each row's combo boxes are filled once WPF has generated the row containers, and the selection
 * handlers keep the after-column choices consistent with the row's column and position. Removing a
 * rule also removes every rule below it, and hovering the remove button dims exactly those rows
 * first.
 */
namespace Morph.Controls.Transformations
{
  using System;
  using System.Collections.Specialized;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;
  using CSContracts;
  using CSContracts.Transformations;
  using CSContracts.Util;

  /// <summary>
  /// A control to configure a ReorderColumnsTransformation.
  /// </summary>
  internal partial class ReorderColumnsTransformationControl
  {
    /// <summary>
    /// Both subscriptions are made once here. The status handler can fill the row combos only after
    /// the containers exist, and any change in the item collection is reported through
    /// OnChildChanged.
    /// </summary>
    public ReorderColumnsTransformationControl()
    {
      this.InitializeComponent();

      this.ctlRules.ItemContainerGenerator.StatusChanged += this.ctlItems_ItemContainerGenerator_StatusChanged;
      ((INotifyCollectionChanged)this.ctlRules.Items).CollectionChanged += this.ctlItems_CollectionChanged;
    }

    #region IPropertiesControl

    public ReorderColumnsTransformation CastedTransformation
    {
      get
      {
        return (ReorderColumnsTransformation)this.GetAction();
      }
    }

    public override void ShowPropertiesOverride()
    {
      // The prevalidation label is shown, and Add is disabled, while the first input is not
      // calculated.
      WpfUtil.SetVisibility(!this.GetAction().IsFirstInputCalculated, this.lblPrevalidation);

      // Works on a clone so the transformation is untouched until Apply. Setting the property
      // rebinds ctlRules, which regenerates the row containers.
      this.PositionRules = this.CastedTransformation.PositionRules.Clone();

      this.btnAdd.IsEnabled = this.GetAction().IsFirstInputCalculated;
    }

    public override void SetInitialFocus()
    {
      // With no rules there is nothing to select, so focus is left as it is.
      if (this.PositionRules.Any())
      {
        this.SelectItemByValue(this.ctlRules, this.PositionRules.First(), "ColumnName");
      }
    }

    public override void Apply()
    {
      // Hands the working collection itself to the transformation, so after this the control and
      // the transformation share that instance.
      this.CastedTransformation.PositionRules = this.PositionRules;
    }

    public override bool Validate()
    {
      // Checks rules in list order and stops at the first problem, selecting the offending combo
      // before showing the message; an empty list passes.
      foreach (var rule in this.PositionRules)
      {
        if (string.IsNullOrWhiteSpace(rule.ColumnName))
        {
          this.SelectItemByValue(this.ctlRules, rule, "ColumnName");
          MessageService.ShowError("Please select a column to reposition before closing this dialog", null);
          return false;
        }

        // AfterColumnName is required only when the position is After; other positions ignore it.
        if ((rule.Position == ColumnPosition.After) && string.IsNullOrWhiteSpace(rule.AfterColumnName))
        {
          this.SelectItemByValue(this.ctlRules, rule, "AfterColumnName");
          MessageService.ShowError("Please select a following column before closing this dialog", null);
          return false;
        }
      }

      return true;
    }

    public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
    {
      // PositionRules is null until ShowPropertiesOverride has bound a collection, and until then
      // there is nothing to compare.
      if (this.PositionRules == null)
      {
        return;
      }

      // Compares element by element in order with ColumnPositionRuleComparer, so reordering the
      // same rules counts as a change; both the old and the new collection are recorded.
      if (!this.PositionRules.SequenceEqual(this.CastedTransformation.PositionRules, new ColumnPositionRuleComparer()))
      {
        propertyChanges.Add("PositionRules", this.CastedTransformation.PositionRules, this.PositionRules);
      }
    }

    #endregion

    #region GetFirstOffendersFromColumnNames helper method

    private Control GetFirstColumnNameComboBox(string columnName)
    {
      // Matches ColumnName exactly, without trimming; First throws if no rule has that name.
      var firstItemWithThisColumnName = this.PositionRules.First(e => e.ColumnName == columnName);
      return WpfUtil.FindItemControl<MissableComboBox>(this.ctlRules, firstItemWithThisColumnName, "ColumnName", false);
    }

    #endregion

    #region UI

    private void ctlItems_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
    {
      // StatusChanged fires for every generator status, but the rows' named controls can only be
      // found once the containers are generated.
      if (this.ctlRules.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
      {
        foreach (ColumnPositionRule rule in this.ctlRules.Items)
        {
          var ctlColumnNameCombo = WpfUtil.FindItemControl<MissableComboBox>(this.ctlRules, rule, "ColumnName", true);
          // Combos that already have items are left alone, so regenerating containers does not
          // reset a selection already made.
          if (ctlColumnNameCombo.Items.Count == 0)
          {
            ctlColumnNameCombo.Initialize(this.GetInputValues(rule.ColumnName), rule.ColumnName);
          }

          var ctlPositionCombo = WpfUtil.FindItemControl<EnumComboBox>(this.ctlRules, rule, "Position", true);
          if (ctlPositionCombo.Items.Count == 0)
          {
            ctlPositionCombo.Initialize(rule.Position);
          }

          var ctlAfterColumnNameCombo = WpfUtil.FindItemControl<MissableComboBox>(this.ctlRules, rule, "AfterColumnName", true);
          // The after-column combo is filled only for rules positioned After; for other rules it
          // stays empty.
          if ((rule.Position == ColumnPosition.After) && (ctlAfterColumnNameCombo.Items.Count == 0))
          {
            ctlAfterColumnNameCombo.Initialize(this.GetInputValues(rule.AfterColumnName), rule.AfterColumnName);
          }
        }

        this.SetThenLabelsVisibility();
      }
    }

    private void ctlItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      this.OnChildChanged(EventArgs.Empty);
    }

    private void cboColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Each row's combos carry their rule in Tag, which ties the event back to the rule being
      // edited.
      var rule = (ColumnPositionRule)((MissableComboBox)sender).Tag;

      if (rule.Position == ColumnPosition.After)
      {
        var ctlCboAfterColumnName = WpfUtil.FindItemControl<MissableComboBox>(this.ctlRules, rule, "AfterColumnName", true);
        // A column cannot be placed after itself, so its own name is removed from the choices and
        // a matching current value is dropped. For example, ColumnName "B" with AfterColumnName
        // "B" rebuilds the list without "B" and with nothing selected.
        var currentAfterColumnName = rule.AfterColumnName == rule.ColumnName ? string.Empty : rule.AfterColumnName;
        ctlCboAfterColumnName.Initialize(this.GetInputValues(rule.AfterColumnName).Except(new[] { rule.ColumnName }), currentAfterColumnName);
      }

      this.OnChildChanged(EventArgs.Empty);
    }

    private void cboAfterColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      this.OnChildChanged(EventArgs.Empty);
    }

    private void cboPosition_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var comboBox = (EnumComboBox)sender;
      var rule = (ColumnPositionRule)comboBox.Tag;

      var ctlCboAfterColumnName = WpfUtil.FindItemControl<MissableComboBox>(ctlRules, rule, "AfterColumnName", true);
      // Switching away from After hides and clears the after-column combo. Switching to After
      // rebuilds its choices with the same self-exclusion as cboColumnName_SelectionChanged.
      WpfUtil.SetVisibility(rule.Position == ColumnPosition.After, ctlCboAfterColumnName);
      if (rule.Position == ColumnPosition.After)
      {
        var currentAfterColumnName = rule.AfterColumnName == rule.ColumnName ? string.Empty : rule.AfterColumnName;
        ctlCboAfterColumnName.Initialize(this.GetInputValues(rule.AfterColumnName).Except(new[] { rule.ColumnName }), currentAfterColumnName);
      }
      else
      {
        ctlCboAfterColumnName.Clear();
      }

      this.OnChildChanged(EventArgs.Empty);
    }

    private void btnRemove_Click(object sender, RoutedEventArgs e)
    {
      var rule = (ColumnPositionRule)((ImageButton)sender).Tag;

      var index = this.PositionRules.IndexOf(rule);
      // Removes the clicked rule and every rule after it, walking from the end so earlier indexes
      // stay valid. For example, with four rules and the third one clicked (index 2), items 3 and
      // then 2 are removed, leaving two.
      for (var i = this.PositionRules.Count - 1; i >= index; i--)
      {
        this.PositionRules.Remove(this.PositionRules[i]);
      }

      // The first remaining row may have changed, so the Then labels are recomputed.
      this.SetThenLabelsVisibility();
      this.GetContext().NotifyPropertiesChanged();
    }

    private void btnRemove_MouseEnter(object sender, MouseEventArgs e)
    {
      var rule = (ColumnPositionRule)((ImageButton)sender).Tag;
      // Dims the same rows that a click would remove, which previews the cascade.
      this.SetItemsTransparency(rule, isTransparent: true);
    }

    private void btnRemove_MouseLeave(object sender, MouseEventArgs e)
    {
      var rule = (ColumnPositionRule)((ImageButton)sender).Tag;
      this.SetItemsTransparency(rule, isTransparent: false);
    }

    private void btnAdd_Click(object sender, RoutedEventArgs e)
    {
      // A new rule starts blank and fails Validate until its column is chosen.
      this.PositionRules.Add(new ColumnPositionRule());
      this.GetContext().NotifyPropertiesChanged();
    }

    private void SetThenLabelsVisibility()
    {
      foreach (ColumnPositionRule rule in this.ctlRules.Items)
      {
        var ctlThen = WpfUtil.FindItemControl<TextBlock>(this.ctlRules, rule, "Then", true);
        // Only the first row hides its Then label, because it has no previous rule.
        var visible = rule != this.ctlRules.Items[0];
        WpfUtil.SetVisibility(visible, ctlThen);
      }
    }

    private void SetItemsTransparency(ColumnPositionRule fromItem, bool isTransparent)
    {
      var index = this.PositionRules.IndexOf(fromItem);
      // A rule not in the list (IndexOf returns -1) changes nothing.
      if (index == -1)
      {
        return;
      }

      for (var i = index; i <= this.PositionRules.Count - 1; i++)
      {
        var item = this.PositionRules[i];
        this.SetItemTransparency(item, isTransparent);
      }
    }

    private void SetItemTransparency(ColumnPositionRule item, bool isTransparent)
    {
      // An opacity of 0.35 marks rows about to be removed and 1.0 restores them. All six named
      // parts of the row are set so the whole row fades together.
      var transparency = isTransparent ? 0.35 : 1.0;
      WpfUtil.FindItemControl<TextBlock>(this.ctlRules, item, "Then", true).Opacity = transparency;
      WpfUtil.FindItemControl<TextBlock>(this.ctlRules, item, "OptionalIf", true).Opacity = transparency;
      WpfUtil.FindItemControl<MissableComboBox>(this.ctlRules, item, "ColumnName", true).Opacity = transparency;
      WpfUtil.FindItemControl<TextBlock>(this.ctlRules, item, "Is", true).Opacity = transparency;
      WpfUtil.FindItemControl<EnumComboBox>(this.ctlRules, item, "Position", true).Opacity = transparency;
      WpfUtil.FindItemControl<MissableComboBox>(this.ctlRules, item, "AfterColumnName", true).Opacity = transparency;
    }

    #endregion

    #region Properties

    public ColumnPositionRuleCollection PositionRules
    {
      get { return (ColumnPositionRuleCollection)this.ctlRules.ItemsSource; }
      set
      {
        // Clearing ItemsSource first forces ctlRules to drop and regenerate its containers even
        // when the same collection is assigned again, which raises StatusChanged again for the
        // combo setup.
        this.ctlRules.ItemsSource = null;
        this.ctlRules.ItemsSource = value;
      }
    }

    #endregion
  }
}
