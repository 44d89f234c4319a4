using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
    /// <summary>
    /// One row of the rules list of Views.ColumnSelector: the IF text of its rule, the THEN expression, and the
    /// buttons that move the rule up or down or delete it; the grip starts the drag that reorders the rules.
    /// </summary>
    internal sealed partial class WhenRuleRow : UserControl
    {
        public static readonly DependencyProperty RuleProperty = DependencyProperty.Register(
            nameof(Rule), typeof(Rule), typeof(WhenRuleRow), new FrameworkPropertyMetadata(null, OnRuleChanged));

        private bool placeholderShown;

        public WhenRuleRow()
        {
            InitializeComponent();
        }

        public Rule Rule
        {
            get => (Rule)GetValue(RuleProperty);
            set => SetValue(RuleProperty, value);
        }

        private static void OnRuleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // The row's editors bind to the rule's If and Then.
            ((WhenRuleRow)obj).rowGrid.DataContext = args.NewValue;
        }

        /// <summary>Raised when the rule's IF or THEN is edited.</summary>
        public event EventHandler Added;

        public event EventHandler Deleted;

        public event EventHandler MoveUp;

        public event EventHandler MoveDown;

        /// <summary>Raised when the grip is dragged: the list starts the drag of the rule.</summary>
        public event EventHandler ValueDragFired;

        /// <summary>
        /// The move buttons are off for the first (up) and the last (down) rule, delete for the only one.
        /// </summary>
        public void ApplyEditState(bool isFirst, bool isLast, bool isSingleItem)
        {
            btnMoveUp.IsEnabled = !isFirst;
            btnMoveDown.IsEnabled = !isLast;
            btnDelete.IsEnabled = !isSingleItem;
        }

        public void ApplyMetaData(MetaDataset metaData)
        {
            thenEditor.ColumnNames = metaData.Dataset.FieldNames;
        }

        public void SetParameterNames(IEnumerable<string> value)
        {
            thenEditor.ParameterNames = value;
        }

        public void SetCurrentParameterName(string value)
        {
            thenEditor.CurrentParameterName = value;
        }

        public void SetAllowEditParameters(bool value)
        {
            thenEditor.AllowEditParameters = value;
        }

        public void SetFindParameterCallback(Func<string, ParameterBase> value)
        {
            thenEditor.FindParameterCallback = value;
        }

        public void SetDialogMode(ExportScope value)
        {
            thenEditor.DialogMode = value;
        }

        public void SetPlaceholderText(string value)
        {
            placeholderBlock.Text = value;
        }

        public void SetPlaceholderShown(bool value)
        {
            placeholderShown = value;
            placeholderBlock.Visibility = placeholderShown ? Visibility.Visible : Visibility.Collapsed;
        }

        private void txtIf_TextChanged(object sender, TextChangedEventArgs e)
        {
            Added?.Invoke(this, EventArgs.Empty);
        }

        private void thenEditor_Changed(object sender, EventArgs e)
        {
            Added?.Invoke(this, EventArgs.Empty);
        }

        private void btnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            MoveUp?.Invoke(this, EventArgs.Empty);
        }

        private void btnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            MoveDown?.Invoke(this, EventArgs.Empty);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            Deleted?.Invoke(this, EventArgs.Empty);
        }

        private void dragGrip_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ValueDragFired?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
