/*
 * Shows the full text as a tooltip when single-line text is cut off, and switches the foreground
 * between shared enabled and disabled brushes. Size changes and text changes both recompute the
 * tooltip, and the text listener exists only while the control is loaded.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Util;

namespace Morph.Controls
{
	internal class TextBlockEx
		: TextBlock
	{
		public TextBlockEx()
		{
			SizeChanged += control_SizeChanged;
			IsEnabledChanged += control_IsEnabledChanged;
			Loaded += control_Loaded;
			Unloaded += control_Unloaded;
		}


		private DependencyPropertyDescriptor _textChanged;

		private object _autoToolTip;

		public bool IsAutoToolTipEnabled { get; set; } = true;

		private void control_Loaded(
			object sender,
			RoutedEventArgs e)
		{
			// DependencyPropertyDescriptor.AddValueChanged keeps a reference to this control, so
			// the listener is added on Loaded and removed on Unloaded.
			_textChanged = DependencyPropertyDescriptor.FromProperty(
				TextProperty, typeof(TextBlock));

			_textChanged?.AddValueChanged(this, control_TextChanged);
		}

		private void control_Unloaded(
			object sender,
			RoutedEventArgs e)
		{
			_textChanged?.RemoveValueChanged(this, control_TextChanged);

			_textChanged = null;
		}

		private void control_TextChanged(
			object sender,
			System.EventArgs e)
		{
			ComputeAutoToolTip(this);
		}

		private void control_SizeChanged(
			object sender,
			SizeChangedEventArgs e)
		{
			ComputeAutoToolTip(this);
		}

		private void control_IsEnabledChanged(
			object sender,
			DependencyPropertyChangedEventArgs e)
		{
			Foreground = IsEnabled ? TextBrush : DisabledTextBrush;
		}

		private static void ComputeAutoToolTip(
			TextBlockEx textBlock)
		{
			// Wrapped text, empty text and a control not yet laid out are skipped, clearing any
			// earlier tooltip that was set here.
			if (string.IsNullOrEmpty(textBlock.Text)
				|| textBlock.ActualWidth == 0
				|| textBlock.TextWrapping != TextWrapping.NoWrap)
			{
				ClearAutoToolTip(textBlock);
				return;
			}

			if (!textBlock.IsAutoToolTipEnabled)
			{
				ClearAutoToolTip(textBlock);
				return;
			}

			// Measuring with unlimited space gives the width the text wants; an ActualWidth below
			// that width means the text is cut off.
			textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

			double width = textBlock.DesiredSize.Width;

			if (textBlock.ActualWidth < width)
			{
				// The tooltip is kept in _autoToolTip so that ClearAutoToolTip can tell it apart
				// from a tooltip set elsewhere.
				textBlock._autoToolTip = StringUtil.AbbreviateWithEllipsis(textBlock.Text, 150);
				ToolTipService.SetToolTip(textBlock, textBlock._autoToolTip);
			}
			else
			{
				ToolTipService.SetToolTip(textBlock, null);
			}
		}

		private static void ClearAutoToolTip(
			TextBlockEx textBlock)
		{
			// Only a tooltip set by this class is removed; one assigned by other code stays.
			if (textBlock._autoToolTip != null
				&& ReferenceEquals(ToolTipService.GetToolTip(textBlock), textBlock._autoToolTip))
			{
				ToolTipService.SetToolTip(textBlock, null);
			}

			textBlock._autoToolTip = null;
		}

		/// <summary>
		/// Both brushes are resolved once and shared by all instances.
		/// </summary>
		public static Brush TextBrush { get; }
			= ResourceHelper.FindResource<Brush>("ControlTextBrush");

		public static Brush DisabledTextBrush { get; }
			= ResourceHelper.FindResource<Brush>("DisabledTextBrush");
	}
}
