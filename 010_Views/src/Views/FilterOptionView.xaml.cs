/*
 * Edits one boolean column of a filter: a check box sets whether the column is used, and a
 * histogram button opens its options. RefreshFromModel copies the column into the controls,
 * ReportChanges records the differences for undo, and CommitChanges writes them back. The base
 * class's own reporting and committing run only while the box is checked.
 */
using System.Windows;
using System.Windows.Input;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Interaction logic for FilterOptionView.xaml
    /// </summary>
    internal sealed partial class FilterOptionView : FilterItemBase
    {
        public FilterOptionView()
        {
            InitializeComponent();
        }

        #region Base overrides

        /// <summary>
        /// Base state is loaded first. Then the name and check box come from the column, and the
        /// button's enabled state is brought in line with the restored check box.
        /// </summary>
        protected override void RefreshFromModel()
        {
            base.RefreshFromModel();

            this.txbFieldName.Text = GetBoolColumn().DisplayText;
            SetIsUsed(GetBoolColumn().IsUsed);
            SetDependentControlsEnabled();
        }

        /// <summary>
        /// An undo entry for IsUsed is recorded only when the check box differs from the column, so
        /// an unchanged box adds nothing.
        /// </summary>
        public override void ReportChanges(PropertyChangeCollector model)
        {
            if (GetIsUsed() !=
                GetBoolColumn().IsUsed)
            {
                model.Undo_ApplyPropertyValue(
                                              GetBoolColumn(),
                                              nameof(ColumnToAdd.IsUsed),
                                              GetBoolColumn().IsUsed,
                                              GetIsUsed());
            }

            // Settings held by the base class are reported only for a used column; unchecking the
            // box leaves them out of the change set.
            if (GetIsUsed())
            {
                base.ReportChanges(model);
            }
        }

        /// <summary>
        /// IsUsed is written back on every commit, while base settings are committed only when the
        /// column is used.
        /// </summary>
        public override void CommitChanges()
        {
            GetBoolColumn().IsUsed = GetIsUsed();

            if (GetIsUsed())
            {
                base.CommitChanges();
            }
        }

        #endregion Base overrides

        #region Control events
        private void OnHistogram_Click(object sender, RoutedEventArgs e)
        {
            ShowOptions();
        }

        private void OnIsUsedCheckBox_Clicked(object sender, RoutedEventArgs e)
        {
            SetDependentControlsEnabled();
        }

        private void OnFieldName_MouseLeftButtonDown(object sender,
                                                     MouseButtonEventArgs e)
        {
            // Setting IsChecked in code does not raise Click, so clicking the name toggles the box
            // and updates the button's enabled state here.
            this.chkIsUsed.IsChecked = !this.chkIsUsed.IsChecked;
            SetDependentControlsEnabled();
        }

        /// <summary>
        /// The histogram button is enabled exactly when the column is used.
        /// </summary>
        private void SetDependentControlsEnabled()
        {
            WpfUtil.EnableControls(
                                   GetIsUsed(),
                                   this.histogram);
        }

        #endregion Control events

        #region Control access
        public bool GetIsUsed()
        {
            return this.chkIsUsed.IsChecked.Value;
        }
        public void SetIsUsed(bool value)
        {
            this.chkIsUsed.IsChecked = value;
        }

        public bool GetBorderVisible()
        {
            return FilterItemBase.IsBorderShown(this.ItemBorder);
        }
        public void SetBorderVisible(bool value)
        {
            FilterItemBase.ShowBorder(this.ItemBorder, value);
        }

        #endregion Control access
    }
}
