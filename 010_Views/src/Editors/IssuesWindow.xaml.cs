using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts.Boards.Issues;

namespace Editors
{
    /// <summary>
    /// Interaction logic for IssuesWindow.xaml.
    /// </summary>
    internal sealed partial class IssuesWindow : DialogWindowBase
    {
        /// <summary>
        /// Issues.
        /// </summary>
        private List<Issue> issues;

        /// <summary>
        /// Constructor.
        /// </summary>
        public IssuesWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the issues.
        /// </summary>
        /// <returns>Issues.</returns>
        public List<Issue> GetIssues()
        {
            return issues;
        }

        /// <summary>
        /// Sets the issues.
        /// </summary>
        /// <param name="value">Issues.</param>
        private void SetIssues(List<Issue> value)
        {
            issues = value;
        }

        /// <summary>
        /// Invoked when the window is loaded.
        /// </summary>
        private void OnLoaded(object v, RoutedEventArgs e)
        {
            // The choices are fixed strings set at load time; the selection is never written back
            // to the issues list.
            itemBox.ItemsSource = new[] { LocalizedStrings.mal(977392916), LocalizedStrings.mal(977392896), LocalizedStrings.mal(977392883) };
        }

        /// <summary>
        /// Invoked when OK is clicked.
        /// </summary>
        private void OnOkClick(object v, RoutedEventArgs e)
        {
            // OK only closes the dialog, and the issues list passed in is not changed.
            DialogResult = true;
        }

        /// <summary>
        /// Loads window.
        /// </summary>
        /// <param name="issue">Issues.</param>
        /// <param name="owner">Owner window.</param>
        /// <returns>True if user clicks OK; otherwise false.</returns>
        public static bool ShowModal(List<Issue> issue, Window owner)
        {
            var w = new IssuesWindow();
            w.SetIssues(issue);
            w.Owner = owner;
            var ret = w.ShowDialog();
            // ShowDialog returns a nullable bool; closing the window any other way counts as
            // false.
            return ret == true;
        }
    }
}
