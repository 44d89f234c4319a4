/*
 * A base window for dialogs that share process-wide static settings: an owner window, an icon and
 * an error handler. These are set once through the static setters and read by every instance. On
 * initialization it gives the dialog a fixed-size, content-sized, center-screen look, applies the
 * icon and adopts the shared owner if that owner is loaded. On load and on close it notifies the
 * owner through IDialogOwner, unless SetNotifyOwner(false) was called, and on close it
 * re-activates its Owner. Subclasses also get helpers for template replacement, localization and
 * error reporting.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;

namespace App
{
    internal class DialogWindow : Window
    {
        /// <summary>
        /// Static, so all dialogs share it; setting a new value affects only dialogs initialized
        /// afterwards.
        /// </summary>
        private static Window owner;
        private static ImageSource appicon;
        private static Action<Exception, string, string> handleException;
        private bool windowActivationHandling = true;//some windows don't need owner window activation on open or close
        public DialogWindow()
        {
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
        }

        public static Window GetOwnerWindow()
        {
            return owner;
        }

        public static void SetOwnerWindow(Window value)
        {
            owner = value;
        }

        public static ImageSource GetWindowIcon()
        {
            return appicon;
        }

        public static void SetWindowIcon(ImageSource value)
        {
            appicon = value;
        }

        public static Action<Exception, string, string> GetErrorHandler()
        {
            return handleException;
        }

        public static void SetErrorHandler(Action<Exception, string, string> value)
        {
            handleException = value;
        }

        public bool GetNotifyOwner()
        {
            return windowActivationHandling;
        }

        public void SetNotifyOwner(bool value)
        {
            windowActivationHandling = value;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            WindowStyle = WindowStyle.SingleBorderWindow;
            UseLayoutRounding = true;
            SnapsToDevicePixels = true;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The Window default icon stays in place when no shared icon has been set.
            if (GetWindowIcon() != null)
            {
                Icon = GetWindowIcon();
            }
            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
            // Any exception thrown while assigning Owner is swallowed, so the dialog still opens
            // without an owner.
            try
            {
                // An Owner assigned before initialization is kept, and the shared owner is adopted
                // only while it is loaded.
                if (Owner == null && GetOwnerWindow() != null && GetOwnerWindow().IsLoaded)
                {
                    Owner = GetOwnerWindow();
                }
            }
            catch (Exception)
            {

            }
            // The activation notice waits for Loaded instead of running during initialization.
            Loaded += OnWindowLoaded;
        }

        protected override void OnClosed(EventArgs e)
        {
            // This uses the same conditions as OnWindowLoaded, so an owner that got the activation
            // notice also gets the matching deactivation notice.
            if (GetNotifyOwner() && GetOwnerWindow() != null && GetOwnerWindow().IsLoaded)
            {
                var l = GetOwnerWindow() as IDialogOwner;
                if (l != null)
                {
                    l.OnMorphWindowDeactivated();
                }
            }
            // Owner is re-activated even when owner notification is turned off.
            Owner?.Activate();
            base.OnClosed(e);
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (GetNotifyOwner() && GetOwnerWindow() != null && GetOwnerWindow().IsLoaded)
            {
                var l = GetOwnerWindow() as IDialogOwner;
                if (l != null)
                {
                    l.OnMorphWindowActivated();
                }
            }
            // When the dialog opens on a different monitor from its owner, it is re-centered over
            // the owner.
            if (!WpfUtil.AreWindowsOnSameMonitor(this, Owner))
            {
                WpfUtil.CenterOwner(this);
            }
        }

        protected void ApplyStyles<T>(string name, string[] values) where T : System.Windows.Controls.Control
        {
            WpfHelpers.ReplaceTemplatesExcept<T>(this, name, values);
        }

        protected void ApplyStyleTypes<T>(string name, Type[] types) where T : System.Windows.Controls.Control
        {
            WpfHelpers.ReplaceTemplatesExceptTypes<T>(this, name, types);
        }

        protected string LocalizeText(string localize)
        {
            return Localizer.Localize(this, localize);
        }

        protected void ReportError(Exception exception, string parentDir)
        {
            // Does nothing when no handler has been set, and always passes an empty string as the
            // third argument.
            GetErrorHandler()?.Invoke(exception, parentDir, string.Empty);
        }
    }
}
