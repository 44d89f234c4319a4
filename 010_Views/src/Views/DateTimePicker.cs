/*
 * Holds a date/time value as text in a styled TextBox whose template button opens a date/time
 * dialog. The text is parsed with DateTime.TryParse on demand rather than stored separately.
 * SetValue writes new text and raises the private DatetimeChanged event, which callers reach
 * through the Add/Remove handler methods. Validate reports unparseable or empty text to the user
 * and focuses the box.
 */
using Morph.Wpf.Common.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;


namespace Views
{
	/// <summary>
	/// Wraps and allows data binding of text in a text box with a datetime picker popup,
	/// to validate the proper date/time format, and to check for emptiness.
	/// </summary>
	internal sealed class DateTimePicker : TextBox
	{
		#region Events

		event EventHandler	DatetimeChanged;

		#endregion


		public
		DateTimePicker()
		{
			Style = (Style)FindResource(rl.Kx0mDDCjpnFVdDNoJTLVXeFe6oBaHtlm);
		}

		/// ------------------------------------------------------------------------------------
		public override void
		OnApplyTemplate()
		{
			var b	= (Button)GetTemplateChild(rl.tOO5WNVNvhC5lJTKoESS9_IOFa40);
			if (b != null)
			{
				b.Click		+= OnPickButtonClick;
			}

			base.OnApplyTemplate();
		}

		void
		OnPickButtonClick(object _, RoutedEventArgs _2)
		{
			DateTime? v	= ParsedValue();
			// The current text's parsed value, or null if it is empty or unparseable, is passed by
			// ref. It is applied only when the dialog returns true.
			if (DateTimeDialog.EditDateTime(ref v, Window.GetWindow(this)))
			{
				SetValue(v);
			}
		}

		/// ------------------------------------------------------------------------------------
		public DateTime? ParsedValue()
		{
			DateTime? result	= null;
			if (!string.IsNullOrEmpty(Text) &&
				DateTime.TryParse(Text, out DateTime d))
			{
				result	= d;
			}

			return result;
		}

		/// ------------------------------------------------------------------------------------
		public void
		SetValue(DateTime? d)
		{
			// Leaves the text untouched and raises no event when the new value equals what the
			// text already parses to, including null against empty text.
			if (d== ParsedValue())
			{
				return;
			}

			if (d != null)
			{
				// Default ToString() uses the culture's general pattern, which has no
				// milliseconds. Values with milliseconds are therefore formatted as the short
				// date, a separator and the long time pattern after a regex replacement.
				if (d.Value.Millisecond > 0)
				{
					var formatStr	= System.Text.RegularExpressions.Regex.Replace(
										System.Globalization.DateTimeFormatInfo.CurrentInfo.LongTimePattern,
										ry.fOFw5l4rmmZESXJW6IMJ9QhoTuQ,
										rx.P96qNw8WsJ5ZHE7ALRH_IBQr4ULG);

					Text = d.Value.ToString(System.Globalization.
											DateTimeFormatInfo.CurrentInfo.ShortDatePattern +
											rn.tg66eSgmK1qsfZB4zkxT6hs + formatStr);

				}
				else
				{
					Text = d.Value.ToString();
				}
			}
			else
			{
				Text = string.Empty;
			}

			RaiseValueChanged(EventArgs.Empty);
		}

		public bool
		HasInvalidText()
		{
			// Whitespace-only text is not counted as invalid here; Validate rejects it afterwards
			// as empty.
			return (!string.IsNullOrWhiteSpace(Text) && ParsedValue() == null);
		}

		public bool
		Validate(string owner)
		{
			// Returns false in two cases: text that does not parse, and empty or whitespace text.
			// For example, "   " passes HasInvalidText, but ParsedValue returns null, so the
			// second error is shown.
			if (HasInvalidText())
			{
				Focus();
				MessageDialogs.ShowError(owner + rx.riFmT8_ejd, this);
				return false;
			}
			else if (ParsedValue() == null)
			{
				Focus();
				MessageDialogs.ShowError(owner + ry.GEIh194OTH2DrBuC94IHB_ejd, this);
				return false;
			}

			return true;
		}

		public void
		AddValueChangedHandler(EventHandler handler)
		{
			DatetimeChanged += handler;
		}

		public void
		RemoveValueChangedHandler(EventHandler handler)
		{
			DatetimeChanged -= handler;
		}


		#region EventRaising

		void
		RaiseValueChanged(EventArgs e)
		{
			DatetimeChanged?.Invoke(this, e);
		}
	}

	#endregion
}
