/*
 * Edits the select, command and export timeouts of a database connector. Assigning DataConnector
 * copies its timeouts into three numeric fields. Apply or ApplyTo copies the field values back
 * onto a connector. Validate checks the fields one by one, so callers should run it before
 * applying.
 */
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors;

namespace Morph.DataConnectors;

internal partial class AdvancedPropertiesControl : UserControl
{
  #region State

  /// <summary>
  /// The connector being shown; while it is null, ShowProperties leaves the fields untouched.
  /// </summary>
  private DbDataConnectorBase _dataConnector;

  #endregion

  #region Constructor

  public AdvancedPropertiesControl()
  {
    InitializeComponent();
  }

  #endregion
  #region Methods

  #region Public Methods

  public void Apply()
  {
    // Writes to the connector set through DataConnector; ApplyTo lets a caller target a different
    // object.
    ApplyTo(_dataConnector);
  }

  public void ApplyTo(DbDataConnectorBase dataConnector)
  {
    dataConnector.SelectTimeout  = SelectTimeout;
    dataConnector.CommandTimeout = CommandTimeout;
    dataConnector.ExportTimeout  = ExportTimeout;
  }

  /// <summary>
  /// Fields are checked in the order select, command, export; the first failure stops the check,
  /// and each field receives the callback.
  /// </summary>
  public bool Validate(System.Action beforeMessageCallback = null)
  {
    if (!numSelectTimeout.Validate(Morph.Client.Resources.ControlLabels.DATA_CONNECTOR_SELECT_TIMEOUT,
                                   beforeMessageCallback))
    {
      return false;
    }

    if (!numCommandTimeout.Validate(Morph.Client.Resources.ControlLabels.DATA_CONNECTOR_COMMAND_TIMEOUT,
                                    beforeMessageCallback))
    {
      return false;
    }

    if (!numExportTimeout.Validate(Morph.Client.Resources.ControlLabels.DATA_CONNECTOR_EXPORT_TIMEOUT,
                                   beforeMessageCallback))
    {
      return false;
    }

    return true;
  }

  #endregion

  #region Private Methods

  private void ShowProperties()
  {
    if (_dataConnector != null)
    {
      SelectTimeout  = _dataConnector.SelectTimeout;
      CommandTimeout = _dataConnector.CommandTimeout;
      ExportTimeout  = _dataConnector.ExportTimeout;
    }
  }

  #endregion

  #endregion
  #region Properties

  private int SelectTimeout
  {
    // The getter takes .Value of the parsed field, so reading it is only meant after the field has
    // passed Validate.
    get => numSelectTimeout.GetValueAsInt().Value;
    set => numSelectTimeout.Value = value;
  }

  private int CommandTimeout
  {
    get => numCommandTimeout.GetValueAsInt().Value;
    set => numCommandTimeout.Value = value;
  }

  private int ExportTimeout
  {
    get => numExportTimeout.GetValueAsInt().Value;
    set => numExportTimeout.Value = value;
  }

  public DbDataConnectorBase DataConnector
  {
    get => _dataConnector;
    set
    {
      // The field is stored before ShowProperties reads it; assigning null keeps the previously
      // shown values.
      _dataConnector = value;
      ShowProperties();
    }
  }

  #endregion
}
