/*
 * TextBlock that shows its text as a tooltip only when it is wider than the space the block has,
 * and switches its foreground between two resource brushes as it is enabled or disabled. The width
 * check reruns on every size change and, while the control is loaded, on every Text change. The
 * Text listener is attached in Loaded and detached in Unloaded, so it exists only while the
 * control is in a loaded tree.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace Editors {
	internal class EllipsisTextBlock : TextBlock {
		private DependencyPropertyDescriptor _textPropertyListener;
		/// <summary>
		/// Holds the tooltip object set here, so it can later be recognised by reference.
		/// </summary>
		private object _autoToolTip;

		public EllipsisTextBlock() {
			SizeChanged += TextBlockToolTipControl_SizeChanged;
			IsEnabledChanged += TextBlockToolTipControl_IsEnabledChanged;
			Loaded += TextBlockToolTipControl_Loaded;
			Unloaded += TextBlockToolTipControl_Unloaded;

		}

		private void TextBlockToolTipControl_Loaded(object sender, RoutedEventArgs e) {
			_textPropertyListener = DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock));
			_textPropertyListener?.AddValueChanged(this, _OnHasTextChanged);
		}

		private void TextBlockToolTipControl_Unloaded(object sender, RoutedEventArgs e) {
			_textPropertyListener?.RemoveValueChanged(this, _OnHasTextChanged);
			_textPropertyListener = null;
		}

		private void _OnHasTextChanged(object s, EventArgs e) {
			_upateToolTip(this);
		}

		private void _upateToolTip(TextBlock textBlock) {
			// With no text, before layout (width 0), or when the text wraps, only a tooltip set here
			// earlier is cleared.
			if (String.IsNullOrEmpty(textBlock.Text) || textBlock.ActualWidth == 0 || textBlock.TextWrapping != TextWrapping.NoWrap) {
				_clearAutoToolTip(textBlock);
				return;
			}
			// Measuring with unlimited space gives the width the whole text needs on one line;
			// e.g. ActualWidth 80 and desired 120 means the text is cut off, so a tooltip is set.
			textBlock.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
			var desired = textBlock.DesiredSize.Width;
			if (textBlock.ActualWidth < desired) {
				// The tooltip text is abbreviated by StringUtil with a limit of 150.
				_autoToolTip = StringUtil.AbbreviateWithEllipsis(textBlock.Text, 150);
				ToolTipService.SetToolTip(textBlock, _autoToolTip);
			} else
				ToolTipService.SetToolTip(textBlock, null);
		}

		private void _clearAutoToolTip(TextBlock textBlock) {
			if (_autoToolTip != null && ReferenceEquals(ToolTipService.GetToolTip(textBlock), _autoToolTip))
				ToolTipService.SetToolTip(textBlock, null);
			_autoToolTip = null;
		}

		void TextBlockToolTipControl_SizeChanged(object sender, SizeChangedEventArgs e) {
			_upateToolTip(this);
		}

		void TextBlockToolTipControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
			// FindResource throws if either brush key cannot be found from this control.
			this.Foreground = this.IsEnabled ? (Brush)this.FindResource("TextBlockForegroundNormal") : (Brush)this.FindResource("TextBlockForegroundDisabled");
		}
	}
}
