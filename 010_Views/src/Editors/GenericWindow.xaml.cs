/*
 * Shows a ContentView inside a resizable modal dialog. SetContent sizes the window from the view,
 * adds the view to ContentGrid and calls its lIII1iillIiiI(). When the window is closing, the
 * view's lIllI1lIIllll() decides whether it may close; an allowed close sets DialogResult to true,
 * and ShowContentDialog returns that value. After closing, the view is removed from the grid
 * again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// Interaction logic for GenericWindow.xaml
    /// </summary>
    internal sealed partial class ContentDialog : DialogWindow
    {
        private ContentView contentView;

        public ContentDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Manual sizing keeps the Width and Height that SetContent assigns, instead of
            // resizing the window to fit its content.
            this.SizeToContent = SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.Icon = AppActions.ijm();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = !CanClose();
            if (!e.Cancel)
            {
                this.DialogResult = true;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Detaching the view frees it from this grid, since a WPF element can have only one
            // parent. The same ContentView can then be hosted elsewhere.
            this.ContentGrid.Children.Remove(contentView);
            base.OnClosed(e);
        }

        #region Event handling

        private void OnLoaded(object o, EventArgs EventArgs)
        {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
        }

        #endregion

        #region Public methods

        public ContentView GetContent()
        {
            return contentView;
        }

        public void SetContent(
            ContentView lUserControl)
        {
            contentView = lUserControl;

            // MinWidth and MinHeight equal the starting size and MaxHeight equals Height, so the
            // dialog can grow only in width. For example, a 400 by 300 view gives a window fixed
            // at 300 high and at least 400 wide.
            this.Width = contentView.lIilIiiliI1i().Width;
            this.Height = contentView.lIilIiiliI1i().Height;
            this.MinWidth = this.Width;
            this.MinHeight = this.Height;
            this.MaxHeight = this.Height;

            contentView.Margin = new Thickness(10.0, 10.0, 10.0, 10.0);
            contentView.HorizontalAlignment = HorizontalAlignment.Stretch;
            contentView.VerticalAlignment = VerticalAlignment.Stretch;

            Morph.CSContracts.Util.WpfUtil.AddToGrid(contentView, this.ContentGrid, 0, 0, 1, 1);
            contentView.lIII1iillIiiI();
        }
        
        #endregion

        #region Private methods

        private bool CanClose()
        {
            if (!this.GetContent().lIllI1lIIllll())
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Public static methods

        public static bool ShowContentDialog(
            ContentView lUserControl,
            string lTitle)
        {
            var genericWindow = new ContentDialog();
            genericWindow.SetContent(lUserControl);
            if (lTitle != null)
            {
                genericWindow.Title = lTitle;
            }
            return genericWindow.ShowDialog().Value;
        }

        #endregion
    }
}
