/*
 * Shows a thumbnail, title, detail, label and a percentage bar for a running operation. Each
 * setter applies its value through Dispatcher.Invoke, so a worker thread can call it and waits
 * until the UI thread has applied the change. The stop button raises Cancelled for whoever
 * listens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;


namespace Views
{
    internal sealed partial class ProgressPanel : UserControl
    {
        public ProgressPanel()
        {
            InitializeComponent();
        }

        #region Functions
        public void SetThumbnail(ImageSource value)
        {
            Dispatcher.Invoke((Action)(() =>
            {
               Thumbnail.Source = value;
            }));
        }


        public void SetLabelText(string text)
        {
          
            Dispatcher.Invoke((Action)(() =>
            {
                ProgressBar.Text = text;
            }));
            
        }

        public void SetTitle(string text)
        {
          
            Dispatcher.Invoke((Action)(() =>
            {
                TitleText.Text = text;
            }));
            
        }

        public void SetDetail(string text)
        {
          
            Dispatcher.Invoke((Action)(() =>
            {
                DetailText.Text = text;
            }));
            
        }
        public void SetProgress(int current, int total)
        {
          
            Dispatcher.Invoke((Action)(() =>
            {
                // A zero or negative total leaves the bar unchanged instead of dividing by zero.
                // For example, 3 of 12 gives 3/12*100 = 25.
                if (total > 0)
                {

                    ProgressBar.Value = (double)current / (double)total * 100;
                }
            }));
            
        }

        public bool IsStopVisible()
        {
            return StopButton.Visibility == Visibility.Visible;
        }
        public void SetStopVisible(bool value)
        {
            WpfUtil.SetVisibility(value, StopButton);
        }
        #endregion

        #region Event Handlers        
        private void OnStopClick(object sender, RoutedEventArgs e)
        {
            // Disabling the button first stops a second click from raising Cancelled again.
            WpfUtil.EnableControls(false, StopButton);
            OnCancelled(EventArgs.Empty);
        }
        #endregion

        #region Events

        public event EventHandler Cancelled;
  
        protected void OnCancelled(EventArgs e)
        {
            Cancelled?.Invoke(this, e);
        }
        #endregion
    }
}
