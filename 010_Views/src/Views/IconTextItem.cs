using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace Views
{
	/// <summary>
	/// Basically this is a [ICON OFFSET] + Image + [LABEL SPACING] + TextBlock + [LABEL SPACING]
	/// </summary>
	sealed class IconTextItem : DragButton
	{
		Image image;
		TextBlock textBlock;

		// a stackpanel collating the image and the text in the given orientation
		StackPanel stackpanel;

		// the extra space before the image, i.e. its `Margin`
		int iconOffset;

		// the extra space to the left and right of the text, i.e. its `Margin`
		int labelSpacing;

		bool iconAtEnd = false;

		public IconTextItem()
		{
			base.HorizontalContentAlignment = HorizontalAlignment.Stretch;
			base.VerticalContentAlignment = VerticalAlignment.Stretch;
			stackpanel = new StackPanel() { Orientation = Orientation.Horizontal };
			image = new Image() { Stretch = Stretch.Fill, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
			textBlock = ControlFactory.CreateTextBlock(String.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, true, true);
			stackpanel.Children.Add(image);
			stackpanel.Children.Add(textBlock);

			// set label spacing
			this.LabelSpacing = 5;
			base.Content = stackpanel;
			base.Template = (ControlTemplate)FindResource("Template_IMAGE_AND_TEXT_BUTTON");
			base.FocusVisualStyle = (Style)FindResource("Style_ANIMATION_BLURRY_GLOW_FOCUS_FOR_IMAGE_AND_TEXT_BUTTON_v1");

			this.IsEnabledChanged += (object sender, DependencyPropertyChangedEventArgs pce) =>
			{
				// A disabled button dims its image to 30% opacity and switches the text to the
				// disabled brush.
				image.Opacity = (this.IsEnabled) ? 1.0 : 0.3;
				textBlock.Foreground = (this.IsEnabled) ? (Brush)FindResource("Brush_IMAGE_AND_TEXT_BUTTON_ENABLED_FOREGROUND") : (Brush)FindResource("Brush_IMAGE_AND_TEXT_BUTTON_DISABLED_FOREGROUND");
			};
		}

		public ImageSource Image
		{
			get
			{
				return image.Source;
			}
			set
			{
				image.Source = value;
			}
		}
		public double IconWidth
		{
			get
			{
				return image.Width;
			}
			set
			{
				image.Width = value;
			}
		}
		public double IconHeight
		{
			get
			{
				return image.Height;
			}
			set
			{
				image.Height = value;
			}
		}

		public string LabelText
		{
			get
			{
				return textBlock.Text;
			}
			set
			{
				textBlock.Text = value;
			}
		}

		/// <summary>
		/// Amount of space to put before the image. This just applies the value as a margin of the image.
		/// </summary>
		public int IconOffset
		{
			get
			{
				return iconOffset;
			}
			set
			{
				iconOffset = value;
				// The offset goes on the leading side for the current orientation; changing
				// Orientation later does not reapply it, so set Orientation first.
				if (this.Orientation == Orientation.Horizontal)
					image.Margin = new Thickness(iconOffset, 0, 0, 0);
				else // Orientation.Vertical
					image.Margin = new Thickness(0, iconOffset, 0, 0);
			}
		}

		/// <summary>
		/// Amount of space to put to the left and right of the text
		/// </summary>
		public int LabelSpacing
		{
			get
			{
				return labelSpacing;
			}
			set
			{
				labelSpacing = value;
				textBlock.Margin = new Thickness(labelSpacing, 2, labelSpacing, 2);
			}
		}

		/// <summary>
		/// Image and text may be aligned either Horizontal (horizontal stackpanel) or Vertical (vertical stackpanel)
		/// </summary>
		public Orientation Orientation
		{
			get
			{
				return stackpanel.Orientation;
			}
			set
			{
				stackpanel.Orientation = value;

				if (value == Orientation.Horizontal)
				{
					image.HorizontalAlignment = HorizontalAlignment.Left;
					image.VerticalAlignment = VerticalAlignment.Center;

					textBlock.TextAlignment = TextAlignment.Left;
				}
				else //Orientation.Vertical
				{
					image.HorizontalAlignment = HorizontalAlignment.Center;
					image.VerticalAlignment = VerticalAlignment.Top;

					// The vertical layout replaces any IconOffset margin with a fixed 2 on all
					// sides.
					image.Margin = new Thickness(2);
					textBlock.TextAlignment = TextAlignment.Center;
				}
			}
		}

		public bool IconAtEnd
		{
			get
			{
				return iconAtEnd;
			}
			set
			{
				// Without this check, setting the same value again would still move the image.
				if (iconAtEnd == value)
					return;
				iconAtEnd = value;
				if (iconAtEnd)
				{
					// move the image behind the text
					stackpanel.Children.Remove(image);
					stackpanel.Children.Add(image);
				}
				else
				{
					// move the image in front of the text
					stackpanel.Children.Remove(image);
					stackpanel.Children.Insert(0, image);
				}
			}
		}

		public double LabelFontSize
		{
			get
			{
				return textBlock.FontSize;
			}
			set
			{
				textBlock.FontSize = value;
			}
		}
	}
}
