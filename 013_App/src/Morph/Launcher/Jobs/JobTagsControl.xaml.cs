/*
 * Shows every tag from the global configuration as a selectable list and ticks the ones the Job
 * already carries. Apply replaces the Job's tags with the ticked ones, so a job tag missing from
 * the configuration is dropped. A label is shown when the configuration defines no tags. After the
 * tags dialog reports changes, the list is rebuilt from the Job, and unapplied ticks are lost.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Scheduler;


namespace Morph.Launcher.Jobs
{
    /// <summary>
    /// Interaction logic for JobTagsControl.xaml
    /// </summary>
    internal partial class JobTagsControl : UserControl
    {
        #region Initialization
        public JobTagsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ShowTagsDialog returns true only when changes were made. Only then is the list rebuilt
        /// from the configuration and the Job's current tags.
        /// </summary>
        private void btnManageTags_Click(object sender, RoutedEventArgs e)
        {
            // Manage tags
            if (Global.MainWindow.ShowTagsDialog(Window.GetWindow(this)))
            {
                // Refresh tags if users have made changes
                ShowProperties();
            }
        }
        #endregion


        #region Methods
        /// <summary>
        /// Returns or sets the job.
        /// </summary>
        public JobBase Job { get; set; }

        public void ShowProperties()
        {
            // Populate items from global configuration
            ctlTags.Clear();
            // The list is cleared before the null check, so a control with no Job shows an empty
            // list.
            if (Job == null)
            {
                return;
            }
            ctlTags.AddItems(Global.Configuration.Tags);

            // Select tags
            List<string> selectedTags = new List<string>();
            // Selected tags keep the configuration's order, not the order of the Job's tags.
            foreach (string s in Global.Configuration.Tags)
            {
                if (Job.Tags.Contains(s))
                {
                    selectedTags.Add(s);
                }
            }
            ctlTags.SelectedItems = selectedTags;

            // Set availability of the controls
            SetAvailabilityOfControls();
        }

        public void Apply()
        {
            if (Job == null)
            {
                return;
            }
            Job.Tags = new StringCollection(ctlTags.SelectedItems) { ElementName = "Tag" };
        }

        private void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(CollectionUtil.IsListNullOrEmpty(Global.Configuration.Tags), lblNoTags);
        }
        #endregion
    }
}
