/*
 * A WPF user control that wraps an expression editor box with undo, redo and clear buttons, insert
 * commands for a date, a file or a folder path (absolute or relative to the document path), and a
 * parse-error display. Each text change goes through OnExpressionTextChanged to UpdateState, which
 * re-parses the text and shows either a clickable error link or plain error text, and then raises
 * Changed. Handler failures are caught and reported through ErrorOccurred rather than rethrown.
 * The relative-path and document-folder items depend on SetDocumentPath having been given a
 * non-empty path.
 */
namespace Views
{
	internal sealed partial class ExpressionEditor : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Starts empty; only SetDocumentPath replaces it, and that call also decides whether the
		/// relative-path and document-folder menu items are enabled.
		/// </summary>
		private string documentPath = string.Empty;

		public ExpressionEditor()
		{
			InitializeComponent();
		}

		public void InsertIntoEditor(string text)
		{
			// When the box is disabled, for example after DisableEditing, the dialog handlers and
			// the ApplyInput fallback insert nothing.
			if (ExpressionBox.IsEnabled)
			{
				ExpressionBox.InsertText(text);
				ExpressionBox.FocusEditor();
			}
		}

		public void ApplyInput(string text)
		{
			// The && short-circuits, so padding is tried only when quote handling declines; if
			// either helper handles the text, the editor is just refocused, otherwise the text is
			// inserted as it is.
			if (!TextEditHelper.ApplyQuote(ExpressionBox, text) && !TextEditHelper.ApplyPadding(this, text))
			{
				InsertIntoEditor(text);
			}
			else
			{
				ExpressionBox.FocusEditor();
			}
		}

		public void Refresh()
		{
			ExpressionBox.FocusEditor();
		}

		/// <summary>
		/// The character just before the caret (empty at the start): the neighbour TextEditHelper pads against.
		/// </summary>
		public string GetTextBeforeCaret()
		{
			// With "abcd" and the caret at 3, Substring(2, 1) gives "c"; a caret at 0 gives the
			// empty string.
			int caret = ExpressionBox.CaretIndex;
			return caret > 0 ? ExpressionBox.Text.Substring(caret - 1, 1) : string.Empty;
		}

		/// <summary>
		/// The character just after the caret (empty at the end).
		/// </summary>
		public string GetTextAfterCaret()
		{
			int caret = ExpressionBox.CaretIndex;
			// With "abcd" and the caret at 3 this gives "d"; at 4 the caret is at the end and the
			// result is empty.
			return caret < ExpressionBox.Text.Length ? ExpressionBox.Text.Substring(caret, 1) : string.Empty;
		}

		public void InsertText(string text)
		{
			ExpressionBox.InsertText(text);
		}

		/// <summary>
		/// Moves the caret as the left and right keys do (by word with control, extending the selection with shift);
		/// other keys are not sent.
		/// </summary>
		public void SendKey(System.Windows.Input.Key key, bool shift, bool control)
		{
			// Any key other than Left or Right leaves this null, so the ?.Execute below does
			// nothing.
			System.Windows.Input.RoutedUICommand command = null;
			if (key == System.Windows.Input.Key.Left)
			{
				// Shift picks a Select command and control picks the word form; for example, shift
				// and control with Left give SelectLeftByWord.
				command = shift ? (control ? System.Windows.Documents.EditingCommands.SelectLeftByWord : System.Windows.Documents.EditingCommands.SelectLeftByCharacter)
					: (control ? System.Windows.Documents.EditingCommands.MoveLeftByWord : System.Windows.Documents.EditingCommands.MoveLeftByCharacter);
			}
			else if (key == System.Windows.Input.Key.Right)
			{
				command = shift ? (control ? System.Windows.Documents.EditingCommands.SelectRightByWord : System.Windows.Documents.EditingCommands.SelectRightByCharacter)
					: (control ? System.Windows.Documents.EditingCommands.MoveRightByWord : System.Windows.Documents.EditingCommands.MoveRightByCharacter);
			}
			command?.Execute(null, ExpressionBox);
		}

		private void OnInsertDateClick(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// The dialog starts at the current time and may replace it through ref; text is
				// inserted only when the dialog returns true and a date is set, as a resource
				// prefix followed by the ISO date.
				System.DateTime? date = System.DateTime.Now;
				if (Morph.Controls.DateDialog.ShowDateDialog(ref date, System.Windows.Window.GetWindow(this)) && date.HasValue)
				{
					InsertIntoEditor(ResourceStrings.ResolveString(548572837) + Morph.CSContracts.Util.ContractsUtil.FormatDateTimeAsIsoDate(date.Value));
				}
			}
			catch (System.Exception ex)
			{
				RaiseError(ex, string.Empty);
			}
		}

		private void OnInsertFileClick(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				string text = FileDialogService.ShowOpenFile(ResourceStrings.ResolveString(548511860), null, ResourceStrings.ResolveString(548575952), null, true, System.Windows.Window.GetWindow(this));
				// A null or empty result means no file was chosen, and nothing is inserted.
				if (!string.IsNullOrEmpty(text))
				{
					InsertIntoEditor(Morph.CSContracts.Util.StringUtil.InQuotes(text));
				}
			}
			catch (System.Exception ex)
			{
				RaiseError(ex, string.Empty);
			}
		}

		private void OnInsertPathClick(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				string text = FileDialogService.ShowFolderBrowser(ResourceStrings.ResolveString(548511773), string.Empty, System.Windows.Window.GetWindow(this));
				if (!string.IsNullOrEmpty(text))
				{
					InsertIntoEditor(Morph.CSContracts.Util.StringUtil.InQuotes(text));
				}
			}
			catch (System.Exception ex)
			{
				RaiseError(ex, string.Empty);
			}
		}

		private void OnInsertRelativeFileClick(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				string text = FileDialogService.ShowOpenFile(ResourceStrings.ResolveString(548511860), null, ResourceStrings.ResolveString(548575952), null, true, System.Windows.Window.GetWindow(this));
				if (!string.IsNullOrEmpty(text))
				{
					// The chosen file is made relative to the document path before quoting.
					InsertIntoEditor(Morph.CSContracts.Util.StringUtil.InQuotes(PathRelativizer.ComputeRelativePath(text, GetDocumentPath())));
				}
			}
			catch (System.Exception ex)
			{
				RaiseError(ex, string.Empty);
			}
		}

		private void OnInsertRelativePathClick(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				string text = FileDialogService.ShowFolderBrowser(ResourceStrings.ResolveString(548511773), string.Empty, System.Windows.Window.GetWindow(this));
				if (!string.IsNullOrEmpty(text))
				{
					InsertIntoEditor(Morph.CSContracts.Util.StringUtil.InQuotes(PathRelativizer.ComputeRelativePath(text, GetDocumentPath())));
				}
			}
			catch (System.Exception ex)
			{
				RaiseError(ex, string.Empty);
			}
		}

		private void OnInsertDocumentFolderClick(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// Without a document path there is no folder to insert, so the click does nothing.
				if (!string.IsNullOrEmpty(GetDocumentPath()))
				{
					InsertIntoEditor(Morph.CSContracts.Util.StringUtil.InQuotes(System.IO.Path.GetDirectoryName(GetDocumentPath())));
				}
			}
			catch (System.Exception ex)
			{
				RaiseError(ex, string.Empty);
			}
		}

		private void OnErrorLinkClick(object sender, System.Windows.RoutedEventArgs e)
		{
			// Only UpdateState writes this Tag, storing the parse error's start position; the
			// unboxing cast relies on that.
			int location = (int)ErrorLink.Tag;
			ExpressionBox.ClearSelection();
			ExpressionBox.SetCaretOffset(location);
			ExpressionBox.ScrollToCaret();
			ExpressionBox.FocusEditor();
		}

		private void OnExpressionTextChanged(object sender, System.EventArgs e)
		{
			// The state is updated before Changed is raised, so listeners see the current error
			// display and button states.
			UpdateState();
			RaiseChanged(e);
		}

		private void OnExpressionInserting(object sender, Morph.CSContracts.CancelObjectEventArgs e)
		{
			try
			{
				// Setting Cancel when ApplyQuote handled the text stops the normal insertion, so
				// the text is not added twice.
				string obj = e.Object.ToString();
				e.Cancel = TextEditHelper.ApplyQuote(ExpressionBox, obj);
			}
			catch (System.Exception ex)
			{
				RaiseError(ex, string.Empty);
			}
		}

		private void OnExpressionError(object sender, ExceptionEventArgs2 e)
		{
			RaiseError(e.GetException(), e.GetDetails());
		}

		private void OnExpressionFocusWithinChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			// Raised only when focus enters the box, not when it leaves.
			if (ExpressionBox.IsKeyboardFocusWithin)
			{
				RaiseFocusWithinChanged(System.EventArgs.Empty);
			}
		}

		private void OnRedoClick(object sender, System.Windows.RoutedEventArgs e)
		{
			ExpressionBox.Redo();
		}

		private void OnUndoClick(object sender, System.Windows.RoutedEventArgs e)
		{
			ExpressionBox.Undo();
		}

		private void OnClearClick(object sender, System.Windows.RoutedEventArgs e)
		{
			ExpressionBox.ClearText();
			ExpressionBox.FocusEditor();
		}

		public string Expression
		{
			get
			{
				// Leading and trailing whitespace stays in the box but is trimmed from the
				// returned value.
				return ExpressionBox.Text.Trim();
			}
			set
			{
				// The old marker is cleared first; UpdateState then re-parses the new text and may
				// mark a new error.
				ExpressionBox.ClearErrorMarker();
				ExpressionBox.Text = value;
				UpdateState();
			}
		}

		public string GetValueText()
		{
			return ValueBox.Text;
		}

		public void SetLabel(string text)
		{
			// The caption text depends on whether the value is empty; the value box always gets
			// the text unchanged.
			CaptionBox.Text = (string.IsNullOrEmpty(text) ? Morph.CSContracts.Localization.Localizer.Localize(this, ResourceStrings.ResolveString(548639924)) : Morph.CSContracts.Localization.Localizer.Localize(this, ResourceStrings.ResolveString(548511748)));
			ValueBox.Text = text;
		}

		private void UpdateState()
		{
			Morph.Wpf.Common.Utils.WpfUtil.EnableControls(!string.IsNullOrEmpty(ExpressionBox.Text), ClearButton);
			Morph.Wpf.Common.Utils.WpfUtil.EnableControls(ExpressionBox.CanUndo(), UndoButton);
			Morph.Wpf.Common.Utils.WpfUtil.EnableControls(ExpressionBox.CanRedo(), RedoButton);
			// The parse is rerun on the untrimmed text for every update, and a null result or null
			// Value means no error.
			Morph.DataServices.Expressions.FormulaErrorInfo<string> value = Morph.Engine.Expressions.Formula.getParseError(ExpressionBox.Text)?.Value;
			if (value != null)
			{
				if (value.FormulaLocation != null)
				{
					// A located error shows a link whose tooltip ends with the start position, and
					// the span from start to end is highlighted in the box.
					ErrorLink.Tag = value.FormulaLocation.StartPosition;
					ErrorLink.LinkText = value.Error;
					((System.Windows.FrameworkElement)ErrorLink).ToolTip = "" + ResourceStrings.ResolveString(548511791) + value.FormulaLocation.StartPosition;
					Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, ErrorLink);
					Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, ErrorText);
					ExpressionBox.MarkError(value.FormulaLocation.StartPosition, value.FormulaLocation.EndPosition);
					ExpressionBox.Redraw();
				}
				else
				{
					// An error without a location cannot be marked, so its message is shown as
					// plain text instead of as the link.
					ExpressionBox.ClearErrorMarker();
					ErrorText.Text = value.Error;
					Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, ErrorLink);
					Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, ErrorText);
				}
			}
			else
			{
				ExpressionBox.ClearErrorMarker();
				Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, ErrorLink, ErrorText);
			}
		}

		public void DisableEditing()
		{
			// Undo, redo and clear are disabled here, but EnableEditing re-enables them only
			// through UpdateState, which follows the current text and undo history.
			Morph.Wpf.Common.Utils.WpfUtil.EnableControls(false, ToolPanel, UndoButton, RedoButton, ClearButton, ExpressionBox, ErrorLink);
		}

		public void EnableEditing()
		{
			Morph.Wpf.Common.Utils.WpfUtil.EnableControls(true, ToolPanel, ExpressionBox, ErrorLink);
			UpdateState();
		}

		public double GetEditorHeight()
		{
			return ExpressionBox.ActualHeight;
		}

		public string GetDocumentPath()
		{
			return documentPath;
		}

		public void SetDocumentPath(string path)
		{
			documentPath = path;
			// These three items are enabled only while a non-empty document path is set.
			Morph.Wpf.Common.Utils.WpfUtil.EnableControls(!string.IsNullOrEmpty(documentPath), InsertRelativeFileItem, InsertRelativePathItem, InsertDocumentFolderItem);
		}

		public event System.EventHandler Changed;

		public event ErrorEventHandler ErrorOccurred;

		public event System.EventHandler FocusWithinChanged;

		protected void RaiseChanged(System.EventArgs e)
		{
			Changed?.Invoke(this, e);
		}

		protected void RaiseError(ExceptionEventArgs2 e)
		{
			ErrorOccurred?.Invoke(this, e);
		}

		/// <summary>
		/// The exception and details are wrapped in ExceptionEventArgs2; with no subscribers the
		/// error is dropped.
		/// </summary>
		protected void RaiseError(System.Exception exception, string details)
		{
			ErrorOccurred?.Invoke(this, new ExceptionEventArgs2(exception, details));
		}

		protected void RaiseFocusWithinChanged(System.EventArgs e)
		{
			FocusWithinChanged?.Invoke(this, e);
		}
	}
}
