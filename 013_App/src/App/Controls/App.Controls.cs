/*
 * Provides two WPF building blocks: an Image that plays an animated GIF, and a base dialog window
 * whose behaviour is driven by process-wide static settings. The GIF image decodes the file once
 * into frames and builds an Int32Animation over the frame index. That animation drives the
 * FrameIndex dependency property, and each change of it swaps the displayed frame, so playback
 * starts and stops as visibility changes. BaseWindow reads the static owner, icon and error
 * reporter that callers set once. It applies fixed dialog defaults at initialization, adjusts
 * buttons, owner activation and placement on load, and hands activation back to the owner on
 * close.
 */
namespace App.Controls;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;

/// <summary>
/// Shows one GIF frame at a time; playback is a dependency-property animation of the frame index,
/// not WPF's own GIF support.
/// </summary>
internal sealed class AnimatedGifImage : Image
{
	public AnimatedGifImage()
	{
		_gifPath = string.Empty;
		this._framesPerSecond = 10;
		// Visibility changes start and stop the animation, so a hidden image does not keep
		// animating its frame index.
		base.IsVisibleChanged += OnIsVisibleChanged;
	}

	private string _gifPath;

	/// <summary>
	/// Rate used to turn the frame count into the animation duration; it is read only when LoadGif
	/// runs.
	/// </summary>
	private int _framesPerSecond;

	/// <summary>
	/// Animated from 0 to the last frame index; its change callback replaces Source with the
	/// matching decoded frame.
	/// </summary>
	public static readonly DependencyProperty FrameIndexProperty = DependencyProperty.Register(ResourceStrings.aau(-1182742851), typeof(int), typeof(AnimatedGifImage), new UIPropertyMetadata(0, OnFrameIndexChanged));

	private GifBitmapDecoder _decoder;

	private Int32Animation _animation;

	private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		AnimatedGifImage image = (AnimatedGifImage)sender;
		if ((bool)e.NewValue)
		{
			image.StartAnimation();
		}
		else
		{
			image.StopAnimation();
		}
	}

	/// <summary>
	/// Does nothing when GifPath is null or empty, so a previous decoder and animation stay in
	/// place.
	/// </summary>
	private void LoadGif()
	{
		if (!string.IsNullOrEmpty(GifPath))
		{
			_decoder = new GifBitmapDecoder(new Uri(ResourceStrings.aau(-1182742900) + GifPath), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
			// Whole seconds of playback; integer division drops the remainder, which the next line
			// adds back as milliseconds. For 25 frames at 10 fps this gives 2 seconds plus (25 -
			// 20) * 1000 / 10 = 500 ms, so 2.5 s.
			int num = _decoder.Frames.Count / this._framesPerSecond;
			this._animation = new Int32Animation(0, _decoder.Frames.Count - 1, new Duration(new TimeSpan(0, 0, 0, num, (_decoder.Frames.Count - num * this._framesPerSecond) * 1000 / this._framesPerSecond)))
			{
				RepeatBehavior = RepeatBehavior.Forever
			};
			// Shows the first frame right away, before any animation tick.
			base.Source = _decoder.Frames[0];
		}
	}

	public string GifPath
	{
		get
		{
			return _gifPath;
		}
		// Reloads the GIF, and restarts playback only if the control is already visible; otherwise
		// the visibility handler starts it later.
		set
		{
			_gifPath = value;
			LoadGif();
			if (base.IsVisible)
			{
				StartAnimation();
			}
		}
	}

	public int FramesPerSecond
	{
		get
		{
			return this._framesPerSecond;
		}
		// Rebuilds the animation with the new rate but does not call BeginAnimation, so a running
		// animation continues with the old duration until StartAnimation runs again.
		set
		{
			this._framesPerSecond = value;
			LoadGif();
		}
	}

	/// <summary>
	/// Returns null before any GIF has loaded, which clears Source when the frame index changes.
	/// </summary>
	public BitmapFrame GetFrame(int index)
	{
		if (_decoder != null)
		{
			return _decoder.Frames[index];
		}
		return null;
	}

	public void StartAnimation()
	{
		base.BeginAnimation(FrameIndexProperty, this._animation);
	}

	public void StopAnimation()
	{
		// Passing null removes the animation from the property, which stops playback.
		base.BeginAnimation(FrameIndexProperty, null);
	}

	public int FrameIndex
	{
		get
		{
			return (int)GetValue(FrameIndexProperty);
		}
		set
		{
			SetValue(FrameIndexProperty, value);
		}
	}

	private static void OnFrameIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		AnimatedGifImage obj = (AnimatedGifImage)d;
		// Frame index values come from the animation range 0 to Count - 1, so they stay within the
		// decoder's frame list.
		obj.Source = obj.GetFrame((int)e.NewValue);
	}
}
/// <summary>
/// Dialog-style base window; subclasses override CanMinimize and CanMaximize to keep those
/// title-bar buttons.
/// </summary>
internal class BaseWindow : Window
{

	protected virtual bool CanMinimize()
	{
		return false;
	}

	protected virtual bool CanMaximize()
	{
		return false;
	}

	public BaseWindow()
	{
		base.SnapsToDevicePixels = true;
		base.UseLayoutRounding = true;
	}

	/// <summary>
	/// These statics are shared by every BaseWindow instance, so one setter call affects all
	/// windows opened afterwards.
	/// </summary>
	private static Window _defaultOwner;

	private static ImageSource _defaultIcon;

	private static Action<Exception, string, string> _errorReporter;

	public static Window GetDefaultOwner()
	{
		return _defaultOwner;
	}

	public static void SetDefaultOwner(Window owner)
	{
		_defaultOwner = owner;
	}

	public static ImageSource GetDefaultIcon()
	{
		return _defaultIcon;
	}

	public static void SetDefaultIcon(ImageSource icon)
	{
		_defaultIcon = icon;
	}

	public static Action<Exception, string, string> GetErrorReporter()
	{
		return _errorReporter;
	}

	public static void SetErrorReporter(Action<Exception, string, string> reporter)
	{
		_errorReporter = reporter;
	}

	/// <summary>
	/// When true, the default owner is activated on load and deactivated on close if it is an
	/// IWorkspaceView.
	/// </summary>
	private bool _notifyOwnerOnClose = true;

	public bool GetNotifyOwnerOnClose()
	{
		return this._notifyOwnerOnClose;
	}

	public void SetNotifyOwnerOnClose(bool notify)
	{
		this._notifyOwnerOnClose = notify;
	}

	protected override void OnInitialized(EventArgs e)
	{
		base.OnInitialized(e);
		// These defaults run after XAML initialization and overwrite ResizeMode, SizeToContent and
		// the other values set in markup; subclasses must change them later, such as on load, to
		// take effect.
		base.ResizeMode = ResizeMode.NoResize;
		base.SizeToContent = SizeToContent.WidthAndHeight;
		base.ShowInTaskbar = false;
		base.WindowStyle = WindowStyle.SingleBorderWindow;
		base.UseLayoutRounding = true;
		base.SnapsToDevicePixels = true;
		base.WindowStartupLocation = WindowStartupLocation.CenterScreen;
		if (GetDefaultIcon() != null)
		{
			base.Icon = GetDefaultIcon();
		}
		TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
		try
		{
			// A default owner is used only if no owner was set and it is loaded, because WPF
			// refuses an owner window that has not been shown.
			if (base.Owner == null && GetDefaultOwner() != null && GetDefaultOwner().IsLoaded)
			{
				base.Owner = GetDefaultOwner();
			}
		}
		catch (Exception)
		{
		}
		base.Loaded += OnLoaded;
	}

	protected override void OnClosed(EventArgs e)
	{
		if (GetNotifyOwnerOnClose() && GetDefaultOwner() != null && GetDefaultOwner().IsLoaded && GetDefaultOwner() is IWorkspaceView view)
		{
			view.Deactivate();
		}
		// The owner is activated before base closing finishes so focus returns to it rather than
		// to another application window.
		base.Owner?.Activate();
		base.OnClosed(e);
	}

	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		// Title-bar buttons are removed only for resizable windows.
		if (base.ResizeMode != ResizeMode.NoResize)
		{
			if (!CanMaximize())
			{
				WpfUtil.RemoveWindowMaximizeButton(this);
			}
			if (!CanMinimize())
			{
				WpfUtil.RemoveWindowMinimizeButton(this);
			}
		}
		if (GetNotifyOwnerOnClose() && GetDefaultOwner() != null && GetDefaultOwner().IsLoaded && GetDefaultOwner() is IWorkspaceView view)
		{
			view.Activate();
		}
		// Recenters on the owner when the two windows are on different monitors.
		if (!WpfUtil.AreWindowsOnSameMonitor(this, base.Owner))
		{
			WpfUtil.CenterOwner(this);
		}
		if (base.ResizeMode == ResizeMode.CanResize || base.ResizeMode == ResizeMode.CanResizeWithGrip)
		{
			// Layout rounding is turned off for resizable windows only; fixed-size dialogs keep
			// it.
			base.UseLayoutRounding = false;
		}
	}

	protected void ApplyControlStyles<T>(string key, string[] values) where T : Control
	{
		WpfHelpers.ReplaceTemplatesExcept<T>(this, key, values);
	}

	protected void ApplyControlTypes<T>(string key, Type[] types) where T : Control
	{
		WpfHelpers.ReplaceTemplatesExceptTypes<T>(this, key, types);
	}

	protected string Localize(string key)
	{
		return Localizer.Localize(this, key);
	}

	protected static void ReportError(Exception exception, string message)
	{
		// No reporter set means the error is silently dropped; the third argument is always empty.
		GetErrorReporter()?.Invoke(exception, message, string.Empty);
	}
}
