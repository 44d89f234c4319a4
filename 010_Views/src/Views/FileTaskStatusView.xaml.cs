/*
 * Shows one file transfer job as a card with an icon, a title, a status message and a state
 * indicator. The constructor that takes a CardStackHost adds the card to that host. SetTask stores
 * the job and redraws everything through RefreshView. OnStatusChanged redraws only the part that
 * matches the changed property name. The close button dismisses a failed job and cancels any other
 * job.
 */
namespace Views
{
   

    internal sealed partial class FileTaskStatusView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Null until SetTask is called. Every method checks for null before it uses the job.
        /// </summary>
        private FileTransferJob task;

        public FileTaskStatusView()
        {
            InitializeComponent();
        }

        public FileTaskStatusView(CardStackHost taskView)
            : this()
        {
            // Registers the new card in the host's stack.
            taskView.AddItem(this);
        }

        public void RefreshView()
        {
            if (GetTask() != null)
            {
                TaskIcon.Source = ActionIcons.GetOperationIcon(GetTask().GetOwner());

                // Only a delete-folder job appends a separator and the job's argument to the
                // operation name.
                if (GetTask().GetOwner() == DropAction.DeleteFolder)
                {
                    TitleText.Text = ActionIcons.GetOperationName(GetTask().GetOwner()) + ResourceStrings.ResolveString(548604189) + GetTask().GetArgument();
                }
                else
                {
                    TitleText.Text = ActionIcons.GetOperationName(GetTask().GetOwner());
                }


                StatusText.Text = GetTask().GetFileTask().StatusMessage;

                UpdateStateIndicator();
            }
        }

        public void OnStatusChanged(string propertyName)
        {
            if (GetTask() != null)
            {
                // Property names are compared with resource strings. One match refreshes only the
                // message, the other refreshes the state indicator.
                if (propertyName == ResourceStrings.ResolveString(548519153))
                {
                    StatusText.Text = GetTask().GetFileTask().StatusMessage;
                }
                else if (propertyName == ResourceStrings.ResolveString(548583994))
                {
                    UpdateStateIndicator();

                    // The failed styling is applied only here, when the state changes. RefreshView
                    // does not apply it.
                    if (GetTask().GetFileTask().State == Morph.DataDrivers.FileManager.FileTaskState.Failed)
                    {
                        ShowFailedState();
                    }
                }
            }
        }


        private void ShowFailedState()
        {
            // FindResource throws when a key cannot be found in the resource lookup chain.
            StatusBorder.Background = (System.Windows.Media.Brush)FindResource(ResourceStrings.ResolveString(548476914));
            StatusBorder.BorderBrush = (System.Windows.Media.Brush)FindResource(ResourceStrings.ResolveString(548476823));
            BadgeLabel.Text = ResourceStrings.ResolveString(548519069);
            BadgeIcon.Text = ResourceStrings.ResolveString(548519051);
            BadgeIcon.Image = ResourceLoader.GetImage(ResourceStrings.ResolveString(548578027));
        }

        private void UpdateStateIndicator()
        {
            if (GetTask() != null)
            {
                // There are three cases. Completed shows the result image and stops the animation.
                // Running clears the image and animates the progress. Every other state, Failed
                // included, hides both.
                if (GetTask().GetFileTask().State == Morph.DataDrivers.FileManager.FileTaskState.Completed)
                {
                    ResultImage.Source = ResourceLoader.GetImage(ResourceStrings.ResolveString(548519101));
                    Progress.StopAnimation();

                    Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, ResultImage);
                    Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, Progress);
                }
                else if (GetTask().GetFileTask().State == Morph.DataDrivers.FileManager.FileTaskState.Running)
                {
                    // The image is cleared so that a completed icon does not remain when a job
                    // reports Running.
                    ResultImage.Source = null;
                    Progress.StartAnimation();

                    Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, ResultImage);
                    Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, Progress);
                }
                else
                {
                    ResultImage.Source = null;
                    Progress.StopAnimation();

                    Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, ResultImage, Progress);
                }
            }
        }

        private void OnDetailsClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Does nothing when no job is set.
            GetTask()?.GetProgressSink().Show();
        }

        private void OnCloseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only a failed job is dismissed. Any other state, Completed included, goes to
            // CancelOperation.
            if (GetTask() != null
                && GetTask().GetFileTask().State == Morph.DataDrivers.FileManager.FileTaskState.Failed)
            {
                GetTask()?.DismissTask();
            }
            else
            {
                GetTask()?.CancelOperation();
            }
        }

        public FileTransferJob GetTask()
        {
            return task;
        }

        public void SetTask(FileTransferJob p)
        {
            // Assigning a job always redraws the whole card.
            task = p;
            RefreshView();
        }
    }
}
