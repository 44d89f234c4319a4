/*
 * A modal WPF dialog for editing a text that can hold parameter references, with a second mode
 * that shows the text with parameter values filled in. EditParameterizedText builds the dialog,
 * gives it a parameter provider (or a default one) and an optional text transform, shows it
 * modally and returns the text only when OK was pressed. On entering parameterized mode,
 * IsParameterizedChanged saves the raw editor text in nonParameterizedText and shows the
 * substituted text; on leaving, it restores the raw copy. Text therefore returns the raw version
 * in either mode. The constructor reads window size, parameter list width and the option state
 * from the application settings, and OnClosing writes them back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Parameters;

namespace App.Views
{
  /// <summary>
  /// Dialog to edit parameterized text.
  /// </summary>
  internal sealed partial class ParameterizedTextDialog : DialogWindowBase
  {
    #region Instance fields

    /// <summary>
    /// Set only through SetParametersProvider, which EditParameterizedText calls; when the dialog
    /// is built directly it stays null, GetParameters returns null and the parameter list is
    /// cleared on load.
    /// </summary>
    ParameterProvider parametersProvider;
    Func<string, string> textTransform;
    /// <summary>
    /// Raw text saved while the editor shows substituted values; it stays empty until
    /// IsParameterizedChanged first enters parameterized mode.
    /// </summary>
    string nonParameterizedText = String.Empty;

    #endregion


    #region Construction

    /// <summary>
    /// Constructor.
    /// </summary>
    public ParameterizedTextDialog()
    {
      InitializeComponent();
      // Must follow InitializeComponent, because the stored settings are applied to the column
      // definition and check box that it creates.
      ReadConfiguration();
    }

    #endregion


    #region Properties

    /// <summary>
    /// Text being edited, without parameter values inserted.
    /// </summary>
    public string Text
    {
      get 
      {
        // In parameterized mode the editor holds substituted values, so the saved raw copy is
        // returned; in plain mode the editor content is the raw text itself.
        return IsParameterized ?
          nonParameterizedText : TextEditor.Text;
      }
      set
      {
        // Always writes the editor and leaves nonParameterizedText untouched, even in
        // parameterized mode.
        TextEditor.Text = value;
      }
    }

    #endregion


    #region Public methods

    public ParameterProvider GetParametersProvider()
    {
      return parametersProvider;
    }

    public Func<string, string> GetTextTransform()
    {
      return textTransform;
    }

    public bool IsOptionChecked()
    {
      return OptionCheckBox.IsChecked.Value;
    }

    public void SetOptionChecked(bool isChecked)
    {
      OptionCheckBox.IsChecked = isChecked;
    }

    public string GetColumnWidthText()
    {
      // The width is turned into text so that WriteConfiguration can store it in the settings.
      return ConfigurationUtil.GridLengthToString(parameterListColumnDefinition.Width);
    }

    public void SetColumnWidthText(string text)
    {
      ConfigurationUtil.SetGridLengthFromString(
        text,
        width =>
        {
          parameterListColumnDefinition.Width = width;
        });
    }

    public ParameterCollection GetParameters()
    {
      // Yields null when no provider is set; callers treat null as "no parameters".
      return GetParametersProvider()?.GetParameters();
    }

    /// <summary>
    /// Shows the dialog and returns the edited text,
    /// or null if the dialog was cancelled.
    /// </summary>
    public static string EditParameterizedText(
      string text,
      ParameterProvider parametersProvider,
      Func<string, string> textTransform,
      Window owner)
    {
      // A null provider is replaced by the default connector provider.
      parametersProvider = parametersProvider ?? ConnectorParameterProvider.GetDefault();
      // The provider is assigned after construction but before ShowDialog; it is first read by
      // WindowLoaded, which fills the parameter list.
      ParameterizedTextDialog dialog = new ParameterizedTextDialog() { Text = text };
      dialog.SetParametersProvider(parametersProvider);
      dialog.SetTextTransform(textTransform);
      dialog.Owner = owner;
      // ShowDialog returns a nullable bool, so both false and null (closed without a result) count
      // as cancelled and give null.
      if (dialog.ShowDialog() != true)
      {
        return null;
      }
      return dialog.Text;
    }

    #endregion


    #region Implementation

    #region Event handling

    private void WindowLoaded(
      object sender,
      RoutedEventArgs e)
    {
      WpfUtil.RemoveWindowMinimizeButton(this);
      this.LocalizeControls<Button>(
        StringLookup.GetString(-1811156731),
        new string[] { StringLookup.GetString(-1811225469) });
      this.LocalizeControls<MenuItemBase>(
        StringLookup.GetString(-1811156731),
        Array.Empty<string>());
      SetControls();
      // This runs on load rather than in the constructor because the provider is only set after
      // construction.
      SetParameterListBoxHeight();
      TextEditor.SetFocus();
    }

    private void WindowSizeChanged(
      object sender,
      SizeChangedEventArgs e)
    {
      // Example: window 800, left column 200, text minimum 300 and both margins 5 gives a maximum
      // of 290; if the list column is currently 350 wide, 800 < 350 + 200 + 300, so its width is
      // cut to 290.
      double maxWidth = e.NewSize.Width -
        LeftColumn.ActualWidth -
        textColumnDefinition.MinWidth -
        editorBorder.Margin.Right -
        parameterListBox.Margin.Left;
      parameterListColumnDefinition.MaxWidth = maxWidth;
      if (e.NewSize.Width < parameterListColumnDefinition.ActualWidth +
        LeftColumn.ActualWidth +
        textColumnDefinition.MinWidth)
      {
        parameterListColumnDefinition.Width = new GridLength(maxWidth);
      }
    }

    protected override void OnInitialized(
      EventArgs e)
    {
      base.OnInitialized(e);
      ResizeMode = ResizeMode.CanResizeWithGrip;
      SizeToContent = SizeToContent.Manual;
    }

    protected override void OnClosing(
      System.ComponentModel.CancelEventArgs e)
    {
      // Settings are written on every close, whether through OK or cancel.
      WriteConfiguration();
      base.OnClosing(e);
    }

    /// <summary>
    /// Rebuilds the parameter list: one item per parameter with its name, image and description, or
    /// an empty list when there are no parameters.
    /// </summary>
    void SetParameterListBoxHeight()
    {
      if (GetParameters() == null)
      {
        parameterListBox.ClearItems();
      }
      else
      {
        List<HyperlinkSelectorItem> parameterListBoxItems =
          new List<HyperlinkSelectorItem>();
        foreach (ParameterBase parameter in GetParameters())
        {
          parameterListBoxItems.Add(
            new HyperlinkSelectorItem(
              parameter.Name,
              ParameterComboBoxItem.GetParameterImage(parameter),
              null,
              parameter.Description,
              null));
        }
        parameterListBox.SetItems(parameterListBoxItems);
      }
    }

    private void RefreshParametersClick(
      object sender,
      RoutedEventArgs e)
    {
      // The change handler is attached only while Refresh runs, so only changes raised during the
      // refresh rebuild the list; later changes do not reach this dialog.
      GetParametersProvider().AddParametersChangedHandler(MacroParametersSelectedChanged);
      ConfigurationRefresher.Refresh(GetParametersProvider());
      GetParametersProvider().RemoveParametersChangedHandler(MacroParametersSelectedChanged);
    }

    private void MacroParametersSelectedChanged(
      object sender,
      EventArgs e)
    {
      SetParameterListBoxHeight();
    }

    private void TextTextBoxNameAdded(
      object sender,
      ObjectEventArgs e)
    {
      // The added name is wrapped by StringUtil.InCurlyBraces before it is inserted through
      // InsertName.
      InsertName(StringUtil.InCurlyBraces(e.Object.ToString()));
    }

    private void OptionCheckBoxChanged(
      object sender,
      RoutedEventArgs e)
    {
      TextEditor.IsOptionEnabled = IsOptionChecked();
    }

    private void IsParameterizedChanged(
      object sender,
      StringEventArgs e)
    {
      try
      {
        if (IsParameterized)
        {
          // The raw text must be captured before the editor is overwritten. The substituted view
          // uses the custom transform when one is set, and otherwise InsertInText on the
          // parameters; with no parameters the editor keeps the raw text.
          nonParameterizedText = TextEditor.Text;
          if (GetParameters() != null)
          {
            TextEditor.Text = GetTextTransform() == null ?
              GetParameters().InsertInText(nonParameterizedText, true, null) :
              GetTextTransform()(nonParameterizedText);
          }
          TextEditor.FinalizeStatementInsert(true);
        }
        else
        {
          // Whatever the editor shows in parameterized mode is replaced by the saved raw copy.
          TextEditor.Text = nonParameterizedText;
          TextEditor.FinalizeStatementInsert(false);
        }
        // The parameter panel can be used only in plain mode.
        WpfUtil.EnableControls(
          !IsParameterized,
          ParameterPanel);
      }
      catch (Exception er)
      {
        ErrorReporter.Show(er, this);
      }
    }

    private void TextEditorError(
      object sender,
      ErrorEventArgs e)
    {
      ShowError(e.GetException(), e.GetMessage());
    }

    private void OkButtonClick(
      object sender,
      RoutedEventArgs e)
    {
      // Setting DialogResult to true closes the modal window and makes ShowDialog return true, so
      // EditParameterizedText returns Text.
      DialogResult = true;
    }

    private void BrowseMenuItemClick(
      object sender,
      RoutedEventArgs e)
    {
      try
      {
        string fileName = FileDialogService.ShowOpenFileDialog(
          Localize(StringLookup.GetString(-1811225125)),
          null,
          StringLookup.GetString(-1811258259),
          null,
          true,
          this);
        if (!String.IsNullOrEmpty(fileName))
        {
          InsertName(fileName);
        }
      }
      catch (Exception er)
      {
        ShowError(er, null);
      }
    }

    private void PasteMenuItemClick(
      object sender,
      RoutedEventArgs e)
    {
      try
      {
        // Shows a folder picker; the chosen folder path is inserted, and a cancelled or empty
        // result inserts nothing.
        string folderName = FileDialogService.ShowFolderDialog(
          Localize(StringLookup.GetString(-1811225150)),
          false,
          String.Empty);
        if (!String.IsNullOrEmpty(folderName))
        {
          InsertName(folderName);
        }
      }
      catch (Exception er)
      {
        ShowError(er, null);
      }
    }

    private void ReloadMenuItemClick(
      object sender,
      RoutedEventArgs e)
    {
      try
      {
        // Inserts the path of the current document when one exists.
        if (!String.IsNullOrEmpty(GetCurrentFilePath()))
        {
          InsertName(GetCurrentFilePath());
        }
      }
      catch (Exception er)
      {
        ShowError(er, null);
      }
    }

    #endregion


    #region Auxiliary methods

    void SetParametersProvider(ParameterProvider provider)
    {
      parametersProvider = provider;
    }

    void SetTextTransform(Func<string, string> transform)
    {
      textTransform = transform;
    }

    bool IsParameterized
    {
      get
      {
        // Index 1 means parameterized; any other index, including -1 for no selection, means
        // plain.
        return ModeSelector.SelectedIndex == 1;
      }
    }

    string GetCurrentFilePath()
    {
      // Returns an empty string when no document is open, and SetControls then disables the reload
      // item.
      if (AppShell.GetCurrentDocument() == null)
      {
        return String.Empty;
      }
      return AppShell.GetCurrentDocument().FilePath;
    }

    void SetControls()
    {
      ReloadMenuItem.IsEnabled = !String.IsNullOrEmpty(GetCurrentFilePath());
    }

    void InsertName(string name)
    {
      try
      {
        // Errors are shown here rather than passed on, so the menu handlers' own catch blocks do
        // not see insertion failures.
        TextEditor.InsertText(name);
        TextEditor.SetFocus();
      }
      catch (Exception er)
      {
        ShowError(er, null);
      }
    }

    void ReadConfiguration()
    {
      ParameterizedTextDialogSettings configuration =
        AppShell.GetConfiguration().ParameterizedTextDialogConfiguration;
      ConfigurationUtil.ReadWindowLocationAndSize(
        this, configuration.WindowLocationAndSize, false);
      SetColumnWidthText(
        configuration.ParameterListWidth);
      SetOptionChecked(
        configuration.IsOptionChecked);
    }

    void WriteConfiguration()
    {
      ParameterizedTextDialogSettings configuration =
        AppShell.GetConfiguration().ParameterizedTextDialogConfiguration;
      ConfigurationUtil.SaveWindowLocationAndSize(
        this, configuration.WindowLocationAndSize);
      // Only assigns to the settings object returned by AppShell.GetConfiguration;
      // ReadConfiguration reads the same properties.
      configuration.ParameterListWidth =
        GetColumnWidthText();
      configuration.IsOptionChecked =
        IsOptionChecked();
    }
    #endregion

    #endregion
  }
}
