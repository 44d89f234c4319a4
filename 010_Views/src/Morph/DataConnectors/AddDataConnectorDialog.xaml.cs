/*
 * Runs a modal dialog in which the user picks a connector type, fills in a type-specific editor
 * and, on OK, validates, stores and registers a new data connector. The static ShowDialog sets the
 * type list and an optional message. The Loaded handler fills the type combo box. Each change of
 * type builds a fresh connector object and swaps in a matching editor control that shares that
 * object. On OK, Validate, then Accept, then the repository add run in order. When the user
 * accepts, the static DataConnectorsChanged event fires and the new connector is returned;
 * otherwise the caller gets null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Views;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;

namespace Morph.DataConnectors;

internal partial class AddDataConnectorDialog : DialogWindowBase
{
  #region State

  /// <summary>
  /// The editor hosted in the grid: null until a type is chosen and replaced on each type change.
  /// Whether it is set decides if OK and Test are enabled.
  /// </summary>
  private DataConnectorEditor _editorControl;

  #endregion

  #region Constructor

  public AddDataConnectorDialog()
  {
    InitializeComponent();
  }

  #endregion
  #region Properties

  public List<ConnectorDefinition> DataConnectorMappings { get; set; }
  public DataConnectorBase DataConnector { get; set; }

  #endregion

  #region Event Handling

  private void window_Loaded(object sender, RoutedEventArgs e)
  {
    this.ApplyStyles<Button>(ResourceStrings.ResolveString(548643164), Array.Empty<string>());
    InitializeDataConnectorTypes();
    SetAvailabilityOfControls();
  }

  protected override void OnInitialized(EventArgs e)
  {
    base.OnInitialized(e);

    // Height follows content, so swapping a taller or shorter editor in resizes the window
    // vertically.
    SizeToContent = SizeToContent.Height;
  }

  private void cboType_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    try
    {
      if (DataConnectorType == null)
      {
        // May particularly be the case during initialization process upon WPF window displaying:
        return;
      }

      // The link is copied before a new connector replaces the old one, so a link entered under
      // the previous type carries over.
      var documentationLink = DataConnector?.DocumentationLink?.Clone();

      if (DataConnector is null ||  // Very first time a type was chosen
          DataConnector.GetType() != DataConnectorType) // A different type was chosen
      {
        // Each type change creates a connector with a new Guid, so values entered in the previous
        // editor are dropped.
        DataConnector = DataConnectorBase.Create(DataConnectorType.Name, Guid.NewGuid());

        if (documentationLink != null)
        {
          DataConnector.DocumentationLink = documentationLink;
        }

        LoadEditorControl();
        SetAvailabilityOfControls();
      }
    }
    catch (Exception ex)
    {
      ReportError(ex, null);
    }
  }

  private void editorControl_CanTestChanged(object sender, EventArgs e)
  {
    SetVisibilityOfTestButton();
  }

  // Documentation Link:
  private void btnDocumentation_Click(object sender, RoutedEventArgs e)
  {
    // A copy is edited so that cancelling the link dialog leaves the connector's link unchanged.
    var documentationLink = DataConnector.DocumentationLink.Clone();

    if (LinkDialog.ShowDialog(documentationLink, this))
    {
      DataConnector.DocumentationLink = documentationLink;
    }
  }

  private async void btnTest_Click(object sender, RoutedEventArgs e)
  {
    try
    {
      // Disabling the whole window blocks input while the asynchronous test runs; both the success
      // path and the catch path re-enable it.
      IsEnabled = false;
      await Test();
      IsEnabled = true;
    }
    catch (Exception ex)
    {
      IsEnabled = true;
      ReportError(ex, null);
    }
  }

  private void btnOk_Click(object sender, RoutedEventArgs e)
  {
    try
    {
      if (Accept())
      {
        // Only connectors whose Class is this exact string are recorded in the recent list, by
        // name. Setting DialogResult closes the dialog and makes ShowDialog return the connector.
        if (DataConnector.Class == "SqlServerDataConnector")
        {
          Global.RecentDataConnectorsManager.Add(DataConnector.Name);
        }
        DialogResult = true;
      }
    }
    catch (Exception ex)
    {
      ReportError(ex, null);
    }
  }

  #endregion
  #region Helper Methods

  private void InitializeDataConnectorTypes()
  {
    // Mappings where GetIsRequired is true come first, sorted by display name, with a separator
    // only if there was at least one. Example: A (required), C, B gives A, separator, B, C.
    var mappingsWithRecent = DataConnectorMappings.Where(b => b.GetIsRequired());

    if (mappingsWithRecent.Any())
    {
      var orderedMappings = mappingsWithRecent.OrderBy(b => b.DisplayName);

      foreach (var mapping in orderedMappings)
      {
        cboType.Items.Add(mapping);
      }

      cboType.Items.Add(new Separator());
    }

    var orderedMappingsWithoutRecent = DataConnectorMappings.
                                       Where(b => !b.GetIsRequired()).
                                       OrderBy(b => b.DisplayName);

    foreach (var mapping in orderedMappingsWithoutRecent)
    {
      cboType.Items.Add(mapping);
    }

    // Default Selection:
    if (DataConnectorMappings.Count == 1)
    {
      // With exactly one mapping, index 0 is that mapping either way. Selecting it raises
      // SelectionChanged, which creates the connector and editor without user input.
      cboType.SelectedIndex = 0;
    }
  }

  private void LoadEditorControl()
  {
    // The old editor is taken out of the grid and its handler detached, so a discarded editor can
    // no longer toggle the Test button.
    if (_editorControl != null)
    {
      grid.Children.Remove(_editorControl);
      _editorControl.RemoveChangedHandler(editorControl_CanTestChanged);
      _editorControl = null;
    }

    var mapping = DataConnectorRegistry.GetConnector(DataConnectorType);

    // The registry entry for the chosen type supplies the editor class, created by reflection. A
    // class not derived from DataConnectorEditor makes the cast throw, which the selection handler
    // reports.
    _editorControl = (DataConnectorEditor)Activator.CreateInstance(mapping.GetSourceType());
    _editorControl.Margin = new Thickness(0, 0, 0, 10);

    WpfUtil.AddToGrid(_editorControl, grid, 0, 4, 3, 1);

    // The connector is assigned before ShowProperties so the editor shows this connector's values.
    _editorControl.DataConnector = DataConnector;
    _editorControl.AddChangedHandler(editorControl_CanTestChanged);
    _editorControl.ShowProperties();

    SetVisibilityOfTestButton();
  }

  private async Task Test()
  {
    // Passing true skips the name check, so a test can run before a name is entered.
    if (!Validate(true))
    {
      return;
    }

    await _editorControl.Test();
  }

  private bool Accept()
  {
    if (!Validate())
    {
      return false;
    }

    // Both getters trim, so surrounding whitespace is never stored.
    DataConnector.Name = DataConnectorName;
    DataConnector.Note = Note;

    _editorControl.Apply(); // Transfer editor-specific properties from the editor control
                            // onto the DataConnector object:

    try
    {
      // After the repository add succeeds, the launcher reloads its connectors. Any failure
      // returns false, which keeps the dialog open.
      DataConnectorRepositoryManager.Add(DataConnector);
      Loggers.Ui.Debug(Morph.Contracts.Resources.Messages.Information.PROCESS_FAILED,
                       Morph.Contracts.Resources.Messages.Information.DataConnectors.ADD_DATA_CONNECTOR_FAILED,
                       DataConnector.Name);

      LauncherClient.ReloadDataConnectors();

      return true;
    }
    catch (Exception ex)
    {
      // Only the first inner exception of an AggregateException is logged and shown.
      if (ex is AggregateException aggregateException)
      {
        ex = aggregateException.InnerExceptions[0];
      }

      Loggers.Connectors.Error(ex, Morph.Contracts.Resources.Messages.Error.FAILED_TO_ADD_DATA_CONNECTOR);
      ExceptionDialog.ShowException(ex, LocalizeText(Morph.Contracts.Resources.Messages.Dialog.
                                                     DataConnectors.FAILED_TO_ADD_DATA_CONNECTOR),
                                    this);
      return false;
    }
  }

  private bool Validate(bool forTest = false)
  {
    // The name is checked first; editor validation runs only once the name passes.
    if (!forTest && !txtName.ValidateInput(LocalizeText(Morph.Contracts.Resources.Messages.Dialog.NAME_CANNOT_BE_EMPTY),
                                           false, null, false))
    {
      return false;
    }

    if (_editorControl != null && !_editorControl.Validate())
    {
      return false;
    }

    return true;
  }

  private void SetAvailabilityOfControls()
  {
    // OK and Test need an editor, but Documentation needs only a connector object.
    WpfUtil.EnableControls(_editorControl != null,
                            btnOk, btnTest);

    WpfUtil.EnableControls(DataConnector != null,
                            btnDocumentation);
  }

  private void SetVisibilityOfTestButton()
  {
    // The Test button follows the editor's CanTest flag; with no editor its visibility is left as
    // it is.
    if (_editorControl != null)
    {
      WpfUtil.SetVisibility(_editorControl.CanTest, btnTest);
    }
  }

  #endregion

  #region Properties Handling

  private Type DataConnectorType
  {
    get => (Type)cboType.SelectedValue;
    set => cboType.SelectedValue = value;
  }

  private string DataConnectorName
  {
    get => txtName.Text.Trim();
    set => txtName.Text = value;
  }

  private string Note
  {
    get => txtNote.Text.Trim();
    set => txtNote.Text = value;
  }

  public string Message
  {
    get => lblMessage.Text;
    set
    {
      lblMessage.Text = value;
      // The label is hidden whenever the message is null or empty.
      WpfUtil.SetVisibility(!string.IsNullOrEmpty(value),
        lblMessage);
    }
  }

  public static DataConnectorBase ShowDialog(List<ConnectorDefinition> dataConnectorMappings,
                                             string message = "", Window owner = null)
  {
      var dialog = new AddDataConnectorDialog
                   {
                     DataConnectorMappings = dataConnectorMappings
                   };

      if (owner != null)
      {
        dialog.Owner = owner;
      }

      if (!string.IsNullOrEmpty(message))
      {
        dialog.Message = message;
      }

      // Only a true result counts as accepted; closing or cancelling yields false or null and
      // returns null.
      if (dialog.ShowDialog() == true)
      {
        OnDataConnectorsChanged(dialog, EventArgs.Empty);
        return dialog.DataConnector;
      }
      else
      {
        return null;
      }
  }

  /// <summary>
  /// The event is static, so subscribers hear of additions from any dialog instance; the dialog
  /// itself is the sender.
  /// </summary>
  public static event EventHandler DataConnectorsChanged;

  protected static void OnDataConnectorsChanged(object sender, EventArgs e)
  {
    DataConnectorsChanged?.Invoke(sender, e);
  }

  #endregion
}
