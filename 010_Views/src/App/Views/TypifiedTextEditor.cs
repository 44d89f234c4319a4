/*
 * Edits a TypifiedText value in one of four modes, which the user picks in a small source selector
 * at the grid's right. FolderPath shows a text editor: a plain box, a file path box or a folder
 * path box, chosen by parameterKind. DirectInput shows a parameter combo box. FilePath and Picker
 * share one choice selector, filled from the primary or secondary options. Each mode keeps its own
 * cached string, so switching modes puts that mode's last value back into TypifiedText.Value. When
 * the control refreshes a child's items or selection itself, it first detaches its own handler so
 * the refresh is not taken as a user change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Parameters;

namespace App.Views;

/// <summary>
/// All four editors sit in grid column 0 and are told apart only by visibility. Column 1 holds the
/// pick button and column 2 holds the mode selector.
/// </summary>
internal class TypifiedTextEditor: UserControl
{
	/// <summary>
	/// Binds two-way by default. Every new value, whether from a binding or the setter, goes
	/// through OnTypifiedTextChanged, which rebinds the whole editor to the new object.
	/// </summary>
	public static readonly DependencyProperty TypifiedTextProperty = DependencyProperty.Register(StringResources.GetString(1620424791), typeof(TypifiedText), typeof(TypifiedTextEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTypifiedTextChanged));

	/// <summary>
	/// Read only by ValidateInput. When false, validation passes without checking any editor.
	/// </summary>
	private bool isEditable;

	/// <summary>
	/// When true, each keystroke in a text editor commits. When false, the path boxes' path-changed
	/// events also commit. Return and lost focus commit in both cases.
	/// </summary>
	private bool liveUpdate = true;

	private string dialogTitle = StringResources.GetString(1620424792);

	/// <summary>
	/// Supplies the list for the pick button. While it is null, clicking the button does nothing.
	/// </summary>
	private Func<Task<List<string>>> itemsLoader;

	private Grid grid;

	private readonly ConnectorSourceSelector sourceSelector;

	private readonly EmailInputBox textBox;

	private readonly FolderPathBox folderPathBox;

	private readonly PathTextBox pathTextBox;

	private readonly ParameterComboBox parameterComboBox;

	private readonly ColumnNameSelector choiceSelector;

	private readonly Button pickButton;

	/// <summary>
	/// Per-mode caches: textValue serves FolderPath, primaryChoiceValue serves FilePath,
	/// parameterValue serves DirectInput and secondaryChoiceValue serves Picker. Only the active
	/// mode's cache is copied into TypifiedText.Value.
	/// </summary>
	private string textValue = string.Empty;

	private string primaryChoiceValue = string.Empty;

	private string parameterValue = string.Empty;

	private string secondaryChoiceValue = string.Empty;

	/// <summary>
	/// Item lists for the shared choice selector in FilePath and Picker mode. Either may be null
	/// until it is set.
	/// </summary>
	private IEnumerable<string> primaryOptions;

	private IEnumerable<string> secondaryOptions;

	/// <summary>
	/// Decides which text editor FolderPath mode shows and which box GetActiveTextBox returns.
	/// </summary>
	private HelperKind parameterKind;

	/// <summary>
	/// These four flags decide which mode labels UpdateModeItems offers in the source selector. All
	/// four start shown.
	/// </summary>
	private bool showTextMode = true;

	private bool showParameterMode = true;

	private bool showChoiceMode = true;

	private bool showFolderMode = true;

	private string choiceModeLabelText = StringResources.GetString(1620414818);

	private string textModeLabelText = StringResources.GetString(1620318174);

	private string parameterModeLabel = StringResources.GetString(1620350835);

	private string folderModeLabel = StringResources.GetString(1620344028);

	/// <summary>
	/// The bound object that the editor reads and writes. It is null until something is bound, and
	/// while it is null BindTypifiedText hides the editors.
	/// </summary>
	private TypifiedText typifiedText;

	public event EventHandler ValueChanged;

	public event EventHandler ModeChanged;

	/// <summary>
	/// Raised with the chosen string when the choice selector reports an item chosen. This is
	/// separate from its SelectedValueChanged.
	/// </summary>
	public event StringEventHandler ChoiceSelected;

	public bool IsEditable
	{
		get
		{
			return isEditable;
		}
		set
		{
			isEditable = value;
		}
	}

	public bool LiveUpdate
	{
		get
		{
			return liveUpdate;
		}
		set
		{
			liveUpdate = value;
		}
	}

	public string GetDialogTitle()
	{
		return dialogTitle;
	}

	public void SetDialogTitle(string e)
	{
		dialogTitle = e;
	}

	public Func<Task<List<string>>> GetItemsLoader()
	{
		return itemsLoader;
	}

	public void SetItemsLoader(Func<Task<List<string>>> e)
	{
		itemsLoader = e;
	}

	/// <summary>
	/// Column 0 stretches to hold the stacked editors, and two auto columns follow for the pick
	/// button and the mode selector. UpdateModeItems runs before the selector's handler is
	/// attached, so filling its items raises no mode change.
	/// </summary>
	public TypifiedTextEditor()
	{
		grid = new Grid();
		WpfUtil.AddGridColumns(grid, new GridLength[] { new GridLength(1.0, GridUnitType.Star), GridLength.Auto, GridLength.Auto });
		sourceSelector = new ConnectorSourceSelector
		{
			Width = 24.0,
			Height = 24.0,
			ToolTip = StringResources.GetString(1620414743)
		};
		UpdateModeItems();
		sourceSelector.SelectedValueChanged += OnSourceSelectionChanged;
		WpfUtil.AddToGrid(sourceSelector, grid, 2, 0, 1, 1);
		textBox = new EmailInputBox
		{
			Height = 24.0
		};
		textBox.TextChanged += OnEditorTextChanged;
		textBox.KeyDown += OnEditorKeyDown;
		textBox.LostFocus += OnEditorLostFocus;
		// Applying a suggestion, such as a date from PickDate, commits at once whatever LiveUpdate
		// is set to.
		textBox.SuggestionApplied += delegate
		{
			CommitText();
		};
		WpfUtil.AddToGrid(textBox, grid, 0, 0, 1, 1);
		pickButton = ScrollHostFactory.CreateButton(StringResources.GetString(1620366355), 50.0, 24.0, new Thickness(5.0, 0.0, 0.0, 0.0), HorizontalAlignment.Left, VerticalAlignment.Center, OnPickButtonClick);
		WpfUtil.AddToGrid(pickButton, grid, 1, 0, 1, 1);
		pathTextBox = new PathTextBox
		{
			Height = 24.0
		};
		pathTextBox.TextChanged += OnEditorTextChanged;
		pathTextBox.KeyDown += OnEditorKeyDown;
		pathTextBox.LostFocus += OnEditorLostFocus;
		// This handler commits only when LiveUpdate is off. When it is on, TextChanged has already
		// committed.
		pathTextBox.AddPathChanged(OnPathTextChanged);
		WpfUtil.AddToGrid(pathTextBox, grid, 0, 0, 1, 1);
		folderPathBox = new FolderPathBox
		{
			Height = 24.0
		};
		folderPathBox.TextChanged += OnEditorTextChanged;
		folderPathBox.KeyDown += OnEditorKeyDown;
		folderPathBox.LostFocus += OnEditorLostFocus;
		folderPathBox.PathChanged += OnFolderPathChanged;
		WpfUtil.AddToGrid(folderPathBox, grid, 0, 0, 1, 1);
		parameterComboBox = new ParameterComboBox
		{
			Height = 24.0
		};
		parameterComboBox.SelectedValueChanged += OnParameterSelectionChanged;
		WpfUtil.AddToGrid(parameterComboBox, grid, 0, 0, 1, 1);
		choiceSelector = new ColumnNameSelector
		{
			Height = 24.0
		};
		choiceSelector.SelectedValueChanged += OnChoiceSelectionChanged;
		choiceSelector.AddItemChosen(new StringEventHandler(delegate(object e, StringEventArgs s)
		{
			OnChoiceSelected(s.Value);
		}));
		WpfUtil.AddToGrid(choiceSelector, grid, 0, 0, 1, 1);
		Content = grid;
	}

	public string ChoiceModeLabelText
	{
		get
		{
			return choiceModeLabelText;
		}
		set
		{
			// The selector's items are matched by label text, so the old label is swapped in place
			// before the field changes. Setting an equal value does nothing.
			if (!(choiceModeLabelText == value))
			{
				sourceSelector.ReplaceItem(choiceModeLabelText, value);
				choiceModeLabelText = value;
			}
		}
	}

	public string TextModeLabelText
	{
		get
		{
			return textModeLabelText;
		}
		set
		{
			if (!(textModeLabelText == value))
			{
				sourceSelector.ReplaceItem(textModeLabelText, value);
				textModeLabelText = value;
			}
		}
	}

	public string GetParameterModeLabel()
	{
		return parameterModeLabel;
	}

	public void SetParameterModeLabel(string e)
	{
		if (!(parameterModeLabel == e))
		{
			sourceSelector.ReplaceItem(parameterModeLabel, e);
			parameterModeLabel = e;
		}
	}

	public string GetFolderModeLabel()
	{
		return folderModeLabel;
	}

	public void SetFolderModeLabel(string e)
	{
		if (!(folderModeLabel == e))
		{
			sourceSelector.ReplaceItem(folderModeLabel, e);
			folderModeLabel = e;
		}
	}

	public TypifiedText TypifiedText
	{
		get
		{
			return (TypifiedText)GetValue(TypifiedTextProperty);
		}
		set
		{
			SetValue(TypifiedTextProperty, value);
		}
	}

	private static void OnTypifiedTextChanged(DependencyObject e, DependencyPropertyChangedEventArgs s)
	{
		((TypifiedTextEditor)e).BindTypifiedText((TypifiedText)s.NewValue);
	}

	/// <summary>
	/// Loads the bound value into the cache of its own mode and leaves the other caches as they
	/// are. It then selects the mode label and shows the matching editor. The selection at the end
	/// runs after UpdateEditors, which has just reloaded the items of the combo box or the choice
	/// selector.
	/// </summary>
	public void BindTypifiedText(TypifiedText e)
	{
		typifiedText = e;
		if (typifiedText != null)
		{
			if (typifiedText.Type == TypifiedTextType.FolderPath)
			{
				textValue = typifiedText.Value;
				parameterComboBox.NewParameterValue = textValue;
			}
			else if (typifiedText.Type == TypifiedTextType.FilePath)
			{
				primaryChoiceValue = typifiedText.Value;
				parameterComboBox.NewParameterValue = primaryChoiceValue;
			}
			else if (typifiedText.Type == TypifiedTextType.Picker)
			{
				secondaryChoiceValue = typifiedText.Value;
				parameterComboBox.NewParameterValue = secondaryChoiceValue;
			}
			else if (typifiedText.Type == TypifiedTextType.DirectInput)
			{
				parameterValue = typifiedText.Value;
			}
			UpdateSelectedMode();
			UpdateEditors();
			switch (typifiedText.Type)
			{
			case TypifiedTextType.DirectInput:
				parameterComboBox.SelectedValue = typifiedText.Value;
				break;
			case TypifiedTextType.FilePath:
			case TypifiedTextType.Picker:
				choiceSelector.SelectedValue = typifiedText.Value;
				break;
			}
		}
		else
		{
			// With nothing bound, the first mode label is selected, and the active text editor,
			// the combo box and the choice selector are hidden.
			sourceSelector.SelectedItemIndex = 0;
			WpfUtil.SetVisibility(false, new UIElement[] { GetActiveTextBox(), parameterComboBox, choiceSelector });
		}
	}

	/// <summary>
	/// Maps the selected label back to a type: the choice label to FilePath, the text label to
	/// FolderPath, the parameter label to DirectInput and the folder label to Picker. The new
	/// mode's cache then replaces Value. For example, with textValue "abc", switching to FilePath
	/// and back to FolderPath writes "abc" into Value again. Only ModeChanged is raised here.
	/// </summary>
	private void OnSourceSelectionChanged(object e, EventArgs s)
	{
		if (typifiedText != null && sourceSelector != null)
		{
			if (sourceSelector.GetSelectedItem() == ChoiceModeLabelText)
			{
				typifiedText.Type = TypifiedTextType.FilePath;
			}
			else if (sourceSelector.GetSelectedItem() == TextModeLabelText)
			{
				typifiedText.Type = TypifiedTextType.FolderPath;
			}
			else if (sourceSelector.GetSelectedItem() == GetParameterModeLabel())
			{
				typifiedText.Type = TypifiedTextType.DirectInput;
			}
			else if (sourceSelector.GetSelectedItem() == GetFolderModeLabel())
			{
				typifiedText.Type = TypifiedTextType.Picker;
			}
			if (typifiedText.Type == TypifiedTextType.FolderPath)
			{
				typifiedText.Value = textValue;
			}
			else if (typifiedText.Type == TypifiedTextType.FilePath)
			{
				typifiedText.Value = primaryChoiceValue;
			}
			else if (typifiedText.Type == TypifiedTextType.DirectInput)
			{
				typifiedText.Value = parameterValue;
			}
			else if (typifiedText.Type == TypifiedTextType.Picker)
			{
				typifiedText.Value = secondaryChoiceValue;
			}
			UpdateEditors();
			OnModeChanged(EventArgs.Empty);
		}
	}

	/// <summary>
	/// All three text editors share this handler. The sender's text becomes textValue, so typing in
	/// whichever box is visible feeds the FolderPath cache.
	/// </summary>
	private void OnEditorTextChanged(object e, TextChangedEventArgs s)
	{
		TextBox val = (TextBox)e;
		textValue = val.Text;
		parameterComboBox.NewParameterValue = textValue;
		if (LiveUpdate)
		{
			CommitText();
		}
	}

	private void OnEditorKeyDown(object e, KeyEventArgs s)
	{
		if (s.Key == Key.Return)
		{
			CommitText();
		}
	}

	private void OnEditorLostFocus(object e, RoutedEventArgs s)
	{
		CommitText();
	}

	/// <summary>
	/// The dialog opens on the current textValue. A confirmed pick is written to textBox, whose
	/// TextChanged handler then updates textValue and commits if LiveUpdate is on. A null or empty
	/// list opens no dialog.
	/// </summary>
	private async void OnPickButtonClick(object e, RoutedEventArgs s)
	{
		if (itemsLoader != null)
		{
			List<string> list = await itemsLoader();
			if (!CollectionUtil.IsListNullOrEmpty(list))
			{
				object obj = textValue;
				if (DialogHelper.PickItem(list, ref obj, null, GetDialogTitle(), Window.GetWindow(this)))
				{
					textBox.Text = obj.ToString();
				}
			}
		}
	}

	private void OnPathTextChanged(object e, EventArgs s)
	{
		if (!LiveUpdate)
		{
			CommitText();
		}
	}

	private void OnFolderPathChanged(object e, EventArgs s)
	{
		if (!LiveUpdate)
		{
			CommitText();
		}
	}

	/// <summary>
	/// Raises ValueChanged on each selection change without comparing against the old value.
	/// </summary>
	private void OnParameterSelectionChanged(object e, SelectionChangedEventArgs s)
	{
		parameterValue = parameterComboBox.SelectedValue;
		ApplyValueToTypifiedText();
		OnValueChanged(s);
	}

	/// <summary>
	/// FilePath and Picker share choiceSelector, so the current type decides which cache the
	/// selection goes to.
	/// </summary>
	private void OnChoiceSelectionChanged(object e, SelectionChangedEventArgs s)
	{
		if (typifiedText.Type == TypifiedTextType.FilePath)
		{
			primaryChoiceValue = choiceSelector.SelectedValue;
			parameterComboBox.NewParameterValue = primaryChoiceValue;
		}
		else if (typifiedText.Type == TypifiedTextType.Picker)
		{
			secondaryChoiceValue = choiceSelector.SelectedValue;
			parameterComboBox.NewParameterValue = secondaryChoiceValue;
		}
		ApplyValueToTypifiedText();
		OnValueChanged(s);
	}

	private void CommitText()
	{
		// CommitText compares against the text cache even in choice or parameter modes, where
		// ApplyValueToTypifiedText writes a different cache; a lost focus or Return can therefore
		// raise ValueChanged without the text having changed. Before a value is bound it does
		// nothing.
		if (typifiedText != null && !(textValue == typifiedText.Value))
		{
			ApplyValueToTypifiedText();
			OnValueChanged(EventArgs.Empty);
		}
	}

	/// <summary>
	/// Copies only the active mode's cache into Value. The other caches are kept for a later mode
	/// switch.
	/// </summary>
	private void ApplyValueToTypifiedText()
	{
		if (typifiedText != null)
		{
			if (typifiedText.Type == TypifiedTextType.FolderPath)
			{
				typifiedText.Value = textValue;
			}
			else if (typifiedText.Type == TypifiedTextType.FilePath)
			{
				typifiedText.Value = primaryChoiceValue;
			}
			else if (typifiedText.Type == TypifiedTextType.DirectInput)
			{
				typifiedText.Value = parameterValue;
			}
			else if (typifiedText.Type == TypifiedTextType.Picker)
			{
				typifiedText.Value = secondaryChoiceValue;
			}
		}
	}

	/// <summary>
	/// Suggestion callback for the Date kind. It seeds the date dialog with textBox's date if that
	/// text parses in the resource format, and with today's date otherwise. On confirm it returns
	/// the date in the same format, and on cancel it returns textValue, so the text does not
	/// change.
	/// </summary>
	private string PickDate(string e)
	{
		DateTime? val = DateTime.Now.Date;
		if (!string.IsNullOrWhiteSpace(textBox.Text))
		{
			if (DateTime.TryParseExact(textBox.Text, StringResources.GetString(1620352923), CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
			{
				val = result;
			}
		}
		if (DatePickerDialog2.PromptForDate(ref val, null) && val.HasValue)
		{
			return val.Value.ToString(StringResources.GetString(1620352923), CultureInfo.InvariantCulture);
		}
		return textValue;
	}

	/// <summary>
	/// Shows the editor for the current type, hides the others and reloads the shown editor's items
	/// from its cache. For FolderPath, the choice among the three text editors is left to
	/// UpdateTextEditors.
	/// </summary>
	private void UpdateEditors()
	{
		if (typifiedText == null)
		{
			return;
		}
		switch (typifiedText.Type)
		{
		case TypifiedTextType.FolderPath:
			UpdateTextEditors();
			WpfUtil.SetVisibility(false, new UIElement[] { parameterComboBox, choiceSelector });
			break;
		case TypifiedTextType.DirectInput:
			WpfUtil.SetVisibility(true, new UIElement[] { parameterComboBox });
			WpfUtil.SetVisibility(false, new UIElement[] { GetActiveTextBox(), pickButton, choiceSelector });
			RefreshParameterList();
			break;
		case TypifiedTextType.FilePath:
			WpfUtil.SetVisibility(true, new UIElement[] { choiceSelector });
			WpfUtil.SetVisibility(false, new UIElement[] { GetActiveTextBox(), pickButton, parameterComboBox });
			RefreshPrimaryChoices();
			break;
		case TypifiedTextType.Picker:
			WpfUtil.SetVisibility(true, new UIElement[] { choiceSelector });
			WpfUtil.SetVisibility(false, new UIElement[] { GetActiveTextBox(), pickButton, parameterComboBox });
			RefreshSecondaryChoices();
			break;
		}
	}

	/// <summary>
	/// The plain textBox serves the None, Date and Pick kinds, and the FilePath and FolderPath
	/// kinds get their own boxes. For example, kind Pick shows textBox and pickButton, hides both
	/// path boxes and writes textValue into textBox. This method only turns Date suggestions on;
	/// SetParameterKind turns them off.
	/// </summary>
	private void UpdateTextEditors()
	{
		if (typifiedText != null && typifiedText.Type == TypifiedTextType.FolderPath)
		{
			WpfUtil.SetVisibility(HelperUtil.IsOneOf(parameterKind, new object[] { HelperKind.None, HelperKind.Date, HelperKind.Pick }), new UIElement[] { textBox });
			WpfUtil.SetVisibility(parameterKind == HelperKind.FilePath, new UIElement[] { pathTextBox });
			WpfUtil.SetVisibility(parameterKind == HelperKind.FolderPath, new UIElement[] { folderPathBox });
			WpfUtil.SetVisibility(parameterKind == HelperKind.Pick, new UIElement[] { pickButton });
			if (parameterKind == HelperKind.Date)
			{
				SetTextSuggestionsEnabled(true);
				ConfigureTextSuggestions(ImageResources.GetImage(StringResources.GetString(1620424826)), StringResources.GetString(1620424811), PickDate);
			}
			if (HelperUtil.IsOneOf(parameterKind, new object[] { HelperKind.None, HelperKind.Date, HelperKind.Pick }))
			{
				// Writing Text raises TextChanged, which stores the same string in textValue again
				// and, with LiveUpdate on, calls CommitText.
				textBox.Text = textValue;
			}
			else if (parameterKind == HelperKind.FilePath)
			{
				pathTextBox.Text = textValue;
			}
			else if (parameterKind == HelperKind.FolderPath)
			{
				folderPathBox.Text = textValue;
			}
		}
	}

	/// <summary>
	/// Any kind other than FilePath or FolderPath maps to the plain textBox.
	/// </summary>
	private TextBox GetActiveTextBox()
	{
		if (parameterKind == HelperKind.FilePath)
		{
			return pathTextBox;
		}
		if (parameterKind == HelperKind.FolderPath)
		{
			return folderPathBox;
		}
		return textBox;
	}

	public void RebindCurrentText()
	{
		BindTypifiedText(typifiedText);
	}

	/// <summary>
	/// Empties Value and rebinds, which also empties the current mode's cache. It does not itself
	/// raise ValueChanged.
	/// </summary>
	public void ClearValue()
	{
		typifiedText.Value = string.Empty;
		BindTypifiedText(typifiedText);
	}

	/// <summary>
	/// The handler is detached around Initialize so that loading the items and the stored
	/// parameterValue is not taken as a user selection. The two choice refresh methods below follow
	/// the same pattern.
	/// </summary>
	private void RefreshParameterList()
	{
		parameterComboBox.SelectedValueChanged -= OnParameterSelectionChanged;
		parameterComboBox.Initialize(parameterValue);
		parameterComboBox.SelectedValueChanged += OnParameterSelectionChanged;
	}

	private void RefreshPrimaryChoices()
	{
		choiceSelector.SelectedValueChanged -= OnChoiceSelectionChanged;
		choiceSelector.SetItems(primaryOptions, primaryChoiceValue, false);
		choiceSelector.SelectedValueChanged += OnChoiceSelectionChanged;
	}

	private void RefreshSecondaryChoices()
	{
		choiceSelector.SelectedValueChanged -= OnChoiceSelectionChanged;
		choiceSelector.SetItems(secondaryOptions, secondaryChoiceValue, false);
		choiceSelector.SelectedValueChanged += OnChoiceSelectionChanged;
	}

	/// <summary>
	/// Returns false when nothing is bound and true when the control is not editable. Otherwise the
	/// visible editor validates with message e. An empty e defaults to one resource string for the
	/// text and choice modes and another for the parameter mode. s is passed through unchanged.
	/// </summary>
	public bool ValidateInput(string e, Action s)
	{
		if (typifiedText == null)
		{
			return false;
		}
		if (!IsEditable)
		{
			return true;
		}
		if (typifiedText.Type == TypifiedTextType.FolderPath)
		{
			if (string.IsNullOrEmpty(e))
			{
				e = StringResources.GetString(1620351179);
			}
			return Confirmations.ValidateRequired(GetActiveTextBox(), e, false, s);
		}
		if (typifiedText.Type == TypifiedTextType.DirectInput)
		{
			if (string.IsNullOrEmpty(e))
			{
				e = StringResources.GetString(1620350835);
			}
			return parameterComboBox.ValidateSelection(e, s);
		}
		if (string.IsNullOrEmpty(e))
		{
			e = StringResources.GetString(1620351179);
		}
		return choiceSelector.ValidateSelection(e, s);
	}

	public bool HasValue()
	{
		if (typifiedText == null)
		{
			return false;
		}
		return typifiedText.HasValue;
	}

	/// <summary>
	/// Writes straight to Value whatever the mode, then rebinds so the current mode's cache and
	/// editor take it up. An equal value does nothing.
	/// </summary>
	public void SetValue(string e)
	{
		if (!(e == typifiedText.Value))
		{
			typifiedText.Value = e;
			RebindCurrentText();
			OnValueChanged(EventArgs.Empty);
		}
	}

	/// <summary>
	/// FilePath and Picker both reach the last line and focus the choice selector.
	/// </summary>
	public void FocusEditor()
	{
		if (typifiedText == null)
		{
			return;
		}
		if (typifiedText.Type == TypifiedTextType.FolderPath)
		{
			GetActiveTextBox().Focus();
			return;
		}
		if (typifiedText.Type == TypifiedTextType.DirectInput)
		{
			parameterComboBox.FocusSelector();
			return;
		}
		choiceSelector.FocusSelector();
	}

	public IEnumerable<string> GetPrimaryOptions()
	{
		return primaryOptions;
	}

	/// <summary>
	/// Reloads the selector only while FilePath is showing. In any other mode the list waits for
	/// the next UpdateEditors.
	/// </summary>
	public void SetPrimaryOptions(IEnumerable<string> e)
	{
		primaryOptions = e;
		if (typifiedText != null && typifiedText.Type == TypifiedTextType.FilePath)
		{
			RefreshPrimaryChoices();
		}
	}

	public IEnumerable<string> GetSecondaryOptions()
	{
		return secondaryOptions;
	}

	public void SetSecondaryOptions(IEnumerable<string> e)
	{
		secondaryOptions = e;
		if (typifiedText != null && typifiedText.Type == TypifiedTextType.Picker)
		{
			RefreshSecondaryChoices();
		}
	}

	public bool IsMultiSelect
	{
		get
		{
			return choiceSelector.GetMultiSelect();
		}
		set
		{
			choiceSelector.SetMultiSelect(value);
		}
	}

	public string SelectedChoiceText
	{
		get
		{
			return choiceSelector.GetSelectedText();
		}
		set
		{
			choiceSelector.SetSelectedText(value);
		}
	}

	public string Text
	{
		get
		{
			return GetActiveTextBox().Text;
		}
		set
		{
			GetActiveTextBox().Text = value;
		}
	}

	public bool IsPickButtonEnabled()
	{
		return pickButton.IsEnabled;
	}

	public void SetPickButtonEnabled(bool e)
	{
		pickButton.IsEnabled = e;
	}

	/// <summary>
	/// Passes the integer value of Type to HelperUtil.Choose with the labels in the order choice,
	/// text, parameter, folder. That order has to match the type mapping in
	/// OnSourceSelectionChanged. The handler is detached so this selection made in code neither
	/// rewrites Value nor raises ModeChanged.
	/// </summary>
	private void UpdateSelectedMode()
	{
		if (typifiedText != null)
		{
			sourceSelector.SelectedValueChanged -= OnSourceSelectionChanged;
			sourceSelector.SelectItem(HelperUtil.Choose((int)typifiedText.Type, new string[] { ChoiceModeLabelText, TextModeLabelText, GetParameterModeLabel(), GetFolderModeLabel() }));
			sourceSelector.SelectedValueChanged += OnSourceSelectionChanged;
		}
	}

	public string ParameterName
	{
		get
		{
			return parameterComboBox.NewParameterName;
		}
		set
		{
			parameterComboBox.NewParameterName = value;
		}
	}

	public bool UseCodeFont
	{
		set
		{
			if (value)
			{
				textBox.FontFamily = new FontFamily(StringResources.GetString(1620360705));
			}
			else
			{
				textBox.FontFamily = new FontFamily(StringResources.GetString(1620318372));
			}
		}
	}

	public void ConfigureTextSuggestions(ImageSource e, string s, Func<string, string> v)
	{
		textBox.ConfigureSuggestions(e, s, v);
	}

	public void SetTextSuggestionsEnabled(bool e)
	{
		textBox.SetSuggestionsEnabled(e);
	}

	/// <summary>
	/// Suggestions are turned off only when leaving Date, because UpdateTextEditors turns them on
	/// for Date but never off. The new kind changes what is shown only in FolderPath mode.
	/// </summary>
	public void SetParameterKind(HelperKind e)
	{
		if (parameterKind == HelperKind.Date && e != HelperKind.Date)
		{
			SetTextSuggestionsEnabled(false);
		}
		parameterKind = e;
		UpdateTextEditors();
	}

	public void SetTextPlaceholder(string e)
	{
		textBox.SetPlaceholder(e);
	}

	public void SetTextCaption(string e)
	{
		textBox.SetCaption(e);
	}

	public void ConfigureChoices(string e, string s, ImageSource v)
	{
		choiceSelector.ConfigureButton(e, s, v);
	}

	public void ReloadChoices()
	{
		choiceSelector.Reload();
	}

	public bool ChoiceListEnabled
	{
		get
		{
			return choiceSelector.GetListEnabled();
		}
		set
		{
			choiceSelector.SetListEnabled(value);
		}
	}

	public string GetFilePathValue()
	{
		return pathTextBox.GetBasePath();
	}

	/// <summary>
	/// Sets the same base path on both path boxes; GetFilePathValue reads it back from pathTextBox
	/// only.
	/// </summary>
	public void SetFilePathValue(string e)
	{
		pathTextBox.SetBasePath(e);
		folderPathBox.SetBasePath(e);
	}

	/// <summary>
	/// Sets the property first because RefreshChoicesFromMetaData reads TypifiedText.Type and
	/// Value.
	/// </summary>
	public void BindWithMetaData(TypifiedText e, MetaDataset s)
	{
		TypifiedText = e;
		RefreshChoicesFromMetaData(s);
	}

	public void RefreshChoicesFromMetaData(MetaDataset e)
	{
		// The current value is passed to TextExporter.GetColumnNames only in Picker mode, and null
		// otherwise.
		SetSecondaryOptions(TextExporter.GetColumnNames(e, (TypifiedText.Type == TypifiedTextType.Picker) ? TypifiedText.Value : null));
	}

	/// <summary>
	/// Each Show and Hide method sets one flag and then rebuilds the selector's items, its
	/// selection and the editors through ApplyModeVisibility.
	/// </summary>
	public void ShowTextMode()
	{
		if (sourceSelector != null)
		{
			showTextMode = true;
			ApplyModeVisibility();
		}
	}

	public void HideTextMode()
	{
		if (sourceSelector != null)
		{
			showTextMode = false;
			ApplyModeVisibility();
		}
	}

	public void ShowChoiceMode()
	{
		if (sourceSelector != null)
		{
			showChoiceMode = true;
			ApplyModeVisibility();
		}
	}

	public void HideChoiceMode()
	{
		if (sourceSelector != null)
		{
			showChoiceMode = false;
			ApplyModeVisibility();
		}
	}

	public void ShowParameterMode()
	{
		if (sourceSelector != null)
		{
			showParameterMode = true;
			ApplyModeVisibility();
		}
	}

	public void HideParameterMode()
	{
		if (sourceSelector != null)
		{
			showParameterMode = false;
			ApplyModeVisibility();
		}
	}

	public void ShowFolderMode()
	{
		if (sourceSelector != null)
		{
			showFolderMode = true;
			ApplyModeVisibility();
		}
	}

	public void HideFolderMode()
	{
		if (sourceSelector != null)
		{
			showFolderMode = false;
			ApplyModeVisibility();
		}
	}

	private void ApplyModeVisibility()
	{
		UpdateModeItems();
		UpdateSelectedMode();
		UpdateEditors();
	}

	/// <summary>
	/// Builds the selector's item list as one string of the shown labels in the fixed order choice,
	/// text, parameter, folder. Each label after the first is added through
	/// StringUtil.AppendIfNotEmpty with a resource separator. For example, with the parameter mode
	/// hidden, the string holds the choice, text and folder labels.
	/// </summary>
	private void UpdateModeItems()
	{
		if (sourceSelector != null)
		{
			string text = string.Empty;
			if (showChoiceMode)
			{
				text = ChoiceModeLabelText;
			}
			if (showTextMode)
			{
				text = StringUtil.AppendIfNotEmpty(text, StringResources.GetString(1620411686)) + TextModeLabelText;
			}
			if (showParameterMode)
			{
				text = StringUtil.AppendIfNotEmpty(text, StringResources.GetString(1620411686)) + GetParameterModeLabel();
			}
			if (showFolderMode)
			{
				text = StringUtil.AppendIfNotEmpty(text, StringResources.GetString(1620411686)) + GetFolderModeLabel();
			}
			sourceSelector.ItemsText = text;
		}
	}

	protected virtual void OnValueChanged(EventArgs e)
	{
		ValueChanged?.Invoke(this, e);
	}

	protected virtual void OnModeChanged(EventArgs e)
	{
		ModeChanged?.Invoke(this, e);
	}

	protected virtual void OnChoiceSelected(StringEventArgs e)
	{
		ChoiceSelected?.Invoke(this, e);
	}

	/// <summary>
	/// Wraps the string for the StringEventArgs overload, which is the one that raises the event.
	/// </summary>
	protected virtual void OnChoiceSelected(string e)
	{
		OnChoiceSelected(new StringEventArgs(e));
	}

	/// <summary>
	/// Maps a parameter's runtime type to the kind that SetParameterKind takes. Any other type, and
	/// null, gives None.
	/// </summary>
	public static HelperKind GetParameterKind(ParameterBase e)
	{
		if (e is DateParameter)
		{
			return HelperKind.Date;
		}
		if (e is FilePathParameter)
		{
			return HelperKind.FilePath;
		}
		if (e is FolderPathParameter)
		{
			return HelperKind.FolderPath;
		}
		return HelperKind.None;
	}
}
