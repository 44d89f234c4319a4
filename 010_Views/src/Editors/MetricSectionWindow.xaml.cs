using System;
using Morph.CSContracts.Boards.Metric;
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// Interaction logic for MetricSectionWindow.xaml.
    /// </summary>
    internal sealed partial class MetricSectionWindow : DialogWindowBase
    {
        /// <summary>
        /// Metric section.
        /// </summary>
        private MetricSection section;

        /// <summary>
        /// Constructor.
        /// </summary>
        public MetricSectionWindow()
        {
            InitializeComponent();

            // The row count can only be chosen from the list built by IntList(1, 2, 1).
            rowCountBox.ItemsSource = CollectionUtil.IntList(1, 2, 1);
        }

        /// <summary>
        /// Gets the metric section.
        /// </summary>
        /// <returns>Metric section.</returns>
        public MetricSection GetSection()
        {
            return section;
        }

        /// <summary>
        /// Sets the metric section.
        /// </summary>
        /// <param name="value">Metric section.</param>
        public void SetSection(MetricSection value)
        {
            section = value;
        }

        /// <summary>
        /// Invoked when window is initialized.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        /// <summary>
        /// Invoked when the window is loaded.
        /// </summary>
        private void OnLoaded(object v, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMaximizeButton(this);
            WpfUtil.RemoveWindowMinimizeButton(this);

            LoadValues();
        }

        /// <summary>
        /// Invoked when OK is clicked.
        /// </summary>
        private void OnOkClick(object v, RoutedEventArgs e)
        {
            // The section is changed only after both checks pass, so a dialog that is cancelled or
            // fails validation leaves it as it was.
            if (!ValidateInput())
            {
                return;
            }

            // The section object passed in is edited in place, so callers see the new values even
            // though ShowModal also returns it.
            GetSection().DisplayName = GetName();
            GetSection().RowCount = GetRowCount();

            DialogResult = true;
        }

        /// <summary>
        /// Loads values into the control.
        /// </summary>
        private void LoadValues()
        {
            SetName(GetSection().DisplayName);
            // A null row count in the section shows as 1, so a new section saves 1 unless the user
            // picks another value.
            SetRowCount(GetSection().RowCount ?? 1);
        }

        /// <summary>
        /// Validates values in input boxes.
        /// </summary>
        /// <returns>True if validation succeeds.</returns>
        private bool ValidateInput()
        {
            if (!nameBox.ValidateRequired(LocalizedStrings.mal(977393874), false, null))
            {
                return false;
            }
            if (!rowCountBox.ValidateRequired(LocalizedStrings.mal(977489562), null))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the name entered by the user.
        /// </summary>
        /// <returns>Name.</returns>
        private string GetName()
        {
            // Surrounding whitespace is trimmed away before saving. Text is assumed to be
            // non-null, since Trim is called on it directly.
            return nameBox.Text.Trim();
        }

        /// <summary>
        /// Sets the name.
        /// </summary>
        /// <param name="value">Name.</param>
        private void SetName(string value)
        {
            nameBox.Text = value;
        }

        /// <summary>
        /// Gets the number of rows.
        /// </summary>
        /// <returns>Number of rows.</returns>
        private int? GetRowCount()
        {
            // The unboxing cast gives null when nothing is selected and throws if an item is not
            // an int.
            return (int?)rowCountBox.SelectedItem;
        }

        /// <summary>
        /// Sets the number of rows.
        /// </summary>
        /// <param name="value">Number of rows.</param>
        private void SetRowCount(int? value)
        {
            rowCountBox.SelectedItem = value;
        }

        /// <summary>
        /// Loads settings for a metric section.
        /// </summary>
        /// <param name="section">Metric section.</param>
        /// <param name="owner">Owner window.</param>
        /// <returns>Metric section if user clicks OK; otherwise null.</returns>
        public static MetricSection ShowModal(MetricSection section, Window owner)
        {
            if (section == null)
            {
                // With no section given, a new one is created and filled in, so this path produces
                // a new section.
                section = new MetricSection();
            }
            var w = new MetricSectionWindow();
            w.SetSection(section);
            w.Owner = owner;
            var ret = w.ShowDialog();
            return ret == true ? w.GetSection() : null;
        }

        /// <summary>
        /// Loads settings for a metric section.
        /// </summary>
        /// <param name="owner">Owner window.</param>
        /// <returns>Metric section if user clicks OK; otherwise null.</returns>
        public static MetricSection ShowModal(Window owner)
        {
            return ShowModal(null, owner);
        }
    }
}
