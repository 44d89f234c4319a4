namespace Views {
using System;
using System.Windows;
using System.Windows.Threading;

/// <summary>
///     Window that shows a message centred over its parent
/// </summary>
internal sealed partial class TimedMessageWindow : Window {
        /// <summary>
        ///     Origin Left position of parent
        /// </summary>
        private double parentLeft;

        /// <summary>
        ///     Origin Top position of parent
        /// </summary>
        private double parentTop;

        /// <summary>
        ///     Origin parent width
        /// </summary>
        private double parentWidth;

        /// <summary>
        ///     Origin parent height
        /// </summary>
        private double parentHeight;

        /// <summary>
        ///     Timer to control the display of screen elements
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        ///     flag to abort
        /// </summary>
        private bool aborted;

        /// <inheritdoc />
        public TimedMessageWindow() {
            this.InitializeComponent();
        }

        /// <summary>
        ///     Initialize the window
        /// </summary>
        /// <param name="message">the message</param>
        /// <param name="left">parent left</param>
        /// <param name="top">parent top</param>
        /// <param name="width">parent width</param>
        /// <param name="height">parent height</param>
        public TimedMessageWindow(
            string message,
            double left,
            double top,
            double width,
            double height)
            : this() {
            this.parentLeft = left;
            this.parentTop = top;
            this.parentWidth = width;
            this.parentHeight = height;
            this.messageBody.Text = message;
        }

        /// <summary>
        ///     Sets the left and top position of the window to the middle of the parent
        /// </summary>
        /// <param name="sender">ignored</param>
        /// <param name="args">ignored</param>
        private void Window_Loaded(object sender, RoutedEventArgs args) {
            // Centres the window over the parent bounds passed to the constructor. With parent
            // left 100, width 800 and window width 200, Left becomes 100 + (800 - 200) / 2 = 400.
            this.Left = this.parentLeft + ((this.parentWidth - this.Width) / 2d);
            this.Top = this.parentTop + ((this.parentHeight - this.Height) / 2d);
        }

        /// <summary>
        ///     Tick handler: shows the window as a dialog unless aborted, then stops the timer
        /// </summary>
        /// <param name="sender">event object</param>
        /// <param name="args">arguments</param>
        private void Timer_Tick(object sender, EventArgs args) {
            // The abort flag lets CloseImmediately win over a tick that was already queued, so an
            // aborted window is closed rather than shown.
            if(!this.aborted) {
                // ShowDialog blocks until the window closes, so the timer is stopped first
                // and must not tick again meanwhile.
                this.timer.Stop();
                this.ShowDialog();
            } else {
                this.Close();
            }

            this.timer.Stop();
        }

        /// <summary>
        ///     Configures the timer and starts it
        /// </summary>
        /// <param name="milliseconds">requested delay in milliseconds</param>
        public void StartCloseTimer(int milliseconds) {
            this.timer = new DispatcherTimer { Interval = new TimeSpan(
                                              0,
                                              0,
                                              0,
                                              0,
                                              milliseconds) };
            this.timer.Tick += this.Timer_Tick;
            this.timer.Start();
        }

        /// <summary>
        ///     Stops the Dispatch Timer and closes the Window.
        /// </summary>
        public void CloseImmediately() {
            // Set before stopping the timer so any tick that still runs takes the close path.
            this.aborted = true;
            // The timer is null when StartCloseTimer was never called, so it is stopped only if it
            // exists.
            this.timer?.Stop();
            this.Close();
        }
    }
}
