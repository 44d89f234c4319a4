/// <summary>
/// Shows a single shared tool window as a hover flyout for an action, either beside the expand side
/// bar or to the right of an anchor element, and hides it again. The static constructor enables the
/// feature only when WindowHelper reports WebView2 as available. When the feature is disabled,
/// every public method returns at once and the timer is never created. The anchor and anchorButton
/// fields are shared state: ShowDelayedAsync and Show set them, Hide clears them, and the pointer
/// test reads them. After Show, the flyout closes through the timer's pointer check, a mouse press
/// outside it, or a key press while the tool window is inactive.
/// </summary>
internal static class ExpandSideBarFlyout {
	private static bool isEnabled;

	/// <summary>
	/// The timer is only assigned when the feature is enabled; Show and Hide check IsEnabled before
	/// touching it.
	/// </summary>
	private static readonly global::System.Windows.Threading.DispatcherTimer hideTimer;

	private static global::System.Windows.FrameworkElement anchor;

	private static global::Morph.Controls.ImageButton anchorButton;

	private static global::System.Threading.CancellationTokenSource showCancellation;

	static ExpandSideBarFlyout() {
		SetIsEnabled(global::WindowHelper.IsWebView2Available());
		if (IsEnabled()) {
			// Show starts and Hide stops this timer. Each tick rechecks whether the pointer has
			// left.
			hideTimer = global::ControlFactory.CreateTimer(1000, false, OnTimerTick);
			// These handlers are preview handlers on the main window, so they run for presses
			// anywhere in that window before child controls handle them.
			global::System.Windows.Input.Mouse.AddPreviewMouseDownHandler(GetMainWindow(), OnPreviewMouseDown);
			global::System.Windows.Input.Keyboard.AddPreviewKeyDownHandler(GetMainWindow(), OnPreviewKeyDown);
		}
	}

	public static global::Morph.MainWindow GetMainWindow() {
		return global::Morph.Global.MainWindow;
	}

	public static bool IsEnabled() {
		return isEnabled;
	}

	private static void SetIsEnabled(bool value) {
		isEnabled = value;
	}

	private static void OnPreviewMouseDown(object sender, global::System.Windows.Input.MouseButtonEventArgs e) {
		HideIfMouseOutside();
	}

	private static void OnPreviewKeyDown(object sender, global::System.Windows.Input.KeyEventArgs e) {
		// A key press hides the flyout only while the tool window is not active, so keys typed
		// inside it leave it open.
		if (!global::Views.ToolWindow.GetInstance().IsActive) {
			Hide();
		}
	}

	private static void OnTimerTick(object sender, global::System.EventArgs e) {
		HideIfMouseOutside();
	}

	private static void HideIfMouseOutside() {
		// Nothing happens while the tool window is hidden.
		if (global::Views.ToolWindow.GetInstance().IsVisible && !IsMouseOverFlyout()) {
			Hide();
		}
	}

	private static bool IsMouseOverFlyout() {
		if (anchor != null) {
			// The button is tested when one was given, otherwise the anchor itself. With no anchor
			// at all, the pointer counts as outside.
			global::System.Windows.FrameworkElement element = anchorButton ?? anchor;
			if (global::Views.ToolWindow.GetInstance().IsCursorInside() || element.IsMouseOver) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Waits 500 ms and shows the flyout only if the pointer is still over the anchor or the
	/// flyout. A Hide call during the wait cancels the wait, and the resulting cancellation is
	/// swallowed.
	/// </summary>
	public static async void ShowDelayedAsync(global::ActionInfo action, global::System.Windows.FrameworkElement target, global::Morph.Controls.ImageButton button, global::ArrowPlacement placement) {
		if (!IsEnabled()) {
			return;
		}
		try {
			if (anchor != target) {
				Hide();
			}
			anchor = target;
			anchorButton = button;
			// Each call cancels the previous source and replaces it, so only the latest
			// pending wait can show the flyout.
			showCancellation?.Cancel();
			showCancellation = new global::System.Threading.CancellationTokenSource();
			global::System.Threading.CancellationToken token = showCancellation.Token;
			await global::System.Threading.Tasks.Task.Delay(500, token);
			if (!token.IsCancellationRequested) {
				// The pointer is tested again after the wait, because it may have moved away
				// during the 500 ms.
				if (IsMouseOverFlyout()) {
					Show(action, anchor, anchorButton, placement);
				}
			}
		}
		catch (global::System.OperationCanceledException) {
		}
	}

	public static void Show(global::ActionInfo action, global::System.Windows.FrameworkElement target, global::Morph.Controls.ImageButton button, global::ArrowPlacement placement) {
		if (!IsEnabled()) {
			return;
		}
		// Switching to another target hides the old flyout first, which clears its content and
		// cancels any pending delayed show.
		if (anchor != target) {
			Hide();
		}
		// The timer is stopped while the window is positioned and is started again at the end, so
		// no tick hides a flyout that is half set up.
		hideTimer.Stop();
		anchor = target;
		anchorButton = button;
		global::System.Windows.DpiScale dpi = global::System.Windows.Media.VisualTreeHelper.GetDpi(global::Views.ToolWindow.GetInstance());
		// For example, with MaxHeight 800 and a work area 600 high, both Height and MinHeight
		// become 600; with a work area 900 high, both become 800.
		if (placement == global::ArrowPlacement.SideBar) {
			double workAreaActualHeight = GetMainWindow().WorkflowAppControl.WorkArea.ActualHeight;
			if (global::Views.ToolWindow.GetInstance().MaxHeight > workAreaActualHeight) {
				global::Views.ToolWindow.GetInstance().MinHeight = workAreaActualHeight;
				global::Views.ToolWindow.GetInstance().Height = workAreaActualHeight;
			}
			else {
				global::Views.ToolWindow.GetInstance().MinHeight = global::Views.ToolWindow.GetInstance().MaxHeight;
				global::Views.ToolWindow.GetInstance().Height = global::Views.ToolWindow.GetInstance().MaxHeight;
			}
			global::System.Windows.Point anchorPoint = anchor.PointToScreen(new global::System.Windows.Point(0.0, 0.0));
			// PointToScreen returns device pixels, and dividing by the DPI scale converts them to
			// the device-independent units that Top and Left use.
			double top = anchorPoint.Y / dpi.DpiScaleY;
			global::System.Windows.Point statusBarPoint = GetMainWindow().WorkflowAppControl.statusBar.PointToScreen(new global::System.Windows.Point(0.0, 0.0));
			double bottomLimit = (statusBarPoint.Y + GetMainWindow().WorkflowAppControl.statusBar.ActualHeight) / dpi.DpiScaleY;
			// Keeps the bottom edge from passing the bottom of the status bar. For example, top
			// 500, height 600 and limit 900 move top to 300.
			if (top + global::Views.ToolWindow.GetInstance().Height > bottomLimit) {
				top = bottomLimit - global::Views.ToolWindow.GetInstance().Height;
			}
			global::Views.ToolWindow.GetInstance().Top = top;
			global::System.Windows.Point sideBarPoint = GetMainWindow().WorkflowAppControl.WorkArea.ctlExpandSideBar.PointToScreen(new global::System.Windows.Point(0.0, 0.0));
			// The flyout starts 2 units to the right of the expand side bar's right edge.
			global::Views.ToolWindow.GetInstance().Left = (sideBarPoint.X + GetMainWindow().WorkflowAppControl.WorkArea.ctlExpandSideBar.ActualWidth + 2.0) / dpi.DpiScaleX;
			// With ShowActivated false the flyout appears without taking focus from the main
			// window; the Right placement sets it to true.
			global::Views.ToolWindow.GetInstance().ShowActivated = false;
		}
		else if (placement == global::ArrowPlacement.Right) {
			global::System.Windows.Window window = global::System.Windows.Window.GetWindow(anchor);
			global::System.Windows.Point anchorPoint = anchor.PointToScreen(new global::System.Windows.Point(0.0, 0.0));
			double top = anchorPoint.Y / dpi.DpiScaleY;
			// The flyout is first kept above the bottom of the anchor's own window, then inside
			// the virtual screen height.
			double windowBottom = window.Top + window.ActualHeight;
			if (top + global::Views.ToolWindow.GetInstance().Height > windowBottom) {
				top = windowBottom - global::Views.ToolWindow.GetInstance().Height;
			}
			if (top + global::Views.ToolWindow.GetInstance().Height >= global::System.Windows.SystemParameters.VirtualScreenHeight) {
				top = global::System.Windows.SystemParameters.VirtualScreenHeight - global::Views.ToolWindow.GetInstance().Height;
			}
			// The anchor's width is already in device-independent units, so it is added after the
			// DPI division, plus a 5-unit gap.
			double left = anchorPoint.X / dpi.DpiScaleX + anchor.ActualWidth + 5.0;
			if (left + global::Views.ToolWindow.GetInstance().Width >= global::System.Windows.SystemParameters.VirtualScreenWidth) {
				left = global::System.Windows.SystemParameters.VirtualScreenWidth - global::Views.ToolWindow.GetInstance().Width;
			}
			global::Views.ToolWindow.GetInstance().Left = left;
			global::Views.ToolWindow.GetInstance().Top = top;
			global::Views.ToolWindow.GetInstance().ShowActivated = true;
		}
		// The window is shown before its content is set. The hide timer restarts only after both
		// steps.
		global::Views.ToolWindow.GetInstance().Show();
		global::Views.ToolWindow.GetInstance().ShowContent(action);
		hideTimer.Start();
	}

	public static void Hide() {
		if (!IsEnabled()) {
			return;
		}
		// Cancelling here also stops a pending delayed show when the window is not visible yet.
		// The timer is stopped only when the window was visible.
		showCancellation?.Cancel();
		anchor = null;
		anchorButton = null;
		if (global::Views.ToolWindow.GetInstance().IsVisible) {
			global::Views.ToolWindow.GetInstance().ClearContent();
			global::Views.ToolWindow.GetInstance().Hide();
			hideTimer.Stop();
		}
	}
}
