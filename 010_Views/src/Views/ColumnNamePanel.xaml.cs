/*
 * Shows the current column selection of a DatasetView: with exactly one selected column it puts
 * that column's name in an editable search box, and with several it hides the box and shows a
 * count instead. SetModel must run before RefreshResults, because every refresh reads the
 * selection through the stored model. Pressing Enter or the box's button raises Submitted with the
 * trimmed box text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class ColumnNamePanel : UserControl
    {
        #region Members

        private DatasetView m_model;

        #endregion

        #region Constructor

        public ColumnNamePanel()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Methods

        public void RefreshResults()
        {
            // With zero or several columns selected the box text is cleared, so a submit sends an
            // empty string unless the user types first.
            searchBox.Text = GetModel().GetSelectedColumnIndices().Count == 1 ? GetModel().GetSelectedColumnName() : string.Empty;
            resultsList.RefreshSelection();
            if (GetModel().GetSelectedColumnIndices().Count > 1)
            {
                // The count text is only rewritten for several columns; otherwise it keeps its old
                // text but UpdateVisibility hides it. Example: 3 selected columns give "3"
                // followed by the resolved resource string.
                countText.Text = $"{GetModel().GetSelectedColumnIndices().Count}{ResourceStrings.ResolveString(548474616)}";
            }
            UpdateVisibility();
        }

        public DatasetView GetModel()
        {
            return m_model;
        }

        public void SetModel(DatasetView model)
        {
            m_model = model;
            resultsList.SetColumnSource(model);
        }

        #endregion

        #region Event Handlers

        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                OnSubmitted(searchBox.Text.Trim());
                // Marking the key handled stops Enter from going on to other handlers after the
                // submit.
                e.Handled = true;
            }
        }

        private void SearchBox_ButtonClick(object sender, RoutedEventArgs e)
        {
            OnSubmitted(searchBox.Text.Trim());
        }

        #endregion

        #region Private Methods

        private void UpdateVisibility()
        {
            WpfUtil.SetVisibility(GetModel().GetSelectedColumnIndices().Count == 1, new UIElement[] { searchBox });
            WpfUtil.SetVisibility(GetModel().GetSelectedColumnIndices().Count > 1, new UIElement[] { countText });
        }

        #endregion

        #region Events

        public event StringEventHandler? Submitted;

        protected void OnSubmitted(StringEventArgs e)
        {
            Submitted?.Invoke(this, e);
        }

        protected void OnSubmitted(string text)
        {
            OnSubmitted(new StringEventArgs(text));
        }

        #endregion
    }
}
