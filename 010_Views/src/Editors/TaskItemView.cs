/*
 * Shows one progress step as a row, setting its title, status bar brush and status icons from the
 * step's Status and from whether it is cancelable. The step is passed to the constructor.
 * UpdateView must be called again whenever the step changes, because nothing here listens for
 * changes.
 */
namespace Editors
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    using Morph.CSContracts.Util;

    /// <summary>
    /// TaskItemView
    /// </summary>
    internal sealed partial class TaskItemView : 
        System.Windows.Controls.UserControl
    {
        private ProgressStep _options;

        /// <summary>
        /// Default ctor
        /// </summary>
        public TaskItemView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chains to the default constructor so the named controls exist before UpdateView uses
        /// them.
        /// </summary>
        public TaskItemView(
            ProgressStep options)
            : this()
        {
            this.SetBack(options);
            this.UpdateView();
        }

        public ProgressStep GetTaskItem()
        {
            return this._options;
        }

        private void SetBack(ProgressStep options)
        {
            this._options = options;
        }

        public void UpdateView()
        {
            // A view built with the default constructor has no step and keeps its XAML defaults.
            if (this.GetTaskItem() == null)
            {
                return;
            }

            this.TitleText.Text = this.GetTaskItem().Title;
            // Only Completed uses the completed brush, and every other status uses the default
            // one.
            this.StatusBar.Fill = this.GetTaskItem().Status == ProgressStep.DialogStatus.Completed ? (System.Windows.Media.Brush)this.FindResource("DashboardBackgroundColorCompleted") : (System.Windows.Media.Brush)this.FindResource("DashboardBackgroundColor");
            WpfUtil.SetVisibility(
                this.GetTaskItem().IsCancelable(), 
                this.CheckMark);
            WpfUtil.SetVisibility(
                this.GetTaskItem().Status == ProgressStep.DialogStatus.NotCompleted, 
                this.NotCompletedIcon);
            WpfUtil.SetVisibility(
                this.GetTaskItem().Status == ProgressStep.DialogStatus.Active, 
                this.ActiveOuterDot, 
                this.ActiveInnerDot);
            WpfUtil.SetVisibility(
                this.GetTaskItem().Status == ProgressStep.DialogStatus.Completed, 
                this.CompletedIcon);
            // The title is visible only while the step is Active.
            WpfUtil.SetVisibility(
                this.GetTaskItem().Status == ProgressStep.DialogStatus.Active, 
                this.TitleText);
            // The margin is set to zero only for cancelable steps; other steps keep their current
            // margin.
            if (this.GetTaskItem().IsCancelable())
            {
                this.StatusBar.Margin = new Thickness(0);
            }
        }
    }
}
