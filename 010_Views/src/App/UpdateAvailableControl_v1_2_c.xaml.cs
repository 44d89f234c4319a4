/*
 * Shows one of three update-status layouts (a message border, a primary border or a details grid),
 * chosen from StatusState queries. UpdateView is the only rendering path. It runs on Loaded and
 * again after each link handler has changed state through SessionReset or StatusState, so the
 * visible layout always follows the latest state.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace App
{
    internal sealed partial class StatusPage : UserControl
    {

        /// <summary>
        /// CTOR.
        /// </summary>
        public StatusPage()
        {
            this.InitializeComponent();
            // The first render waits until the control is loaded. Loaded can fire again when the
            // control is re-added to the tree, and each time it rebuilds the view.
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateView();
        }

        private void HelpLink_Click(object sender, RoutedEventArgs e)
        {
            Navigator.ShowHelp(true);
        }

        private void CancelLink_Clicked(object sender, RoutedEventArgs e)
        {
            SessionReset.DockWindow();
            // Docking can change what the StatusState queries return, so the view is rebuilt right
            // away.
            UpdateView();
        }

        private void RemindMeLaterLink_Clicked(object sender, RoutedEventArgs e)
        {
            StatusState.RemindMeLater();
            // Redrawing after the state change normally moves the view into the primary-border
            // branch or the remind-later message branch.
            UpdateView();
        }

        /// <summary>
        /// Shows the display boxes that fit the current state and fills them in.
        /// </summary>
        public void UpdateView()
        {
            // Branches are tested in order and the first match wins. If a failed check and an
            // out-of-grace-period update are both true, the first message branch is shown.
            if (StatusState.IsInstallingUpdate() ||
                StatusState.HasUpdateCheckedFailed() ||
                StatusState.IsUpdateMissingFromServer())
            {
                WpfUtil.SetVisibility(false, PrimaryBorder, DetailsGrid);
                WpfUtil.SetVisibility(true, MessageBorder);
                MessageText.Text = LocalizedStrings.GetString(579576250);
                MessageText.TextWrapping = TextWrapping.NoWrap;

                // Titles are chosen in a different order than the outer test. When the update is
                // both missing and installing, the missing title wins.
                if (StatusState.IsUpdateMissingFromServer())
                {
                    MessageTitle.Text = LocalizedStrings.GetString(579576175);
                }
                else if (StatusState.HasUpdateCheckedFailed())
                {
                    MessageTitle.Text = LocalizedStrings.GetString(579576065);
                }
                else if (StatusState.IsInstallingUpdate())
                {
                    MessageTitle.Text = LocalizedStrings.GetString(579576113);
                }

                WpfUtil.SetVisibility(true, KeyBox);
                KeyBox.Text = StatusState.GetHelpLinkText();
                KeyBox.ToolTip = KeyBox.Text;
            }
            else if (StatusState.IsUpdateOutsideOfGracePeriod() || StatusState.IsUpdateAfterRemindMeLaterCheck())
            {
                WpfUtil.SetVisibility(false, PrimaryBorder, DetailsGrid);
                WpfUtil.SetVisibility(true, MessageBorder);

                if (StatusState.IsUpdateOutsideOfGracePeriod())
                {
                    MessageTitle.Text = LocalizedStrings.GetString(579576035);
                }
                else if (StatusState.IsUpdateAfterRemindMeLaterCheck())
                {
                    MessageTitle.Text = LocalizedStrings.GetString(579575966);
                }

                // TextWrapping is reset to Wrap here because the first branch sets NoWrap, and
                // that setting stays on the control between calls.
                WpfUtil.SetVisibility(false, KeyBox);
                MessageText.Text = LocalizedStrings.GetString(579575995);
                MessageText.TextWrapping = TextWrapping.Wrap;
            }
            else if (StatusState.IsClickedRemindMeLater())
            {
                // Only visibility changes here. The text in the other boxes keeps its earlier
                // values.
                WpfUtil.SetVisibility(true, PrimaryBorder);
                WpfUtil.SetVisibility(false, MessageBorder, DetailsGrid);
            }
            else
            {
                WpfUtil.SetVisibility(true, DetailsGrid);
                WpfUtil.SetVisibility(false, MessageBorder, PrimaryBorder);

                // If neither date condition holds, DateText keeps the text from an earlier call.
                if (StatusState.IsUpdateRunDueDateExpired())
                {
                    // The grace-period end date fills the {0} slot of the format string, written
                    // as a short date in the current culture.
                    DateText.Text = string.Format(LocalizedStrings.GetString(579575934), StatusState.GetEndDateOfUpdateGracePeriod().ToShortDateString());
                }
                else if (StatusState.IsNextUpdateRunDateSet())
                {
                    DateText.Text = string.Format(LocalizedStrings.GetString(579575836), StatusState.GetAvailableVersionToInstall());
                }

                DetailOneBox.Text = StatusState.GetReleaseNotes();
                DetailOneBox.ToolTip = DetailOneBox.Text;
                DetailTwoBox.Text = StatusState.GetHelpLinkText();
                DetailTwoBox.ToolTip = DetailTwoBox.Text;
            }
        }
    }
}
