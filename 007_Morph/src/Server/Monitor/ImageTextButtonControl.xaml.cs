/*
 * A user control whose image, text, margins, orientation and font size are set through dependency
 * properties, and which raises its own bubbling Click event from Button_Click. It also detects a
 * drag-like gesture. A left press stores the pointer position and any release clears it. A move
 * with the left button still down that the utility judges big raises BigMouseMove once and clears
 * the stored position.
 */
using Microsoft.Win32;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Morph.Server.Monitor
{
	public partial class ImageTextButtonControl : System.Windows.Controls.UserControl
	{
		public const double DisabledButtonOpacity = 0.30d;
        public const int BigMouseMoveDelta = 20; // easy to start MouseMove event (eq of DragDrop start) by mistake
		#region P U B L I C
		#region Properties
		/// <summary>
		/// Each wrapper only reads or writes its registered dependency property, so bindings,
		/// styles and XAML values reach the same storage.
		/// </summary>
		public ImageSource Image
		{
			get { return (ImageSource)this.GetValue(ImageProperty); }
			set { this.SetValue(ImageProperty, value); }
		}

		public double ImageWidth
		{
			get { return (double)this.GetValue(ImageWidthProperty); }
			set { this.SetValue(ImageWidthProperty, value); }
		}

		public double ImageHeight
		{
			get { return (double)this.GetValue(ImageHeightProperty); }
			set { this.SetValue(ImageHeightProperty, value); }
		}

		public string Text
		{
			get { return (string)this.GetValue(TextProperty); }
			set { this.SetValue(TextProperty, value); }
		}

		public Thickness ImageMargin
		{
			get { return (Thickness)this.GetValue(ImageMarginProperty); }
			set { this.SetValue(ImageMarginProperty, value); }
		}

		public Thickness TextMargin
		{
			get { return (Thickness)this.GetValue(TextMarginProperty); }
			set { this.SetValue(TextMarginProperty, value); }
		}

		public Orientation Orientation
		{
			get { return (Orientation)this.GetValue(OrientationProperty); }
			set { this.SetValue(OrientationProperty, value); }
		}

		public double FontSize
		{
			get { return (double)this.GetValue(FontSizeProperty); }
			set { this.SetValue(FontSizeProperty, value); }
		}
		#endregion Properties

		#region Event declarations
		/// <summary>
		/// Handlers go onto the routed ClickEvent rather than a delegate field, so the RaiseEvent
		/// call in Button_Click reaches them.
		/// </summary>
		public event RoutedEventHandler Click
		{
			add { this.AddHandler(ClickEvent, value); }
			remove { this.RemoveHandler(ClickEvent, value); }
		}

        /// <summary>
        /// This is a plain CLR event, not a routed one, and it is raised at most once per left
        /// press.
        /// </summary>
        public event MouseEventHandler BigMouseMove;
		#endregion Event declarations
		#endregion P U B L I C

		#region P R I V A T E
		/// <summary>
		/// The defaults are no image, zero image size and font size, empty text, zero margins and a
		/// horizontal layout.
		/// </summary>
		public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(nameof(Image), typeof(ImageSource), typeof(ImageTextButtonControl), new PropertyMetadata(null, null));
		public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register(nameof(ImageWidth), typeof(double), typeof(ImageTextButtonControl), new PropertyMetadata(0d, null));
		public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register(nameof(ImageHeight), typeof(double), typeof(ImageTextButtonControl), new PropertyMetadata(0d, null));
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(ImageTextButtonControl), new PropertyMetadata(string.Empty, null));
		public static readonly DependencyProperty ImageMarginProperty = DependencyProperty.Register(nameof(ImageMargin), typeof(Thickness), typeof(ImageTextButtonControl), new PropertyMetadata(new Thickness(), null));
		public static readonly DependencyProperty TextMarginProperty = DependencyProperty.Register(nameof(TextMargin), typeof(Thickness), typeof(ImageTextButtonControl), new PropertyMetadata(new Thickness(), null));
		public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(ImageTextButtonControl), new PropertyMetadata(Orientation.Horizontal, null));
		public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register(nameof(FontSize), typeof(double), typeof(ImageTextButtonControl), new PropertyMetadata(0d, null));

		public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageTextButtonControl));

		private Point? _ptStartMove = null; // FOR: BigMouseMove definition !!!
		#endregion P R I V A T E

		public ImageTextButtonControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Only a left press starts tracking. The position is taken relative to this control so it
		/// compares with the later GetPosition(this) calls.
		/// </summary>
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			if(e.LeftButton == MouseButtonState.Pressed)
				this._ptStartMove = e.GetPosition(this);
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			// Any button release ends tracking, so moving afterwards without a new press cannot
			// raise BigMouseMove.
			this._ptStartMove = null;
			base.OnMouseUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Three things must hold: the left button is still down, a start point was stored, and
			// the utility reports a big move with a threshold of 20 on both axes.
			if((e.LeftButton == MouseButtonState.Pressed) &&
				this._ptStartMove.HasValue &&
				Morph.Util.ControlsUtil.IsBigMouseMove(this._ptStartMove.Value, e.GetPosition(this), ImageTextButtonControl.BigMouseMoveDelta, ImageTextButtonControl.BigMouseMoveDelta)
				)
			{// user move mouse delay "some milliseconds" after (BigMouseDelta - definition)
				// Clearing the start point first means further moves in the same press do nothing
				// until the next mouse down stores a new one.
				this._ptStartMove = null;
				this.OnBigMouseMove(e); // raise drag n drop begin, on "usual" PC mouse is not much "stable" 
			}
		}

		protected virtual void OnBigMouseMove(MouseEventArgs e)
		{
			this.BigMouseMove?.Invoke(this, e);
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// A fresh args object for this control's ClickEvent is raised from here, so listeners
			// see this control as the source instead of the inner button.
			RoutedEventArgs newEventArgs = new RoutedEventArgs(ClickEvent);
			this.RaiseEvent(newEventArgs);
		}
	}
}
