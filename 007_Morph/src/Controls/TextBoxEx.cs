/*
 * Extends TextBox with optional template-driven extras: an entry-helper button whose synchronous
 * or asynchronous delegate can replace the text, a clear button, a watermark, a missing marker and
 * validation wrappers. Each Configure method switches to a named template, applies it and caches
 * its parts in fields. SetAvailabilityOfControls then shows the watermark and missing marker based
 * on focus, text and IsMissing, and runs on every focus change and text change. The helper runs on
 * a click or on F4; a non-null result replaces the text and raises EntryHelperCompleted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Localization;
using Morph.Util;
using Morph.Wpf.Common.Utils;

namespace Morph.Controls
{
	internal class TextBoxEx
		: TextBox
	{
		#region Constructors

		public TextBoxEx()
		{
			Style = (Style)FindResource("MorphSingleLineTextBoxStyle");
		}

		#endregion Constructors

		#region Public Methods

		#region Overrides/Event Handlers

		protected override void OnKeyDown(
			KeyEventArgs e)
		{
			// F4 takes the same path as a click, so it does nothing while the button is absent or
			// disabled.
			if (e.Key == Key.F4)
			{
				InvokeEntryHelperButtonClick();
			}

			base.OnKeyDown(e);
		}

		protected override void OnGotKeyboardFocus(
			KeyboardFocusChangedEventArgs e)
		{
			SetAvailabilityOfControls();

			base.OnGotKeyboardFocus(e);
		}

		protected override void OnLostKeyboardFocus(
			KeyboardFocusChangedEventArgs e)
		{
			SetAvailabilityOfControls();

			base.OnLostKeyboardFocus(e);
		}

		protected override void OnTextChanged(
			TextChangedEventArgs e)
		{
			// The base call raises TextChanged first, so the watermark is updated after the text
			// handlers have run.
			base.OnTextChanged(e);

			SetAvailabilityOfControls();
		}

		#endregion Overrides/Event Handlers

		#region Missing Members

		public void MakeMissable()
		{
			Template = (ControlTemplate)FindResource("MorphEntryHelperTextBox");

			ApplyTemplate();

			_bdrMissing = GetTemplateChild("PART_MissingBorder") as Border;

			if (_bdrMissing != null)
			{
				_bdrMissing.ToolTip = Localizer.Localize("Missing");
			}

			SetAvailabilityOfControls();
		}

		#endregion Missing Members

		#region Entry helper button members

		public void ConfigureEntryHelperButton(
			ImageSource image,
			string toolTipText,
			Func<string, string> click)
		{
			// Detaching first keeps a repeated call from attaching the handler twice.
			if (_buttonBorder != null)
			{
				_buttonBorder.MouseLeftButtonUp -= entryHelperButtonBorder_MouseLeftButtonUp;
			}

			Template = (ControlTemplate)FindResource("MorphEntryHelperTextBox");

			ApplyTemplate();

			_buttonBorder = (Border)GetTemplateChild("PART_ButtonBorder");

			if (_buttonBorder != null)
			{
				// One delegate is set and the other cleared, so only the latest configuration runs
				// on a click.
				_entryHelperButtonClick = click;
				_entryHelperButtonClickAsync = null;

				_buttonBorder.MouseLeftButtonUp +=
					entryHelperButtonBorder_MouseLeftButtonUp;

				_img = (Image)GetTemplateChild("PART_DialogIcon");

				if (_img != null)
				{
					_img.Source = image;
					_img.ToolTip = toolTipText;
				}

				_bdrMissing = GetTemplateChild("PART_MissingBorder") as Border;

				if (_bdrMissing != null)
				{
					_bdrMissing.ToolTip = Localizer.Localize("Missing");
				}

				ShowEntryHelperButton();
				SetAvailabilityOfControls();
			}
		}

		public void ConfigureAsyncEntryHelperButton(
			ImageSource image,
			string toolTipText,
			Func<string, System.Threading.Tasks.Task<string>> clickAsync)
		{
			if (_buttonBorder != null)
			{
				_buttonBorder.MouseLeftButtonUp -= entryHelperButtonBorder_MouseLeftButtonUp;
			}

			Template = (ControlTemplate)FindResource("MorphEntryHelperTextBox");

			ApplyTemplate();

			_buttonBorder = (Border)GetTemplateChild("PART_ButtonBorder");

			if (_buttonBorder != null)
			{
				_entryHelperButtonClickAsync = clickAsync;
				_entryHelperButtonClick = null;

				_buttonBorder.MouseLeftButtonUp +=
					entryHelperButtonBorder_MouseLeftButtonUp;
			}

			_img = (Image)GetTemplateChild("PART_DialogIcon");

			if (_img != null)
			{
				_img.Source = image;
				_img.ToolTip = toolTipText;
			}

			_bdrMissing = GetTemplateChild("PART_MissingBorder") as Border;

			if (_bdrMissing != null)
			{
				_bdrMissing.ToolTip = Localizer.Localize("Missing");
			}

			ShowEntryHelperButton();
			SetAvailabilityOfControls();
		}

		private void entryHelperButtonBorder_MouseLeftButtonUp(
			object sender,
			MouseButtonEventArgs e)
		{
			InvokeEntryHelperButtonClick();
			// The mouse-up is marked handled, so it does not reach ordinary handlers further up
			// the tree.
			e.Handled = true;
		}

		public void ConfigureClearButton()
		{
			// No helper delegate is set here, so F4 does nothing for a clear button; a click
			// empties the text directly.
			Template = (ControlTemplate)FindResource("MorphEntryHelperTextBox");

			ApplyTemplate();

			_buttonBorder = (Border)GetTemplateChild("PART_ButtonBorder");

			if (_buttonBorder != null)
			{
				_buttonBorder.MouseLeftButtonUp +=
					(
					s,
					e) =>
					{
						Text = string.Empty;
						e.Handled = true;
					};
			}

			_img = (Image)GetTemplateChild("PART_DialogIcon");

			if (_img != null)
			{
				_img.Source = ResourceHelper.GetImageSource("Clear");
				_img.ToolTip = "Clear";
			}

			_bdrMissing = GetTemplateChild("PART_MissingBorder") as Border;

			if (_bdrMissing != null)
			{
				_bdrMissing.ToolTip = Localizer.Localize("Missing");
			}

			// The clear button starts disabled and is enabled whenever the text is non-empty.
			EnableEntryHelperButton(false);

			TextChanged += (
				s,
				e) =>
				{
					EnableEntryHelperButton(!string.IsNullOrEmpty(Text));
				};
		}

		public async void InvokeEntryHelperButtonClick()
		{
			// The disabled case covers EnableEntryHelperButton(false), which blocks both clicks
			// and F4.
			if (_buttonBorder == null || !_buttonBorder.IsEnabled)
				return;

			if (_entryHelperButtonClick != null)
			{
				// A null result means the helper was cancelled, so the text stays and no event is
				// raised. A delegate that returns "ABC" sets Text to "ABC" and then raises
				// EntryHelperCompleted.
				var res = _entryHelperButtonClick(Text);

				if (res != null)
				{
					Text = res;

					OnEntryHelperCompleted(EventArgs.Empty);

				}
			}
			else if (_entryHelperButtonClickAsync != null)
			{
				// The await resumes on the UI context, so setting Text afterwards is allowed;
				// because the method is async void, callers do not wait for it.
				var res = await _entryHelperButtonClickAsync(Text);

				if (res != null)
				{
					Text = res;

					OnEntryHelperCompleted(EventArgs.Empty);
				}
			}
		}

		public void EnableEntryHelperButton(
			bool isEnabled)
		{
			// Both parts are needed. A disabled border gets no mouse input, and the icon is dimmed
			// to 30% opacity.
			if (_buttonBorder != null && _img != null)
			{
				_buttonBorder.IsEnabled = isEnabled;

				_img.Opacity = isEnabled ? 1 : 0.3;
			}
		}

		public void HideEntryHelperButton()
		{
			if (_buttonBorder != null)
			{
				WpfUtil.SetVisibility(false, _buttonBorder);
			}
		}

		public void ShowEntryHelperButton()
		{
			if (_buttonBorder != null)
			{
				WpfUtil.SetVisibility(true, _buttonBorder);
			}
		}

		public void RemoveEntryHelperButton()
		{
			if (_buttonBorder != null)
			{
				_buttonBorder.MouseLeftButtonUp -= entryHelperButtonBorder_MouseLeftButtonUp;
			}

			// With both delegates cleared, later clicks and F4 do nothing even if the border is
			// shown again.
			_entryHelperButtonClickAsync = null;
			_entryHelperButtonClick = null;

			HideEntryHelperButton();
		}

		#endregion Entry helper button members

		#region Watermark members

		/// <summary>
		/// Call this to add a simple watermark to the text box.
		/// </summary>
		/// <param name="text">The text to use as the watermark</param>
		public virtual void ConfigureWaterMark(
			string text)
		{
			// SetWaterMark applies the new template before it looks up PART_WaterMark.
			Template = (ControlTemplate)FindResource("MorphWaterMarkTextBox");

			SetWaterMark(text);
		}

		/// <summary>
		/// Call this after ConfigureWaterMark() controls when the water mark changes.
		/// </summary>
		public void SetWaterMark(
			string text)
		{
			// Applying the template first makes the part available right after a template change;
			// without PART_WaterMark in the template, the text is ignored.
			ApplyTemplate();

			_tbWaterMark = (TextBlock)GetTemplateChild("PART_WaterMark");

			if (_tbWaterMark != null)
			{
				_tbWaterMark.Text = text;
			}

			SetAvailabilityOfControls();
		}

		#endregion Watermark members

		#region Wrappers

		public bool ValidateRequired(
			string name,
			bool allowWhiteSpace = false,
			Action beforeMessageCallback = null,
			bool plural = false)
		{
			var isValid = DesktopValidationUtil.ValidateRequiredTextBox(this, name,
				allowWhiteSpace, beforeMessageCallback, plural);

			return isValid;
		}

		/// <summary>
		/// The required-text check under the name the desktop dialogs call (ValidateRequired).
		/// </summary>
		public bool ValidateNotEmpty(
			string name,
			bool allowWhiteSpace = false,
			Action beforeMessageCallback = null)
		{
			return ValidateRequired(name, allowWhiteSpace, beforeMessageCallback);
		}

		public bool ValidateEmailAddress(
			Action beforeMessageCallback = null)
		{
			// The text is trimmed before the check. On failure the callback runs first, then focus
			// returns here and an error box is shown.
			if (!Morph.CSContracts.Util.HelperUtil.IsValidEmail(Text.Trim()))
			{
				if (beforeMessageCallback != null)
					beforeMessageCallback();

				Focus();

				MessageBoxHelper.ErrorMessageBox(
					"The specified email address is invalid.", this);

				return false;
			}

			return true;
		}

		#endregion Wrappers

		#region Dynamic Control Members

		public void SetCustomBackground(
			Brush background)
		{
			// The template is applied first so that its PART_Border can be found; a template
			// without that part makes this call a no-op.
			ApplyTemplate();

			var bdrBorder = GetTemplateChild("PART_Border") as Border;

			if (bdrBorder != null)
				bdrBorder.Background = background;
		}

		public void SetCornerRadius(
			double cornerRadius)
		{
			ApplyTemplate();

			// Same lookup as SetCustomBackground; if PART_Border is missing, nothing changes.
			var bdrBorder = GetTemplateChild("PART_Border") as Border;

			if (bdrBorder != null)
				bdrBorder.CornerRadius = new CornerRadius(cornerRadius);
		}

		#endregion Dynamic Control Members

		#endregion Public Methods

		#region Public Events

		#region EntryHelperCompleted event

		public event EventHandler EntryHelperCompleted;

		protected virtual void OnEntryHelperCompleted(
			EventArgs e)
		{
			EntryHelperCompleted?.Invoke(this, e);
		}


		#endregion EntryHelperCompleted event

		#endregion Public Event

		#region Private Members

		private Border _buttonBorder;
		private Image _img;
		private TextBlock _tbWaterMark;
		private Border _bdrMissing;
		private Func<string, string> _entryHelperButtonClick;
		private Func<string, System.Threading.Tasks.Task<string>> _entryHelperButtonClickAsync;

		private bool _isMissing;

		public bool IsMissing
		{
			get
			{
				return _isMissing;
			}
			set
			{
				_isMissing = value;

				// Updates the missing marker at once.
				SetAvailabilityOfControls();
			}
		}

		/// <summary>
		/// The missing marker follows IsMissing. The watermark shows only while the box lacks
		/// keyboard focus and the text is empty or whitespace, so an unfocused box holding "  "
		/// shows it.
		/// </summary>
		private void SetAvailabilityOfControls()
		{
			if (_bdrMissing != null)
			{
				WpfUtil.SetVisibility(IsMissing, _bdrMissing);
			}

			if (_tbWaterMark != null)
			{
				WpfUtil.SetVisibility(
						!IsKeyboardFocusWithin && string.IsNullOrWhiteSpace(Text),
						_tbWaterMark);
			}
		}

		#endregion Private Members
	}
}
