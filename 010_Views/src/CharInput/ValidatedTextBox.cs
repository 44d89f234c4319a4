/*
 * A text box that applies the MorphTextBox style, links its template's clear icon to clearing the
 * text, and enables that icon only while there is text. It also offers a non-empty check with a
 * warning and an indicator brush on the template border.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace CharInput
{
	internal sealed class ValidatedTextBox : BaseTextBox
	{
		private bool showClearIcon = true;
		private Border borderIcon;
		private Border borderClear;

		public ValidatedTextBox()
		{
			Style = (Style) FindResource("MorphTextBox");
			// Applying the template here runs OnApplyTemplate, so the template parts are found as
			// soon as the box is built.
			ApplyTemplate();
		}

		public override void OnApplyTemplate()
		{
			borderClear = GetTemplateChild("PART_ClearIcon") as Border;
			if (borderClear != null)
			{
				borderClear.ToolTip = Localizer.Localize("Очистить текстовое поле");
				borderClear.MouseLeftButtonUp += BorderClear_MouseLeftButtonUp;
			}

			borderIcon = GetTemplateChild("PART_Border") as Border;
			// Text may already be set when the template loads, so the icon state is refreshed
			// here.
			InternalRefreshBorderClear();
			base.OnApplyTemplate();
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			InternalRefreshBorderClear();
			base.OnTextChanged(e);
		}

		private void InternalRefreshBorderClear()
		{
			if (borderClear != null)
			{
				borderClear.IsEnabled = !string.IsNullOrEmpty(Text);
			}
		}

		public bool ValidateNotEmpty(string fieldName)
		{
			if (string.IsNullOrEmpty(Text))
			{
				Focus();
				// Focus moves to the box before the warning, so the empty field is active when the
				// warning shows.
				MessageHelper.ShowWarning(fieldName + " требуется обязательно", this);
				return false;
			}

			return true;
		}

		public bool GetRequired()
		{
			return showClearIcon;
		}

		public void SetRequired(bool value)
		{
			showClearIcon = value;
			ApplyVisibilityClearIcon();
		}

		public Brush IndicatorBrush
		{
			// Null until the template has been applied; before that the setter does nothing.
			get => borderIcon?.BorderBrush;
			set
			{
				if (borderIcon != null)
				{
					borderIcon.BorderBrush = value;
				}
			}
		}

		private void ApplyVisibilityClearIcon()
		{
			ApplyTemplate();
			// This local shadows the field and looks up PART_Icon, a different part from the
			// field's PART_Border.
			Border borderIcon = (Border)GetTemplateChild("PART_Icon");
			if (borderIcon != null)
			{
				WpfUtil.SetVisibility(showClearIcon, borderIcon);
			}
		}

		private void BorderClear_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			Clear();
		}
	}
}
