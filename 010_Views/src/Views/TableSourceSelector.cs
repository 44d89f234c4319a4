/*
 * A WPF panel for choosing a table source, held in one shared TypifiedText: either a table read
 * from a database connector or a parameter. InitializeAsync stores the connector and a tables
 * reader, which is either supplied by the caller or created and owned here. It loads the table
 * list at once in Text mode, or sets loadPending so that ApplyModeAsync loads it the first time
 * Text mode is shown. The selection handlers write the chosen value into typifiedText and raise
 * ValueChanged. SetTypifiedTextAsync detaches those handlers while it pushes a new value into the
 * controls, so its own changes are not written back. An owned reader is released on Unloaded and
 * rebuilt on Loaded, and errors from building the reader or loading tables are raised through
 * ErrorOccurred.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.DataDrivers.Database.Dispatchers;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;

namespace Views
{
  internal sealed class TableSourceSelector : UserControl, IDisposable
  {
    /// <summary>
    /// OnModeChanged and SetTypifiedTextAsync pick the mode by comparing SelectedOptionText with
    /// these two labels, so they must stay the same strings that ItemsText is built from.
    /// </summary>
    private static readonly string TableOptionText = Localizer.Localize(ResourceStrings.ResolveString(548554029));
    private static readonly string ParameterOptionText = Localizer.Localize(ResourceStrings.ResolveString(548616768));
    private DataConnectorBase connector;
    private ITablesListReaderDispatcher tablesReader;
    /// <summary>
    /// True only when this panel created the reader; Dispose and OnLoaded act only in that case, so
    /// a caller's reader is never disposed here.
    /// </summary>
    private bool ownsTablesReader;
    private readonly SelectionOptionControl optionSelector;
    private readonly TableComboBox tableComboBox;
    private readonly ParameterComboBox parameterComboBox;
    private readonly IconImageButton reloadButton;
    private TypifiedText typifiedText;
    /// <summary>
    /// Set when InitializeAsync runs outside Text mode; ApplyModeAsync then loads the tables once
    /// when Text mode is shown and clears the flag.
    /// </summary>
    private bool loadPending;

    public TableSourceSelector()
    {
      Grid grid = new Grid();
      // The star column holds whichever combo is active; the two auto columns hold the reload
      // button and the mode selector.
      grid.AddGridColumns(new GridLength(1.0, GridUnitType.Star), GridLength.Auto, GridLength.Auto);
      this.tableComboBox = new TableComboBox() { Height = 24.0 };
      this.tableComboBox.AddToGrid(grid, 0, 0, 1, 1);
      this.parameterComboBox = new ParameterComboBox() { Height = 24.0, NewParameterName = ResourceStrings.ResolveString(548609304) };
      this.parameterComboBox.Initialize(null);
      // Both combos share cell 0,0; ApplyModeAsync keeps only one of them visible.
      this.parameterComboBox.AddToGrid(grid, 0, 0, 1, 1);
      this.reloadButton = new IconImageButton() { Focusable = false };
      this.reloadButton.Click += new RoutedEventHandler(this.OnReloadClick);
      this.reloadButton.AddToGrid(grid, 1, 0, 1, 1);
      this.optionSelector = new SelectionOptionControl()
      {
        Width = 24.0,
        Height = 24.0,
        ToolTip = (object) Localizer.Localize(ResourceStrings.ResolveString(548617785)),
        Margin = new Thickness(0.0),
        ItemsText = TableSourceSelector.TableOptionText + ResourceStrings.ResolveString(548617661) + TableSourceSelector.ParameterOptionText
      };
      this.optionSelector.SelectionChanged += new EventHandler(this.OnModeChanged);
      this.optionSelector.AddToGrid(grid, 2, 0, 1, 1);
      this.Content = grid;
      // Unloading disposes the panel, so an owned reader is released when the panel leaves the
      // visual tree; it is created again when the panel is loaded back.
      this.Unloaded += new RoutedEventHandler(this.OnUnloaded);
      this.Loaded += new RoutedEventHandler(this.OnLoaded);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // Rebuilds only an owned reader that Dispose released, and only if a connector is set.
      if (!this.ownsTablesReader || this.tablesReader != null || this.connector == null)
        return;
      try
      {
        this.tablesReader = new MetadataReaderDispatcher(this.connector);
      }
      catch (Exception ex)
      {
        this.OnErrorOccurred(ex);
      }
    }

    public void Dispose()
    {
      // ownsTablesReader is left true here, so OnLoaded can tell that the reader must be created
      // again.
      if (!this.ownsTablesReader || this.tablesReader == null)
        return;
      this.tablesReader.CancelAll();
      this.tablesReader.Dispose();
      this.tablesReader = null;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e) => this.Dispose();

    private async void OnReloadClick(object sender, RoutedEventArgs e)
    {
      // ReloadCompleted fires only when LoadTablesAsync returns true, so not outside Text mode, on
      // cancellation or on error.
      if (await this.LoadTablesAsync())
        this.OnReloadCompleted();
    }

    private async void OnModeChanged(object sender, EventArgs e)
    {
      if (this.typifiedText == null || this.optionSelector == null)
        return;
      // Switching mode replaces the value with the current selection of the combo that becomes
      // active.
      if (this.optionSelector.SelectedOptionText == TableSourceSelector.TableOptionText)
      {
        this.typifiedText.Type = TypifiedTextType.Text;
        this.typifiedText.Value = this.tableComboBox.GetSelectedValue();
      }
      else if (this.optionSelector.SelectedOptionText == TableSourceSelector.ParameterOptionText)
      {
        this.typifiedText.Type = TypifiedTextType.Parameter;
        this.typifiedText.Value = this.parameterComboBox.SelectedValue;
      }
      // Awaited before ValueChanged, so a deferred table load finishes before listeners are told.
      await this.ApplyModeAsync();
      this.OnValueChanged();
    }

    private void OnTableSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Guard so that table combo events in Parameter mode don't overwrite a parameter value.
      if (this.typifiedText == null || this.typifiedText.Type != TypifiedTextType.Text)
        return;
      this.typifiedText.Value = this.tableComboBox.GetSelectedValue();
      this.OnValueChanged();
    }

    private void OnParameterSelectionChanged(object sender, EventArgs e)
    {
      if (this.typifiedText == null)
        return;
      this.typifiedText.Value = this.parameterComboBox.SelectedValue;
      this.OnValueChanged();
    }

    private async Task ApplyModeAsync()
    {
      if (this.typifiedText == null)
        return;
      if (this.typifiedText.Type == TypifiedTextType.Text)
      {
        WpfUtil.SetVisibility(true, this.tableComboBox, this.reloadButton);
        WpfUtil.SetVisibility(false, this.parameterComboBox);
        if (this.loadPending)
        {
          await this.LoadTablesAsync();
          // Cleared whatever LoadTablesAsync returned, so a deferred load that fails is not run
          // again on the next switch.
          this.loadPending = false;
        }
      }
      else
      {
        // Any other Type leaves visibility as it is.
        if (this.typifiedText.Type != TypifiedTextType.Parameter)
          return;
        WpfUtil.SetVisibility(true, this.parameterComboBox);
        WpfUtil.SetVisibility(false, this.tableComboBox, this.reloadButton);
      }
    }

    public bool Validate(string fieldName, Action onInvalid)
    {
      if (this.typifiedText == null)
        return false;
      // An empty field name falls back to the same resolved label that is used as
      // NewParameterName.
      if (string.IsNullOrEmpty(fieldName))
        fieldName = ResourceStrings.ResolveString(548609304);
      // Any Type other than Text is checked by the parameter combo's required-value rule.
      return this.typifiedText.Type == TypifiedTextType.Text ? this.tableComboBox.Validate(fieldName, onInvalid) : this.parameterComboBox.ValidateRequired(fieldName, onInvalid);
    }

    public void FocusInput()
    {
      if (this.typifiedText == null)
        return;
      if (this.typifiedText.Type == TypifiedTextType.Text)
      {
        this.tableComboBox.FocusInput();
        return;
      }
      if (this.typifiedText.Type != TypifiedTextType.Parameter)
        return;
      this.parameterComboBox.Focus();
    }

    public TypifiedText GetTypifiedText() => this.typifiedText;

    public async Task SetTypifiedTextAsync(TypifiedText newValue)
    {
      // Kept to decide at the end whether ValueChanged must be raised.
      TypifiedText previousValue = this.typifiedText;
      this.typifiedText = newValue;
      if (this.typifiedText != null)
      {
        // Detached so that setting the option text does not run OnModeChanged and overwrite the
        // incoming value.
        this.optionSelector.SelectionChanged -= new EventHandler(this.OnModeChanged);
        // Any Type other than Text selects the parameter option.
        this.optionSelector.SelectedOptionText = this.typifiedText.Type == TypifiedTextType.Text ? TableSourceSelector.TableOptionText : TableSourceSelector.ParameterOptionText;
        this.optionSelector.SelectionChanged += new EventHandler(this.OnModeChanged);
        // Both selection handlers are detached while the combos are reset, so the resets do not
        // write back into the new value.
        this.tableComboBox.SelectionChanged -= new SelectionChangedEventHandler(this.OnTableSelectionChanged);
        this.parameterComboBox.SelectionChanged -= new SelectionChangedEventHandler(this.OnParameterSelectionChanged);
        if (this.typifiedText.Type == TypifiedTextType.Text)
        {
          this.tableComboBox.SetSelectedValue(this.typifiedText.Value);
          this.parameterComboBox.SelectedIndex = -1;
        }
        else if (this.typifiedText.Type == TypifiedTextType.Parameter)
        {
          this.tableComboBox.SetSelectedValue(string.Empty);
          this.parameterComboBox.Initialize(this.typifiedText.Value);
        }
        this.tableComboBox.SelectionChanged += new SelectionChangedEventHandler(this.OnTableSelectionChanged);
        this.parameterComboBox.SelectionChanged += new SelectionChangedEventHandler(this.OnParameterSelectionChanged);
        await this.ApplyModeAsync();
      }
      else
      {
        // A null value resets the selector to its first option and hides all inputs.
        this.optionSelector.SelectedOptionIndex = 0;
        WpfUtil.SetVisibility(false, this.tableComboBox, this.reloadButton, this.parameterComboBox);
      }
      // ValueChanged is skipped on the first assignment (previous null) and when the new value
      // equals the old one.
      if (previousValue == null || previousValue.Equals(this.typifiedText))
        return;
      this.OnValueChanged();
    }

    public DbTable Table
    {
      get
      {
        if (this.typifiedText != null)
        {
          if (this.typifiedText.Type == TypifiedTextType.Text)
            return this.tableComboBox.GetSelectedTable();
          // In Parameter mode a DbTable is built from the parameter's text, resolved against the
          // provider's current parameters; with no value the name is empty.
          if (this.typifiedText.Type == TypifiedTextType.Parameter)
            return !this.typifiedText.HasValue ? new DbTable(string.Empty) : new DbTable(this.typifiedText.SafeGetTextValue(this.GetParametersProvider().GetParameters(), null, false));
        }
        return null;
      }
    }

    public bool IsMissing
    {
      get
      {
        if (this.typifiedText != null)
        {
          if (this.typifiedText.Type == TypifiedTextType.Text)
            return this.tableComboBox.GetSelectedTable().IsMissing;
          if (this.typifiedText.Type == TypifiedTextType.Parameter)
            return this.parameterComboBox.SelectedItem.IsMissing;
        }
        // Reports false when no value or no known Type is set.
        return false;
      }
    }

    public ParameterEditorBase GetParametersProvider() => this.parameterComboBox.ParametersProvider;

    public void SetParametersProvider(ParameterEditorBase provider) => this.parameterComboBox.ParametersProvider = provider;

    public async Task InitializeAsync(DataConnectorBase connector, ITablesListReaderDispatcher reader)
    {
      this.connector = connector;
      if (this.connector != null)
      {
        // Releases a reader this panel created earlier before it is replaced.
        this.Dispose();
        if (reader == null)
        {
          try
          {
            this.tablesReader = new MetadataReaderDispatcher(this.connector);
            // Ownership is marked only after construction succeeds; on failure both fields are
            // reset and the error is raised as an event.
            this.ownsTablesReader = true;
          }
          catch (Exception ex)
          {
            this.tablesReader = null;
            this.ownsTablesReader = false;
            this.OnErrorOccurred(ex);
          }
        }
        else
        {
          this.tablesReader = reader;
          this.ownsTablesReader = false;
        }
        if (this.typifiedText != null && this.typifiedText.Type == TypifiedTextType.Text)
        {
          await this.LoadTablesAsync();
          this.loadPending = false;
        }
        else
        {
          // Outside Text mode the load is deferred, and Loading is raised at once.
          this.OnLoading(EventArgs.Empty);
          this.loadPending = true;
        }
      }
      else if (this.typifiedText != null && this.typifiedText.HasValue)
        this.tableComboBox.SetTables(string.Empty, false, new List<DbTable>(), this.typifiedText.Value);
      else
        this.tableComboBox.Clear();
    }

    public async Task<bool> LoadTablesAsync()
    {
      // Returns false outside Text mode, so only the table list is ever loaded here.
      if (this.typifiedText == null || this.typifiedText.Type != TypifiedTextType.Text)
        return false;
      // Detached so that Clear and SetTables don't fire OnTableSelectionChanged and rewrite the
      // value; the finally block attaches it again on every path.
      this.tableComboBox.SelectionChanged -= new SelectionChangedEventHandler(this.OnTableSelectionChanged);
      try
      {
        if (this.tablesReader != null)
        {
          this.tableComboBox.Clear();
          // Earlier reads are cancelled before the new one starts.
          this.tablesReader.CancelAll();
          // While the read runs, the combo shows just the stored value.
          if (this.typifiedText != null && this.typifiedText.HasValue)
            this.tableComboBox.SetTables(this.connector.Name, this.connector.IsShared, this.typifiedText.Value);
          this.reloadButton.ActivateIcon();
          List<DbTable> list = await this.tablesReader.GetTablesAndViewsAsync();
          // The value may be set to null by SetTypifiedTextAsync during the await; in that case
          // the list is dropped.
          if (this.typifiedText == null)
            return false;
          this.tableComboBox.SetTables(this.connector.Name, this.connector.IsShared, list, this.typifiedText.Value);
          this.OnLoading(EventArgs.Empty);
        }
        // Also true when no reader exists, although nothing was loaded.
        return true;
      }
      catch (OperationCanceledException)
      {
        // Cancellation returns false without raising ErrorOccurred.
        return false;
      }
      catch (Exception ex)
      {
        this.OnErrorOccurred(ex);
        return false;
      }
      finally
      {
        this.reloadButton.DeactivateIcon();
        this.tableComboBox.SelectionChanged += new SelectionChangedEventHandler(this.OnTableSelectionChanged);
      }
    }

    /// <summary>
    /// Raised after user selections and mode changes, and by SetTypifiedTextAsync when the value
    /// differs.
    /// </summary>
    public event EventHandler ValueChanged;

    public event EventHandler ReloadCompleted;

    /// <summary>
    /// Raised when InitializeAsync defers a load and after a loaded list is placed in the combo.
    /// </summary>
    public event EventHandler Loading;

    public event ErrorOccurredHandler ErrorOccurred;

    private void OnValueChanged(EventArgs e) => this.ValueChanged?.Invoke(this, e);

    private void OnValueChanged() => this.OnValueChanged(EventArgs.Empty);

    private void OnReloadCompleted(EventArgs e) => this.ReloadCompleted?.Invoke(this, e);

    private void OnReloadCompleted() => this.OnReloadCompleted(EventArgs.Empty);

    private void OnLoading(EventArgs e) => this.Loading?.Invoke(this, e);

    private void OnErrorOccurred(ExceptionEventArgs e) => this.ErrorOccurred?.Invoke(this, e);

    /// <summary>
    /// Wraps the exception so that handlers receive ExceptionEventArgs.
    /// </summary>
    private void OnErrorOccurred(Exception exception) => this.OnErrorOccurred(new ExceptionEventArgs(exception));
  }
}
