/*
 * Base window for the application's dialogs. On initialization it fixes the size to the content,
 * centers the window, hides it from the taskbar and applies the shared icon and a white
 * background. If the welcome window is loaded, it becomes this window's owner. The welcome window
 * is told the window is visible once it loads and hidden once it closes. Subclasses also get
 * helpers for control localization and exception reporting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views {
    class MorphWindow : Window
    {
        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            WindowStyle = WindowStyle.SingleBorderWindow;
            this.UseLayoutRounding = true;
            this.Icon = AppContext.GetIcon();
            this.Background = Brushes.White;
            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);

            // Owner of this window is welcome window
            try
            {
                // Any exception while reading the welcome window is ignored, and Owner stays
                // unset.
                if (AppContext.GetWelcomeWindow().IsLoaded) { Owner = AppContext.GetWelcomeWindow(); }
            } catch (Exception) { /* ignored */ }

            Loaded += new RoutedEventHandler(MorphWindow_Loaded);
        }

        protected override void OnClosed(EventArgs e)
        {
            // The null and IsLoaded checks let windows close normally when no welcome window is
            // open.
            if (AppContext.GetWelcomeWindow() != null && AppContext.GetWelcomeWindow().IsLoaded) {
                AppContext.GetWelcomeWindow().SetMainWindowHidden();
            }

            base.OnClosed(e);
        }

        void MorphWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (AppContext.GetWelcomeWindow() != null && AppContext.GetWelcomeWindow().IsLoaded) {
                AppContext.GetWelcomeWindow().SetMainWindowVisible();
            }
        }

        /// <summary>
        /// Delegates to ItemNavigator with this window, the tag and the argument list.
        /// ParameterEditorDialog calls it from its Loaded handler with Button and "btn_OK".
        /// </summary>
        protected void LocalizeControls<T>(string tag, string[] argumentsToKeepFromActivatingAgain) 
            where T : Control {
            ItemNavigator.Initialize<T>(this, tag, argumentsToKeepFromActivatingAgain);
        }

        protected void ShowError(Exception ex, string optMsg)
        {
            AppContext.ReportException(ex, optMsg);
        }
    }
}
