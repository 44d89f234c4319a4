/*
 * Edits the list of parameters passed to a server task. GetServerApiTask uses the connection given
 * by SetServerSession to fetch the task definition. InitializeTaskParameters or SetTaskParameters
 * then fill the rows, and each generated row gets the task's parameter names, column names and
 * notes. The fetched task is shared state: it sets the name choices, the notes and how many rows
 * may be added. Edits, additions and removals raise PropertyChanged, and a fetch reports through
 * ShowParametersSuccess or ShowParametersError.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Model;
using Morph.Wpf.Common.Utils;
using Views;
using Module = Global.Module;


namespace Morph.Actions;

internal partial class MorphServerTaskParametersControl : UserControl, IDisposable
{
  #region Private Attributes

  private IServerConnection? _connection;
  private SpaceTask? _task;
  /// <summary>
  /// Belongs to the most recent fetch; a new fetch, a new connection or Dispose cancels it.
  /// </summary>
  private CancellationTokenSource ?_cts = null;

  #endregion

  public MorphServerTaskParametersControl()
  {
    InitializeComponent();

    // Row controls only exist once their containers are generated, so rows are filled here rather
    // than when ItemsSource is assigned.
    ctlParameters.ItemContainerGenerator.StatusChanged += ctlParameters_ItemContainerGenerator_StatusChanged;
    ctlParameters.Items.CollectionChanged += ctlParameters_CollectionChanged;
  }

  #region Public Properties

  public ActionContainer? Container { get; set; }

  public MetaDataset? MetaDataset { get; set; }

  public MorphServerTaskParameterCollection? TaskParameters => (MorphServerTaskParameterCollection?)ctlParameters.ItemsSource;

  #endregion

  #region Public Events

  public event EventHandler? PropertyChanged;
  public event EventHandler? ShowParametersSuccess;
  public event StringEventHandler? ShowParametersError;

  #endregion

  #region Event Handling

  private void cboName_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    var cboName = (MissableItemComboBox) sender;
    var taskParameter = (MorphServerTaskParameter) cboName.Tag;
    // Keeps the row's value editor in step with the name picked in its combo box.
    var taskParameterControl = WpfUtil.FindItemControl<Views.ParameterEditor2>(ctlParameters, taskParameter, "_ctlValue", true);
    if (taskParameterControl != null)
    {
      taskParameterControl.ParameterName = cboName.SelectedValue;
    }
    ShowNote(cboName);
    OnPropertyChanged(EventArgs.Empty);
  }

  private void ctlValue_ValueOrTypeChanged(object? sender, EventArgs e)
  {
    OnPropertyChanged(EventArgs.Empty);
  }

  private void ctlParameters_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
  {
    // StatusChanged fires for several generator states; only the generated state has the row
    // controls to fill, and every row is refilled each time.
    if (ctlParameters.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
    {
      foreach (MorphServerTaskParameter taskParameter in ctlParameters.Items)
      {
        var cboName = WpfUtil.FindItemControl<MissableItemComboBox>(ctlParameters, taskParameter, "_cboName", true);

        // With no fetched task, a connection that exists but is not alive offers no names and any
        // other state offers only the row's own name. With a task, every name the task declares is
        // offered.
        if (_task == null)
        {
          if (_connection != null && _connection.IsAlive == false)
          {
            cboName.LoadItemsFromStrings(null, taskParameter.Name, false);
          }
          else
          {
            cboName.LoadItemsFromStrings(new string[] { taskParameter.Name }, taskParameter.Name, false);
          }
        }
        else
        {
          cboName.LoadItemsFromStrings(_task.TaskParameters.Select(b => b.Name), taskParameter.Name, false);
        }

        var taskParameterControl = WpfUtil.FindItemControl<Views.ParameterEditor2>(ctlParameters, taskParameter, "_ctlValue", true);
        // Assumes every generated row contains a value editor.
        taskParameterControl!.HideListOption();
        taskParameterControl.LoadColumnNames(MetaDataset);
      }
    }
  }
  
  private void ctlParameters_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
  {
    // Only Add and Remove are handled here, so SetTaskParameters refreshes the Add button itself
    // after replacing the whole source.
    if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
    {
      SetAvailabilityOfControls();
      OnPropertyChanged(EventArgs.Empty);
    }
  }

  private void SetAvailabilityOfControls()
  {
    // For example, a task declaring 3 parameters with 3 rows shown disables Add; with no fetched
    // task Add is always disabled.
    btnAdd.IsEnabled = _task != null && ctlParameters.Items.Count < _task.TaskParameters.Count;  // We can have no more than those available.
  }

  private void btnAdd_Click(object sender, RoutedEventArgs e)
  {
    if (TaskParameters == null)
    {
      return;
    }

    TaskParameters.Add(new MorphServerTaskParameter());
    Container?.Resize();
  }

  private void btnRemove_Click(object sender, RoutedEventArgs e)
  {
    var imageButton = (Morph.Controls.ImageButton) sender;

    // The button's Tag holds the parameter of its own row; rows exist only after ItemsSource is
    // set, so TaskParameters is taken as non-null.
    TaskParameters!.Remove((MorphServerTaskParameter) imageButton.Tag);
    Container?.Resize();
  }

  #endregion

  #region Public Methods

  public void SetServerSession(IServerConnection connection)
  {
    _connection = connection;
    // A pending fetch on the old connection ends in the OperationCanceledException handler, which
    // only resets the cursor and leaves _task unchanged.
    _cts?.Cancel();
  }

  public async Task GetServerApiTask(MorphServerTask task)
  {
    if (_connection == null || _connection.IsAlive == false || MorphServerTask.IsNullOrEmpty(task))
    {
      // Returns without raising any event, so callers see only a cleared task.
      _task = null;
      return;
    }

    try
    {
      Mouse.OverrideCursor = Cursors.Wait;
      var taskId = task.GetTaskId(Module.Parameters, MetaDataset);

      // Cancels any earlier fetch so its late result cannot overwrite this one.
      _cts?.Cancel();
      _cts = new CancellationTokenSource();

      _task = await _connection.ApiClient.GetTaskAsync(_connection.ApiSession,  _connection.SpaceName, taskId, _cts.Token);

      Mouse.OverrideCursor = null;
      OnShowParametersSuccess(EventArgs.Empty);
    }
    catch (OperationCanceledException)
    {
      // Connection cancelled it.
      Mouse.OverrideCursor = null;
    }
    catch (MorphApiNotFoundException)
    {
      // A missing task is not reported as an error; it only clears the task.
      _task = null;
      Mouse.OverrideCursor = null;
    }
    catch (Exception ex)
    {
      _task = null;
      Mouse.OverrideCursor = null;
      OnShowParametersError("Cannot load task details from server: " + ex.Message);
    }
  }

  public void InitializeTaskParameters()
  {
    var list = new MorphServerTaskParameterCollection();

    if (_task != null)
    {
      foreach (var parameter in _task.TaskParameters) 
      {
        // Copies the name and default value declared by the task; with no task the new collection
        // stays empty.
        list.Add(new MorphServerTaskParameter(parameter.Name, parameter.Value));
      }
    }

    SetTaskParameters(list);
  }

  private Control? GetFirstParameterNameComboBox(string parameterName)
  {
    // First throws if no row has this name; it is only called back with names taken from the same
    // collection.
    var firstColumn = TaskParameters!.First(b => b.Name == parameterName);
    return WpfUtil.FindItemControl<MissableItemComboBox>(ctlParameters, firstColumn, "_cboName", false);
  }

  private void ShowNote(MissableItemComboBox cboName)
  {
    // Find the tag object used to fill this combo box.
    var taskParameter = (MorphServerTaskParameter)cboName.Tag;
    var lblNote = WpfUtil.FindItemControl<NoteLinkView>(ctlParameters, taskParameter, "_lblNote", true);

    // Cleared first so a note from a previously selected name does not linger when the new name
    // has none.
    lblNote!.Note = string.Empty;

    if (_task != null)
    {
      // SingleOrDefault throws if the task declares the same name twice.
      var param = _task.TaskParameters.SingleOrDefault(b => b.Name == taskParameter.Name);
      if (param != null)
      {
        lblNote.Note = param.Note;
      }
    }

    var hasNote = !string.IsNullOrEmpty(lblNote.Note);
    WpfUtil.SetVisibility(hasNote, lblNote);
    Container?.Resize();
  }

  public bool Validate()
  {
    if (TaskParameters == null)
    {
      return true;
    }

    // Blank names are rejected first, and focus moves to the first offending row.
    foreach (var taskParameter in TaskParameters) 
    {
      if (string.IsNullOrWhiteSpace(taskParameter.Name))
      {
        WpfHelpers.FocusItem(ctlParameters, taskParameter, "_cboName");
        MessageDialogs.ShowError("This parameter must have a name.", this);
        return false;
      }
    }

    // The further check of the names is left to ValidationHelper, which gets the combo-box lookup
    // so it can point at the failing row.
    if (ValidationHelper.ValidateReturnValue(TaskParameters.Names, GetFirstParameterNameComboBox, ResourceStrings.GetString(548646024), ResourceStrings.GetString(548616523), null) == false)
    {
      return false;
    }

    return true;
  }

  public void Dispose()
  {
    _cts?.Cancel();
  }

  public void SetTaskParameters(MorphServerTaskParameterCollection taskParameters)
  {
    // Clearing first makes the list regenerate its rows even when the same collection instance is
    // assigned again.
    ctlParameters.ItemsSource = null;
    ctlParameters.ItemsSource = taskParameters;

    SetAvailabilityOfControls();
    Container?.Resize();
  }

  #endregion

  #region Protected Methods

  protected virtual void OnPropertyChanged(EventArgs e)
  {
    PropertyChanged?.Invoke(this, e);
  }

  protected virtual void OnShowParametersSuccess(EventArgs e)
  {
    ShowParametersSuccess?.Invoke(this, e);
  }

  protected virtual void OnShowParametersError(StringEventArgs e)
  {
    ShowParametersError?.Invoke(this, e);
  }

  /// <summary>
  /// Wraps a plain message so handlers receive it as StringEventArgs.
  /// </summary>
  protected virtual void OnShowParametersError(string error)
  {
    OnShowParametersError(new StringEventArgs(error));
  }

  #endregion
}
