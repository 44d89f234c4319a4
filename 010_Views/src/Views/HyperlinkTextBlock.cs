/*
 * Shows one clickable link inside a text block: a TextBlock holds a single Hyperlink, which holds
 * a single Run carrying the link text. The LinkText dependency property pushes each new value into
 * that Run through its change callback. The hyperlink's clicks and key presses are raised again
 * from this control, as Clicked and as the private LinkKeyDown event reached through
 * AddKeyDownHandler. A left-button press records a point, and a later move with the button held
 * past the drag threshold raises LinkDragStarted once. Mouse-up also clears the point.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Views
{
	/// <summary>
	/// A text block with as its single child element a hyperlink
	/// </summary>
	sealed class HyperlinkTextBlock : TextBlock
	{
		Hyperlink hyperlink;
		Run run;
		/// <summary>
		/// Null when no drag is pending, so a move can start a drag only after a left press on the
		/// hyperlink.
		/// </summary>
		Point? mouseDownPoint;

		/// <summary>
		/// Private, so callers attach only through AddDragHandler and RemoveDragHandler.
		/// </summary>
		event MouseEventHandler LinkDragStarted;
		event KeyEventHandler LinkKeyDown;

		public event RoutedEventHandler Clicked;

		public HyperlinkTextBlock()
		{
			base.Padding = new Thickness(0);
			hyperlink = new System.Windows.Documents.Hyperlink();
			hyperlink.Click += (object sender, RoutedEventArgs ke) =>
			{
				this.RaiseClicked(ke);
			};
			hyperlink.KeyDown += (object sender, KeyEventArgs ke) =>
			{
				this.RaiseKeyDown(ke);
			};
			hyperlink.PreviewMouseDown += (object sender, MouseButtonEventArgs e) =>
			{
				// Only a left press arms a drag, which matches the left-button check in the move
				// handler.
				if (e.LeftButton == MouseButtonState.Pressed)
					mouseDownPoint = e.GetPosition(hyperlink);
			};
			hyperlink.PreviewMouseUp += new MouseButtonEventHandler(ItemTextSource_PreviewMouseUp);
			hyperlink.PreviewMouseMove += new MouseEventHandler(ItemTextSource_PreviewMouseMove);
			// The Run shows a looked-up resource string until LinkText or SetLinkText replaces it.
			run = new Run(ResourceStrings.Lookup(1419655998));
			hyperlink.Inlines.Add(run);
			base.Inlines.Add(hyperlink);
		}

		// http://www.wpftutorial.net/DependencyProperties.html
		public static readonly DependencyProperty LinkTextProperty = DependencyProperty.Register("LinkText", typeof(string), typeof(HyperlinkTextBlock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnLinkTextChanged)));

		public void FocusLink()
		{
			hyperlink.Focus();
		}

		public Style LinkStyle
		{
			get
			{
				return hyperlink.Style;
			}
			set
			{
				hyperlink.Style = value;
			}
		}

		//
		// drag-drop requirements ####
		//

		void ItemTextSource_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			mouseDownPoint = null;
		}

		void ItemTextSource_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed && mouseDownPoint.HasValue &&
				WpfHelpers.IsDragBeyondThreshold(mouseDownPoint.Value, e.GetPosition(this), 20, 20))
			{
				// The point is cleared before raising, so one press starts at most one drag and
				// another press is needed for the next.
				mouseDownPoint = null;
				RaiseDragStarted(e);
			}
		}

		public void AddDragHandler(MouseEventHandler handler)
		{
			LinkDragStarted += handler;
		}

		public void RemoveDragHandler(MouseEventHandler handler)
		{
			LinkDragStarted -= handler;
		}

		/// This method raises the drag started event.
		protected void RaiseDragStarted(System.Windows.Input.MouseEventArgs e)
		{
			LinkDragStarted?.Invoke(this, e);
		}

		//
		//
		//

		static void OnLinkTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The cast holds because LinkTextProperty is registered with this type as owner.
			HyperlinkTextBlock me = (HyperlinkTextBlock)d;
			me.SetLinkText((string)e.NewValue);
		}

		public string LinkText
		{
			get
			{
				return (string)GetValue(LinkTextProperty);
			}
			set
			{
				SetValue(LinkTextProperty, value);
			}
		}

		/// <summary>
		/// Writes the Run directly without touching LinkText, so after this call the property value
		/// and the shown text can differ; GetLinkText returns the Run's text.
		/// </summary>
		public void SetLinkText(string text)
		{
			run.Text = text;
		}

		public string GetLinkText()
		{
			return run.Text;
		}

		public void AddKeyDownHandler(KeyEventHandler handler)
		{
			LinkKeyDown += handler;
		}

		public void RemoveKeyDownHandler(KeyEventHandler handler)
		{
			LinkKeyDown -= handler;
		}

		protected void RaiseClicked(RoutedEventArgs e)
		{
			Clicked?.Invoke(this, e);
		}

		protected void RaiseKeyDown(KeyEventArgs e)
		{
			LinkKeyDown?.Invoke(this, e);
		}
	}
}
