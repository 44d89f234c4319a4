/*
 * A WPF control that edits an ordered list of Rule objects. The list box's ItemsSource is a
 * RuleCollection, and each rule is shown as a WhenRuleRow. Settings kept in fields are pushed into
 * every row once item containers are generated. The setters for column names, parameter provider
 * and enabled state also push at once into rows that already exist. Row events change the
 * collection and then refresh each row's first/last/single edit state. Validate must pass before
 * the rules are used, and two notifications report changes: RulesChanged on add or delete, and an
 * items-changed delegate on any change to the list box items.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Views
{
    /// <summary>
    /// Interaction logic for ColumnSelector.xaml
    /// </summary>
    internal sealed partial class ColumnSelector : UserControl
    {
        #region Fields

        /// <summary>
        /// Null until SetDataset is called; rows receive it only when it is calculated and
        /// ValueSource is Default.
        /// </summary>
        private MetaDataset? metaDataset;
        /// <summary>
        /// Resolved once at construction; it becomes the placeholder text of each row and is
        /// upper-cased inside one validation message.
        /// </summary>
        private string thenKeyword = ResourceStrings.ResolveString(548596051);
        /// <summary>
        /// Passed to each row as whether its placeholder is shown.
        /// </summary>
        private bool isReadOnly;
        /// <summary>
        /// Passed to each row as its dialog mode, and gates whether dataset metadata is applied to
        /// rows.
        /// </summary>
        private ExportScope valueSource;
        /// <summary>
        /// Passed to each row as its current parameter name.
        /// </summary>
        private string expressionFilter = string.Empty;
        /// <summary>
        /// Read only by Validate, which then rejects a null or empty rule collection.
        /// </summary>
        private bool isRuleRequired;
        private IEnumerable<string>? columnNames;
        private Func<string, ParameterBase>? parameterProvider;
        /// <summary>
        /// Defaults to true, so rows allow parameter editing until the property is set otherwise.
        /// </summary>
        private bool areRulesEnabled = true;
        /// <summary>
        /// Holds the one drop indicator shown; null means none is shown.
        /// </summary>
        private ResizeGuideAdorner? insertPointAdorner;
        /// <summary>
        /// Set by DragLeave and cleared by DragOver; a queued dispatcher callback reads it to
        /// decide whether to hide the drop indicator.
        /// </summary>
        private bool reordering;

        #endregion Fields

        #region Events

        /// <summary>
        /// A plain delegate, not an event, so handlers are attached only through
        /// AddItemsChangedHandler and RemoveItemsChangedHandler.
        /// </summary>
        private EventHandler? onItemsChanged;

        #endregion Events

        #region Constructors

        /// <summary>
        /// Constructs a new ColumnSelector.
        /// </summary>
        public ColumnSelector()
        {
            // Must run before the subscriptions below, because lsbColumns is created by the XAML.
            this.InitializeComponent();

            // Container generation runs again after SetRules resets ItemsSource, so this is where
            // new rows get their settings.
            this.lsbColumns.ItemContainerGenerator.StatusChanged += this.ItemsSourceGenerator_StatusChanged;

            ((INotifyCollectionChanged)this.lsbColumns.Items).CollectionChanged += this.OnLsbColumnsCollectionChanged;
        }

        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// Acts only when the status reaches ContainersGenerated; other status changes are ignored.
        /// </summary>
        private void ItemsSourceGenerator_StatusChanged(object? sender, EventArgs e)
        {
            if (this.lsbColumns.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                // The foreach casts every list item to Rule, so the items source must hold only
                // Rule objects.
                foreach (Rule rule in this.lsbColumns.Items)
                {
                    // Returns null for items whose container has not been generated, and those
                    // rows are skipped.
                    WhenRuleRow row = WpfUtil.FindItemControl<WhenRuleRow>(this.lsbColumns, rule, ResourceStrings.ResolveString(548596040), true);

                    if (row != null)
                    {
                        // Metadata reaches rows only for a calculated dataset with the Default
                        // scope; otherwise rows keep what they have.
                        if (MetaDataset.IsCalculated(this.metaDataset)
                            && this.ValueSource == ExportScope.Default)
                        {
                            row.ApplyMetaData(this.metaDataset);
                        }

                        // All settings are read from the current field values, so a row generated
                        // after any setter call still gets the latest values.
                        row.SetParameterNames(this.GetColumnNames());
                        row.SetCurrentParameterName(this.GetExpressionFilter());
                        row.SetAllowEditParameters(this.AreRulesEnabled);
                        row.SetFindParameterCallback(this.GetParameterProvider());
                        row.SetDialogMode(this.ValueSource);
                        row.SetPlaceholderText(this.ThenKeyword);
                        row.SetPlaceholderShown(this.IsReadOnly);
                    }
                }

                // Runs after every row is configured so the move and delete controls reflect the
                // final positions.
                this.UpdateSelectorControlStates();
            }
        }

        /// <summary>
        /// Requires SetRules to have been called, because the new rule is added through the
        /// IList&lt;Rule&gt; view of the current ItemsSource.
        /// </summary>
        private void btnAddColumn_Click(object sender, RoutedEventArgs e)
        {
            Rule rule = new Rule();

            ((IList<Rule>)this.GetRules()).Add(rule);
            // Scrolling brings the new row into view so its container is generated and configured
            // by the StatusChanged handler.
            WpfUtil.ScrollToItem(this.lsbColumns, rule);

            // Raise the event: rules changed.
            this.OnRulesChanged(EventArgs.Empty);
        }

        private void RuleRow_Added(object sender, EventArgs e)
        {
            // Raise the event: items changed.
            this.OnItemsChanged(EventArgs.Empty);
        }

        private void RuleRow_Deleted(object sender, EventArgs e)
        {
            // The sender must be a WhenRuleRow; its Rule is what gets removed from the collection.
            WhenRuleRow rowToRemove = (WhenRuleRow)sender;
            ((IList<Rule>)this.GetRules()).Remove(rowToRemove.Rule);

            // Deleting can change which rows are first or last. For example, removing C from A, B,
            // C makes B the last row.
            this.UpdateSelectorControlStates();

            // Raise the event: rules changed.
            this.OnRulesChanged(EventArgs.Empty);
        }

        private void RuleRow_MoveUp(object sender, EventArgs e)
        {
            WhenRuleRow row = (WhenRuleRow)sender;

            // Edit states are refreshed only when MoveUp reports that the rule was moved.
            if (this.GetRules().MoveUp(row.Rule))
            {
                this.UpdateSelectorControlStates();
            }
        }

        private void RuleRow_MoveDown(object? sender, EventArgs e)
        {
            WhenRuleRow row = (WhenRuleRow)sender!;

            // Same as MoveUp; moves do not raise RulesChanged.
            if (this.GetRules().MoveDown(row.Rule))
            {
                this.UpdateSelectorControlStates();
            }
        }

        #endregion Event Handlers

        #region Private Methods

        /// <summary>
        /// Recomputes each row's position flags from the current item order. For rules A, B, C the
        /// flags are A (first), B (neither) and C (last). A single rule gets first, last and single
        /// all true. An empty list runs no iterations, so the index lookups are never reached.
        /// </summary>
        private void UpdateSelectorControlStates()
        {
            foreach (Rule rule in this.lsbColumns.Items)
            {
                WhenRuleRow row = WpfUtil.FindItemControl<WhenRuleRow>(this.lsbColumns, rule, ResourceStrings.ResolveString(548596040), true);
                // Items holds objects, so == compares references here rather than rule contents.
                bool isFirst = (rule == this.lsbColumns.Items[0]);
                bool isLast = (rule == this.lsbColumns.Items[this.lsbColumns.Items.Count - 1]);
                bool isSingleItem = this.lsbColumns.Items.Count == 1;
                // Rows whose containers have not been generated are skipped.
                if (row != null)
                {
                    row.ApplyEditState(isFirst, isLast, isSingleItem);
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only enables lblExpression; rows already shown receive the dataset at the next container
        /// generation.
        /// </summary>
        public void SetDataset(MetaDataset metaDataset)
        {
            this.metaDataset = metaDataset;
            this.lblExpression.IsEnabled = MetaDataset.IsCalculated(this.metaDataset);
        }

        /// <summary>
        /// Select first when rule text box in view.
        /// </summary>
        public void ScrollToFirstRule()
        {
            // First() throws when the collection is empty, so at least one rule must exist.
            WpfHelpers.ScrollToItem(
                this.lsbColumns, this.GetRules().First(), ResourceStrings.ResolveString(548596040));
        }

        /// <summary>
        /// Validates the user's row content.
        /// </summary>
        /// <returns>True if the rules are valid; otherwise false.</returns>
        public bool Validate(Action? invalidAction)
        {
            // Comes before the null check, so a null collection fails only when a rule is
            // required; otherwise it passes at the next check.
            if (this.IsRuleRequired && CollectionUtil.IsListNullOrEmpty(this.GetRules()))
            {
                if (invalidAction != null)
                {
                    invalidAction();
                }
                this.lblExpression.Focus();
                MessageDialogs.ShowError($"You must specify at least one conversion.", this);
                return false;
            }

            if (this.GetRules() == null)
            {
                return true;
            }

            foreach (Rule rule in this.GetRules())
            {
                // A rule whose If is empty or whitespace is rejected before the duplicate check.
                if (string.IsNullOrWhiteSpace(rule.If))
                {
                    if (invalidAction != null)
                    {
                        invalidAction();
                    }
                    WpfHelpers.ScrollToItem(this.lsbColumns, rule, ResourceStrings.ResolveString(548595986));
                    MessageDialogs.ShowError($"Please give a name or value (constant or expression) to search for.", this);
                    return false;
                }

                // A case-sensitive comparison. If "Yes" with a constant Then of "Yes" fails; a
                // Then of "yes", or an expression Then of "Yes", passes.
                bool isConditionNotHandled = string.Compare(rule.If, rule.Then.Value, ignoreCase: false) == 0 &&
                        rule.Then.Type == TypifiedExpressionType.Constant;
                if (isConditionNotHandled)
                {
                    if (invalidAction != null)
                    {
                        invalidAction();
                    }
                    WpfHelpers.ScrollToItem(this.lsbColumns, rule, ResourceStrings.ResolveString(548595986));
                    MessageDialogs.ShowError($"The {this.ThenKeyword.ToUpper()} condition does nothing. Please change it to change something.", this);
                    return false;
                }
            }

            // The message uses "item" for exactly one duplicate and "items" otherwise, and scrolls
            // to the first rule whose If matches the first duplicate.
            RuleCollection duplicateColumns = this.GetRules().GetDuplicates();
            if (!CollectionUtil.IsListNullOrEmpty(duplicateColumns))
            {
                string message = string.Format(
                    ResourceStrings.ResolveString(548595939),
                    duplicateColumns.Count == 1 ? "item" : "items",
                    duplicateColumns.ToCommaDelimitedString());

                if (invalidAction != null)
                {
                    invalidAction();
                }
                WpfHelpers.ScrollToItem(
                    this.lsbColumns,
                    this.GetRules().First(t => t.If == duplicateColumns[0].If),
                    ResourceStrings.ResolveString(548595986));
                MessageDialogs.ShowError(message, this);
                return false;
            }

            return true;
        }

        public RuleCollection GetRules()
        {
            // Returns null before SetRules has been called; any other ItemsSource type makes the
            // cast throw.
            return (RuleCollection)this.lsbColumns.ItemsSource;
        }

        public void SetRules(RuleCollection rules)
        {
            // Clearing first makes the list box regenerate its containers even when the same
            // collection instance is passed again, so rows are reconfigured.
            this.lsbColumns.ItemsSource = null;
            this.lsbColumns.ItemsSource = rules;
        }

        #endregion Public Methods

        #region Properties

        public string ExpressionText
        {
            get { return this.lblExpression.Text; }
            set { this.lblExpression.Text = value; }
        }

        /// <summary>
        /// This setter and those of IsReadOnly, ValueSource and SetExpressionFilter only store the
        /// value; rows see it at the next container generation.
        /// </summary>
        public string ThenKeyword
        {
            get { return this.thenKeyword; }
            set { this.thenKeyword = value; }
        }

        public bool IsReadOnly
        {
            get { return this.isReadOnly; }
            set { this.isReadOnly = value; }
        }

        public ExportScope ValueSource
        {
            get { return this.valueSource; }
            set { this.valueSource = value; }
        }

        public string GetExpressionFilter()
        {
            return this.expressionFilter;
        }

        public void SetExpressionFilter(string expressionFilter)
        {
            this.expressionFilter = expressionFilter;
        }

        public bool IsRuleRequired
        {
            get { return this.isRuleRequired; }
            set { this.isRuleRequired = value; }
        }

        #endregion Properties

        #region Protected Methods

        /// <summary>
        /// Raises the <see cref="RulesChanged"/> event.
        /// </summary>
        /// <param name="e">A <see cref="System.EventArgs"/> that contain the event data.</param>
        protected void OnRulesChanged(EventArgs e)
        {
            // Raise the event.
            this.RulesChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Notifies the handlers registered for item changes.
        /// </summary>
        /// <param name="e">A <see cref="System.EventArgs"/> that contain the event data.</param>
        protected void OnItemsChanged(EventArgs e)
        {
            // Does nothing when no handler has been added.
            this.onItemsChanged?.Invoke(this, e);
        }

        #endregion Protected Methods

        #region Event Handlers

        /// <summary>
        /// Fires for every change to the list box items, including the reset that SetRules causes.
        /// </summary>
        private void OnLsbColumnsCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.OnItemsChanged(EventArgs.Empty);
        }

        private void RuleRow_ValueDragFired(object? sender, EventArgs e)
        {
            WhenRuleRow row = (WhenRuleRow)sender!;
            // Starts a move drag that carries the row's Rule as its data.
            DragDrop.DoDragDrop(row, row.Rule, DragDropEffects.Move);
        }

        private void lsbColumnsRules_DragLeave(object? sender, DragEventArgs e)
        {
            // Marks that the drag left a row, so the pending hide in DragOver is cancelled.
            this.reordering = true;
        }

        private void lsbColumnsRules_DragOver(object? sender, DragEventArgs e)
        {
            // Only drags that carry a Rule are handled; the sender must be a WhenRuleRow.
            if (e.Data.GetDataPresent(typeof(Rule)))
            {
                WhenRuleRow row = (WhenRuleRow)sender!;

                this.reordering = false;

                // The hide is deferred to the dispatcher. It happens only if no DragLeave set
                // reordering again before the callback runs.
                row.Dispatcher.BeginInvoke(() =>
                {
                    if (!this.reordering)
                    {
                        this.HideDropIndicator();
                    }
                });
                e.Handled = true;
            }
        }

        #region Drag-n-drop

        /// <summary>
        /// Provides visual feedback when an item is dragged and a dragover effect is fired.
        /// By adding and removing the adorner to the drop target location.
        /// </summary>
        /// <param name="location">The WhenRuleRow.</param>
        /// <param name="before">Whether the item should be inserted before (true) or after (false) the target location.</param>
        public void ShowDropIndicator(
            WhenRuleRow location,
            bool before)
        {
            // While an indicator is shown, calls for any other location are ignored until
            // HideDropIndicator clears it.
            if (this.insertPointAdorner != null)
            {// Only allow one at a time.
                return;
            }

            this.insertPointAdorner = new ResizeGuideAdorner(
                location,
                before,
                0,
                0,
                null);
            location.BringIntoView();
            // The adorner is added to this control's adorner layer, and Hide removes it from that
            // same layer.
            AdornerLayer.GetAdornerLayer(this).Add(this.insertPointAdorner);
        }

        /// <summary>
        /// Provides visual feedback when an item is dragged and a dragover effect is fired.
        /// By adding and removing the adorner to the drop target location.
        /// </summary>
        public void HideDropIndicator()
        {
            // Does nothing when no indicator is shown, so it can be called repeatedly.
            if (this.insertPointAdorner != null)
            {
                AdornerLayer.GetAdornerLayer(this).Remove(this.insertPointAdorner);
                this.insertPointAdorner = null;
            }
        }

        #endregion Drag-n-drop

        #region IColumnSelectorComponent

        public IEnumerable<string>? GetColumnNames()
        {
            return this.columnNames;
        }

        /// <summary>
        /// Updates rows that are already generated at once; rows generated later pick the value up
        /// in the StatusChanged handler.
        /// </summary>
        public void SetColumnNames(IEnumerable<string>? columnNames)
        {
            this.columnNames = columnNames;
            if (this.lsbColumns.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (Rule item in this.lsbColumns.Items)
                {
                    WhenRuleRow? row = WpfUtil.FindItemControl<WhenRuleRow>(this.lsbColumns, item, ResourceStrings.ResolveString(548596040), true);
                    if (row != null)
                    {
                        row.SetParameterNames(this.columnNames);
                    }
                }
            }
        }

        public Func<string, ParameterBase>? GetParameterProvider()
        {
            return this.parameterProvider;
        }

        /// <summary>
        /// Follows the same pattern as SetColumnNames: existing rows get the callback now, and
        /// later rows get it at container generation.
        /// </summary>
        public void SetParameterProvider(Func<string, ParameterBase>? parameterProvider)
        {
            this.parameterProvider = parameterProvider;
            if (lsbColumns.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (Rule item in lsbColumns.Items)
                {
                    WhenRuleRow? row = WpfUtil.FindItemControl<WhenRuleRow>(lsbColumns, item, ResourceStrings.ResolveString(548596040), true);
                    if (row != null)
                    {
                        row.SetFindParameterCallback(this.parameterProvider);
                    }
                }
            }
        }

        public bool AreRulesEnabled
        {
            get => areRulesEnabled;
            set
            {
                // The new value is stored before the rows are updated, so rows generated later
                // also receive it.
                areRulesEnabled = value;
                if (lsbColumns.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    foreach (Rule item in lsbColumns.Items)
                    {
                        WhenRuleRow? row = WpfUtil.FindItemControl<WhenRuleRow>(lsbColumns, item, ResourceStrings.ResolveString(548596040), true);
                        if (row != null)
                        {
                            row.SetAllowEditParameters(areRulesEnabled);
                        }
                    }
                }
            }
        }
        #endregion

        #endregion Event Handlers

        #region Public Events

        /// <summary>
        /// Fired when a rule was added or deleted.
        /// </summary>
        public event EventHandler? RulesChanged;

        public void AddItemsChangedHandler(EventHandler handler)
        {
            // Adding the same handler twice makes it run twice per notification.
            this.onItemsChanged = (EventHandler?)System.Delegate.Combine(this.onItemsChanged, handler);
        }

        public void RemoveItemsChangedHandler(EventHandler handler)
        {
            // Delegate.Remove removes the last added occurrence of the handler and leaves the
            // delegate unchanged when the handler is not present.
            this.onItemsChanged = (EventHandler?)System.Delegate.Remove(this.onItemsChanged, handler);
        }

        #endregion Public Events
    }
}
