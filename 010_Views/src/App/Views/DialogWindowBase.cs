/*
 * Provides the shared base for the app's dialog windows: fixed-size, centered, content-sized
 * windows kept out of the taskbar. The owner window, icon and error handler are static, so one
 * call to a static setter applies to every dialog created afterwards. On initialization a dialog
 * adopts the shared owner if it has none and that owner is loaded. Once loaded, it blocks the
 * shared owner's input when that owner is a BlockableWindow; on close it unblocks it and
 * reactivates its own Owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace App.Views
{
    /// <summary>
    /// Base class for Windows in the app.
    /// </summary>
    internal class DialogWindowBase : Window
    {
        #region Fields
        /// <summary>
        /// Shared by all dialogs and read in OnInitialized, OnWindowLoaded and OnClosed, so it has
        /// to be set before dialogs are shown to take effect.
        /// </summary>
        private static Window ownerWindow;
        /// <summary>
        /// Despite its name, this flag only decides whether the shared owner's input is blocked on
        /// load and unblocked on close; nothing in this class closes the owner.
        /// </summary>
        private bool closeOwnerOnClose = true;
        private static System.Windows.Media.ImageSource windowIcon;
        #endregion

        #region Constructor/Destructor

        public DialogWindowBase()
        {
            // FindResource throws if the key cannot be found, so construction depends on that
            // brush resource being reachable.
            Background = (Brush)FindResource(StringResources.bcp(1620361212));
            this.SnapsToDevicePixels = true;
            this.UseLayoutRounding = true;
        }

        #endregion

        /// <summary>
        /// Invoked by OnError; when it is unset, reported errors are dropped.
        /// </summary>
        private static System.Action<System.Exception, string> errorHandler;

        #region Static methods/properties

        public static Window GetOwnerWindow()
        {
            return ownerWindow;
        }

        public static void SetOwnerWindow(Window window)
        {
            ownerWindow = window;
        }

        public static ImageSource GetWindowIcon()
        {
            return windowIcon;
        }

        public static void SetWindowIcon(ImageSource icon)
        {
            windowIcon = icon;
        }

        public static System.Action<System.Exception, string> GetErrorHandler()
        {
            return errorHandler;
        }

        public static void SetErrorHandler(System.Action<System.Exception, string> handler)
        {
            errorHandler = handler;
        }
        #endregion

        #region Properties

        public bool GetCloseOwnerOnClose()
        {
            return closeOwnerOnClose;
        }

        public void SetCloseOwnerOnClose(bool value)
        {
            closeOwnerOnClose = value;
        }
        #endregion

        #region Events

        /// <summary>
        /// When we're initialized, set some properties.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            WindowStyle = WindowStyle.SingleBorderWindow;
            this.UseLayoutRounding = true;
            if (GetWindowIcon() != null)
                Icon = GetWindowIcon();

            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);

            // Any exception while reading the shared owner is swallowed, including the one raised
            // when none has been set, so the dialog still initializes without an owner.
            try
            {
                if (Owner == null && GetOwnerWindow().IsLoaded)
                {
                    Owner = GetOwnerWindow();
                }
            }
            catch (Exception)
            {
                /* Ensure if any access errors when checking owner status that the
                 * window doesn't error out. */
            }

            Loaded += OnWindowLoaded;
        }

        protected override void OnClosed(EventArgs e)
        {
            // The shared owner is notified only if it is still loaded and is a BlockableWindow.
            // OnWindowLoaded does the same check, so the two calls come as a pair.
            if (GetCloseOwnerOnClose() && GetOwnerWindow() != null)
            {
                if (GetOwnerWindow().IsLoaded)
                {
                    if (GetOwnerWindow() is BlockableWindow)
                    {
                        ((BlockableWindow)GetOwnerWindow()).UnblockInput();
                    }
                }
            }

            // This is the dialog's own Owner, which may differ from the shared owner unblocked
            // above; activating it returns focus there once the dialog closes.
            if (Owner != null)
                Owner.Activate();

            // Called last, so Closed handlers run after the owner has been unblocked and
            // activated.
            base.OnClosed(e);
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (GetCloseOwnerOnClose() && GetOwnerWindow() != null)
            {
                if (GetOwnerWindow().IsLoaded)
                {
                    if (GetOwnerWindow() is BlockableWindow)
                    {
                        ((BlockableWindow)GetOwnerWindow()).BlockInput();
                    }
                }
            }
        }
        #endregion

        protected void LoadStyles<T>(string name, string[] values) where T : Control
        {
            WpfHelpers.ReplaceTemplatesExcept<T>(this, name, values);
        }

        protected void LoadStyleTypes<T>(string name, System.Type[] types) where T : Control
        {
            WpfHelpers.ReplaceTemplatesExceptTypes<T>(this, name, types);
        }

        /// <summary>
        /// Maps a null localization result to an empty string, so callers can assign the result
        /// directly.
        /// </summary>
        protected string LocalizeText(string text)
        {
            return Localizer.Localize(this, text) ?? String.Empty;
        }

        protected void OnError(Exception exception, string message)
        {
            if (GetErrorHandler() != null)
                GetErrorHandler()(exception, message);
        }
    }
}
