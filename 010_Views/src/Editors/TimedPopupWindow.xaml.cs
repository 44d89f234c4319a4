using System;
using System.Windows;
using System.Windows.Threading;

namespace Editors
{
	/// <summary>
	/// A window that is shown after a delay, centered over a given area.
	/// </summary>
	internal sealed partial class TimedPopupWindow : Window
	{
		#region Fields

		private double _areaLeft;
		private double _areaTop;
		private double _areaWidth;
		private double _areaHeight;
		private DispatcherTimer _timer;
		private bool _closeRequested;

		#endregion // Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="TimedPopupWindow"/> class.
		/// </summary>
		public TimedPopupWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TimedPopupWindow"/> class.
		/// </summary>
		/// <param name="message">The message to show.</param>
		/// <param name="left">The left edge of the area to center on.</param>
		/// <param name="top">The top edge of the area to center on.</param>
		/// <param name="width">The width of the area to center on.</param>
		/// <param name="height">The height of the area to center on.</param>
		public TimedPopupWindow(string message, double left, double top, double width, double height)
			: this()
		{
			_areaLeft = left;
			_areaTop = top;
			_areaWidth = width;
			_areaHeight = height;
			ViewModel.Message = message;
		}

		#endregion // Constructors

		#region Methods

		/// <summary>
		/// Starts the timer that shows the window.
		/// </summary>
		public void StartCloseTimer(int delay)
		{
			// The interval is the given delay in milliseconds.
			_timer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, delay) };
			_timer.Tick += new EventHandler(this.TimerTickHandler);
			_timer.Start();
		}

		/// <summary>
		/// Stops the timer and closes the window.
		/// </summary>
		public void ForceClose()
		{
			// The flag matters when the timer has already been queued, so a pending tick closes
			// the window instead of showing it.
			_closeRequested = true;
			if (_timer != null)
			{
				_timer.Stop();
			}
			Close();
		}

		#region Event Handlers

		private void WindowLoadedHandler(object sender, RoutedEventArgs e)
		{
			// Centers the window in the given area. Example: area left 100, width 400, window
			// width 200 gives Left 200. A window larger than the area gets a position left of or
			// above the area.
			Left = _areaLeft + (_areaWidth - this.Width) / 2d;
			Top = _areaTop + (_areaHeight - this.Height) / 2d;
		}

		private void TimerTickHandler(object sender, EventArgs e)
		{
			_timer.Stop();
			if (!_closeRequested)
			{
				// ShowDialog blocks this tick until the popup closes; the timer is stopped first
				// so it does not tick again.
				ShowDialog();
			}
			else
			{
				Close();
			}
		}

		#endregion // Event Handlers

		#endregion // Methods
	}
}
