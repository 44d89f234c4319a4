/*
 * Shows at most 99 computation warnings and remembers the full count, so an overflow text can
 * report how many were left out. SetWarnings stores both the list and the count, then calls
 * UpdateControls, which enables the copy-all button and sets the overflow text. Copy buttons take
 * their warning from their Tag, while copy-all joins the shown warnings. After each container
 * generation pass, the last warning's named border gets a uniform margin.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.Util;

namespace Views
{
    /// <summary>
    /// Lists computation warnings and copies them to the clipboard.
    /// </summary>
    internal sealed partial class WarningListView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Length of the array last given to SetWarnings, before it is cut to 99.
        /// </summary>
        private int totalWarningCount;

        public WarningListView()
        {
            InitializeComponent();
            warningList.ItemContainerGenerator.StatusChanged += OnItemContainerStatusChanged;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// Runs on each generation pass, so the margin is set again whenever ItemsSource changes.
        /// </summary>
        private void OnItemContainerStatusChanged(object sender, EventArgs e)
        {
            var generator = sender as System.Windows.Controls.ItemContainerGenerator;
            if (generator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                if (!CollectionUtil.IsListNullOrEmpty(GetWarnings()))
                {
                    var border = WpfUtil.FindItemControl<System.Windows.Controls.Border>(warningList, GetWarnings().Last(), ResourceStrings.GetString(-1197661652), true);
                    if (border != null)
                    {
                        border.Margin = new Thickness(5);
                    }
                }
            }
        }

        private void OnCopyWarningClick(object sender, RoutedEventArgs e)
        {
            ClipboardHelper.Copy(((Morph.CSContracts.Computations.ComputationWarning)((Morph.Controls.ImageButton)sender).Tag).ToString(), this);
        }

        private void OnCopyAllClick(object sender, RoutedEventArgs e)
        {
            var text = GetAllWarningsText();
            if (!string.IsNullOrEmpty(text))
            {
                ClipboardHelper.Copy(text, this);
            }
        }

        private void UpdateControls()
        {
            WpfUtil.EnableControls(!CollectionUtil.IsListNullOrEmpty(GetWarnings()), copyButton);
            // Example: with 150 warnings the list shows 99 of them, and the overflow text is
            // formatted with 51.
            if (totalWarningCount > 99)
            {
                overflowText.Text = string.Format(ResourceStrings.GetString(-1197628600), totalWarningCount - 99);
                WpfUtil.SetVisibility(true, overflowText);
            }
            else
            {
                WpfUtil.SetVisibility(false, overflowText);
            }
        }

        public string GetAllWarningsText()
        {
            var builder = new StringBuilder();
            var warnings = GetWarnings();
            // Two AppendLine calls leave a blank line between warnings and none after the last;
            // for three warnings the result is w1, a blank line, w2, a blank line, w3.
            for (var i = 0; i <= warnings.Length - 1; i++)
            {
                builder.Append(warnings[i]);
                if (i < warnings.Length - 1)
                {
                    builder.AppendLine();
                    builder.AppendLine();
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns the shown array of at most 99 warnings, not everything passed to SetWarnings, or
        /// null when ItemsSource is null.
        /// </summary>
        public Morph.CSContracts.Computations.ComputationWarning[] GetWarnings()
        {
            return warningList.ItemsSource as Morph.CSContracts.Computations.ComputationWarning[];
        }

        public void SetWarnings(Morph.CSContracts.Computations.ComputationWarning[] warnings)
        {
            if (warnings != null)
            {
                totalWarningCount = warnings.Length;
                // Take(99) limits what is displayed and copied, while totalWarningCount keeps the
                // full length for the overflow text.
                warningList.ItemsSource = warnings.Take(99).ToArray();
            }
            else
            {
                totalWarningCount = 0;
                warningList.ItemsSource = null;
            }
            UpdateControls();
        }
    }
}
