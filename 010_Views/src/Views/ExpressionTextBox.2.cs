/*
 * Edits expression text that stays in sync with the two-way bindable Expression property, and
 * offers an optional picker opened by F4 or by clicking the template's "border" part. Typing,
 * focus loss and Return raise ExpressionChanged, while a completed picker edit replaces Expression
 * and raises PickerRequested. The field-name and parameter lists given through the setters are
 * passed unchanged to the picker dialog, and the two Validate methods report errors to the user
 * and move focus back to the box.
 */
using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Views
{
	/// <summary>
	/// A control for editing expression text, with a picker for
	/// parameters and field names when enabled.
	/// </summary>
	internal sealed class ExpressionTextBox : TextBox
	{
		/// <summary>
		/// The change callback copies each new value into Text, and OnTextChanged copies Text back
		/// into Expression; the round trip stops because WPF skips the callback when the value is
		/// unchanged.
		/// </summary>
		public static readonly DependencyProperty ExpressionProperty
			= DependencyProperty.Register("Expression", typeof(string), typeof(ExpressionTextBox),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ExpressionPropertyChangedCallback));

		public ExpressionTextBox()
		{
			// The template must be set before SetPickerEnabled, which builds it to find the
			// "border" part.
			this.Template = (ControlTemplate)this.FindResource("paramTextBoxDefaultTemplate");
			this.AcceptsReturn = true;
			this.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
			this.FontFamily = new FontFamily("Verdana");

			SetPickerEnabled(true);
		}

		public ExpressionContext Context
		{
			get; set;
		}

		public IEnumerable<Parameter> GetParameters()
		{
			return _parameters;
		}

		public void SetParameters(IEnumerable<Parameter> value)
		{
			_parameters = value;
		}

		public IEnumerable<string> GetFieldNames()
		{
			return _fieldNames;
		}

		public void SetFieldNames(IEnumerable<string> value)
		{
			_fieldNames = value;
		}

		public override void OnApplyTemplate()
		{
			Border border = (Border)this.GetTemplateChild("border");
			if (border != null)
			{
				// The template's border acts as the picker button; a new handler is attached each
				// time a template is applied.
				border.MouseLeftButtonUp += delegate
				{
					SeekOutReplacementParameter();
				};
			}

			base.OnApplyTemplate();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// F4 is ignored while the picker is disabled, and Return only raises ExpressionChanged
			// with empty args.
			if (e.Key == Key.F4 && IsPickerEnabled())
			{
				SeekOutReplacementParameter();
			}
			else if (e.Key == Key.Return)
			{
				RaiseExpressionEdited(System.EventArgs.Empty);
			}

			base.OnKeyDown(e);
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			this.Expression = this.GetTextValue();
			RaiseExpressionEdited(e);
			base.OnTextChanged(e);
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
			this.Expression = this.GetTextValue();
			RaiseExpressionEdited(System.EventArgs.Empty);
			base.OnLostFocus(e);
		}

		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			if (IsPickerEnabled())
			{
				// Marking the input handled stops the typed text from being inserted, so input is
				// blocked whenever the filter returns true; no filtering happens with the picker
				// disabled.
				e.Handled = TextInputFilter.IsAlphaNumericUnderscoreMinus(this, e.Text);
			}

			base.OnPreviewTextInput(e);
		}

		private void SeekOutReplacementParameter()
		{
			string inItem = ControlUtil.EditExpression(this.Expression, GetFieldNames(), GetParameters(), Context);
			// A null result leaves the expression untouched; otherwise setting Expression also
			// updates Text through the property callback.
			if (inItem != null)
			{
				this.Expression = inItem;
				RaisePickerRequested(System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Used to validate that an expression has been entered
		/// </summary>
		/// <param name="element"></param>
		/// <param name="isAreString"></param>
		/// <returns></returns>
		public bool ValidateNotEmpty(string element, bool isAreString)
		{
			// Null, empty and whitespace-only expressions all fail; focus returns to the box
			// before the message is shown.
			if (string.IsNullOrWhiteSpace(this.Expression))
			{
				this.Focus();
				MessageService.ShowError(element + " " + ContractsUtil.IsAreString(isAreString) + " " + Strings.NotSetError, null);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Validates the fact that what is entered is not a macro parameter
		/// </summary>
		/// <param name="element"></param>
		/// <param name="project">
		///		The project whose macro parameters are looked for.
		///	</param>
		/// <returns></returns>
		public bool ValidateNameUnused(string element, Project project)
		{
			bool isError;
			// Only the isError output matters here; true means the text was taken as a macro
			// parameter and validation fails.
			ClipboardHelper.GetMacro(this.Expression, project, out isError);
			if (isError)
			{
				this.Focus();
				MessageService.ShowError(element + Strings.MustNotUseMacroParameter, null);
				return false;
			}
			return true;
		}

		public bool IsPickerEnabled()
		{
			return _pickerEnabled;
		}

		public void SetPickerEnabled(bool value)
		{
			_pickerEnabled = value;
			// ApplyTemplate builds the template first, so GetTemplateChild can find the border
			// even before the control is loaded.
			ApplyTemplate();
			Border border = (Border)this.GetTemplateChild("border");
			if (border != null)
			{
				WpfUtil.SetVisibility(_pickerEnabled, border);
			}
		}

		// Helpers

		private static void ExpressionPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			ExpressionTextBox mc = (ExpressionTextBox)dependencyObject;
			mc.SetTextValue((string)dependencyPropertyChangedEventArgs.NewValue);
		}

		#region Fields

		/// <summary>
		/// Both lists stay null until their setters are called and are handed to the picker as they
		/// stand.
		/// </summary>
		private IEnumerable<Parameter> _parameters;
		private IEnumerable<string> _fieldNames;
		private bool _pickerEnabled;

		#endregion

		#region Properties

		// Calls methods that handle updating our dependency property
		public string Expression
		{
			get { return (string)GetValue(ExpressionProperty); }

			set { SetValue(ExpressionProperty, value); }
		}

		#endregion

		#region TextBox methods

		public string GetTextValue()
		{
			return this.Text;
		}

		public void SetTextValue(string value)
		{
			this.Text = value;
		}

		#endregion

		/// <summary>
		/// Raised on every text change with the TextChangedEventArgs, and with empty args on focus
		/// loss and Return.
		/// </summary>
		public event System.EventHandler ExpressionChanged;

		/// <summary>
		/// Raised only after the picker returns a non-null expression.
		/// </summary>
		public event System.EventHandler PickerRequested;

		private void RaiseExpressionEdited(System.EventArgs e)
		{
			ExpressionChanged?.Invoke(this, e);
		}

		private void RaisePickerRequested(System.EventArgs e)
		{
			PickerRequested?.Invoke(this, e);
		}
	}
}
