/*
 * A base window for dialogs, holding a parent window, default icon and error handler in static
 * fields that every dialog shares. OnInitialized fixes size, placement and text rendering, applies
 * the default icon, and makes the parent the owner when it is loaded. The Loaded handler and
 * OnClosed tell the parent that a dialog opened or closed, but only if the parent is loaded,
 * implements IMainView and notifyOnClose is still true. SetParentWindow, SetDefaultIcon and
 * SetErrorHandler therefore take effect only for dialogs initialized after they are called.
 */
namespace Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    internal class DialogWindowBase : Window
    {
        /// <summary>
        /// These static fields are shared by all dialogs. Replacing one through its setter affects
        /// every dialog created afterwards.
        /// </summary>
        private static Window parentWindow;
        private static ImageSource defaultIcon;
        private static Action<Exception, string> errorHandler;
        /// <summary>
        /// This one flag gates both the opened and the closed notification, so the two stay paired
        /// for a given dialog.
        /// </summary>
        private bool notifyOnClose = true;

        public DialogWindowBase()
        {
            this.Background = Brushes.White;
        }

        public static Window GetParentWindow()
        {
            return parentWindow;
        }

        public static void SetParentWindow(Window value)
        {
            parentWindow = value;
        }

        public static ImageSource GetDefaultIcon()
        {
            return defaultIcon;
        }

        public static void SetDefaultIcon(ImageSource value)
        {
            defaultIcon = value;
        }

        public static Action<Exception, string> GetErrorHandler()
        {
            return errorHandler;
        }

        public static void SetErrorHandler(Action<Exception, string> value)
        {
            errorHandler = value;
        }

        public bool IsNotifyOnClose()
        {
            return this.notifyOnClose;
        }

        public void SetNotifyOnClose(bool value)
        {
            this.notifyOnClose = value;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.ResizeMode = ResizeMode.NoResize;
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.ShowInTaskbar = false;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.WindowStyle = WindowStyle.SingleBorderWindow;
            this.UseLayoutRounding = true;

            // The window's own Icon is kept when no default icon has been set.
            if (GetDefaultIcon() != null)
                this.Icon = GetDefaultIcon();

            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);

            // With no parent window set, GetParentWindow() is null and the IsLoaded access throws.
            // The empty catch then leaves the dialog without an owner instead of failing
            // initialization.
            try
            {
                if (GetParentWindow().IsLoaded)
                    this.Owner = GetParentWindow();
            }
            catch (Exception)
            {
            }

            // The opened notification is hooked here and fires once the window has loaded.
            this.Loaded += this.OnLoaded;
        }

        protected override void OnClosed(EventArgs e)
        {
            // These are the same four checks as in OnLoaded. A parent that is missing, unloaded or
            // not an IMainView gets neither notification.
            if (this.IsNotifyOnClose() && GetParentWindow() != null && GetParentWindow().IsLoaded && GetParentWindow() is IMainView)
                ((IMainView)GetParentWindow()).OnDialogClosed();

            base.OnClosed(e);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.IsNotifyOnClose() && GetParentWindow() != null && GetParentWindow().IsLoaded && GetParentWindow() is IMainView)
                ((IMainView)GetParentWindow()).OnDialogOpened();
        }

        protected void LoadStyles<T>(string name, string[] keys) where T : Control
        {
            WpfHelpers.ReplaceTemplatesExcept<T>(this, name, keys);
        }

        protected void LoadTemplates<T>(string name, Type[] types) where T : Control
        {
            WpfHelpers.ReplaceTemplatesExceptTypes<T>(this, name, types);
        }

        protected void ReportError(Exception exception, string message)
        {
            // With no handler set, the error is dropped without any report.
            GetErrorHandler()?.Invoke(exception, message);
        }
    }
}
