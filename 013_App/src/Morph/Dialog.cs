/*
 * Provides a base window for dialogs that share one look and tie themselves to a single
 * application main window held in static properties. Initialization fixes the window chrome,
 * applies the shared icon and adopts the main window as owner when it is already loaded. While a
 * dialog is open, the main window's input is blocked from the Loaded event until OnClosed. This
 * happens only when blocking is enabled and the main window implements IAppMainWindow. Errors from
 * derived dialogs go to one shared callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Util;
using Morph.CSContracts;

namespace Morph
{
    internal class Dialog : Window
    {
        public static Window MainWindow { get; set; }
        public static ImageSource DefaultIcon { get; set; }
        public static Action<Exception, string> ExceptionHandlerCallback { get; set; }

        /// <summary>
        /// Both the Loaded handler and OnClosed read this flag, so set it before the dialog is
        /// shown to keep the block and unblock calls paired.
        /// </summary>
        public bool ShouldBlockMainWindow { get; set; } = true;

        public Dialog()
        {
            // FindResource throws when the brush key cannot be resolved, so the resource must be
            // reachable before any dialog is constructed.
            Background = (Brush)FindResource("NormalBackgroundBrush");
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Window.Initialized"/> event. This method is invoked whenever <see cref="P:System.Windows.Window.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            WindowStyle = WindowStyle.SingleBorderWindow;
            UseLayoutRounding = true;
            if (DefaultIcon != null)
                Icon = DefaultIcon;

            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);

            // If MainWindow is still null or not yet loaded, Owner stays unset. The empty catch
            // lets the dialog open without an owner instead of failing.
            try
            {
                // Dialog.MainWindow may not have been initialized yet
                if (Owner == null && MainWindow.IsLoaded)
                    Owner = MainWindow;
            }
            catch (Exception)
            {
            }
          
            Loaded += window_Loaded;
        }

        protected override void OnClosed(EventArgs e)
        {
            if (ShouldBlockMainWindow && MainWindow != null)
            {
                if (MainWindow.IsLoaded && (MainWindow is IAppMainWindow))
                {
                    ((IAppMainWindow)MainWindow).UnblockInput();
                }
            }
            base.OnClosed(e);
        }

        void window_Loaded(object sender, RoutedEventArgs e)
        {
            if (ShouldBlockMainWindow && MainWindow != null)
            {
                if (MainWindow.IsLoaded && (MainWindow is IAppMainWindow))
                {
                    ((IAppMainWindow)MainWindow).BlockInput();
                }
            }
        }

        protected void ApplyTemplate<T>(string templateName, params string[] exceptNames) where T : Control
        {
            ControlsUtil.ApplyTemplate<T>(this, templateName, exceptNames);
        }

        protected void ApplyTemplateExceptTypes<T>(string templateName, params Type[] exceptTypes) where T : Control
        {
            ControlsUtil.ApplyTemplateExceptTypes<T>(this, templateName, exceptTypes);
        }

        protected void HandleException(Exception ex, string operation = null)
        {
            if (ExceptionHandlerCallback != null)
                ExceptionHandlerCallback(ex, operation);
        }
    }
}
