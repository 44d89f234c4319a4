using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.FileBrowser;
using Morph.Wpf.Common.Utils;

namespace Morph.Commands;

internal partial class MorphServerCommandRunTaskControl
{
    public MorphServerCommandRunTaskControl()
    {
        InitializeComponent();
    }


    public MorphServerCommandRunTask CastedCommand => (MorphServerCommandRunTask)GetCommand();

    
    public override void ShowProperties()
    {
        IsAsyncRun = CastedCommand.IsAsyncRun;

        // Detaching ConfigurationChanged while the dataset and task are set stops these calls from
        // reloading parameters, so ShowTaskParameters runs once below. Removing the handler before
        // adding it also keeps a single subscription when ShowProperties runs again.
        ctlTask.ConfigurationChanged -= ctlTask_SelectionChanged;
        ctlTask.SetDataset(GetFirstInput());
        ctlTask.SetTask(CastedCommand.Task.Clone());
        ctlTask.ConfigurationChanged += ctlTask_SelectionChanged;

        ShowTaskParameters();
        Container.Resize();
    }

    
    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        // Until the parameters control holds a list, nothing is recorded, not even a changed task.
        if (ctlParameters.TaskParameters == null)
            return;

        if (!CastedCommand.Task.Equals(ctlTask.GetTask()))
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.Task), CastedCommand.Task, ctlTask.GetTask());

        // SequenceEqual compares in order, so the same parameters in another order count as a
        // change.
        if (!CastedCommand.TaskParameters.SequenceEqual(ctlParameters.TaskParameters, new Morph.CSContracts.Commands.MorphServerTaskParameterComparer()))
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.TaskParameters), CastedCommand.TaskParameters, ctlParameters.TaskParameters);

        if (IsAsyncRun != CastedCommand.IsAsyncRun)
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.IsAsyncRun), CastedCommand.IsAsyncRun, IsAsyncRun);
    }

    
    public override void Apply()
    {
        CastedCommand.Task = ctlTask.GetTask();
        CastedCommand.TaskParameters = ctlParameters.TaskParameters;
        CastedCommand.IsAsyncRun = IsAsyncRun;
    }

    
    /// <summary>
    /// Pending task loading is cancelled before the parameters control is disposed.
    /// </summary>
    public override void Dispose()
    {
        ctlTask.CancelLoading();
        ctlParameters.Dispose();
    }

    
    public override bool RequiresConnection => true;

    
    public override void SetServerSession(IServerConnection connection)
    {
        ctlTask.SetConnection(connection);
        ctlParameters.SetServerSession(connection);
    }

    /// <summary>
    /// The parameters control is given the same container so it can resize it too.
    /// </summary>
    public override ActionContainer Container
    {
        get => base.Container;
        set
        {
            base.Container = value;
            ctlParameters.Container = value;
        }
    }

    private void ctlTask_Refreshed(object sender, EventArgs e)
    {
        ShowTaskParameters();
    }

    private void ctlTask_SelectionChanged(object sender, EventArgs e)
    {
        ShowTaskParameters();
    }

    private void ctlTask_ShowTasksSuccess(object sender, EventArgs e)
    {
        lblMessageTasks.Text = string.Empty;
        SetAvailabilityOfControls();
    }

    private void ctlTask_ShowTasksError(object sender, StringEventArgs e)
    {
        lblMessageTasks.Text = e.Value;
        SetAvailabilityOfControls();
    }

    private void ctlParameters_ShowParametersSuccess(object sender, EventArgs e)
    {
        lblMessageParameters.Text = string.Empty;
        SetAvailabilityOfControls();
    }

    private void ctlParameters_ShowParametersError(object sender, StringEventArgs e)
    {
        lblMessageParameters.Text = e.Value;
        SetAvailabilityOfControls();
    }

    /// <summary>
    /// Loads the server API for the chosen task, then starts fresh parameters for a newly chosen
    /// task, or restores a clone of the stored parameters when the task is unchanged or none is
    /// chosen. Choosing the original task again therefore brings back its saved values.
    /// </summary>
    private async void ShowTaskParameters()
    {
        ctlParameters.MetaDataset = GetFirstInput();

        await ctlParameters.GetServerApiTask(ctlTask.GetTask());

        if (ctlTask.GetTask() != null && !ctlTask.GetTask().Equals(CastedCommand.Task))
            ctlParameters.InitializeTaskParameters();
        else
            ctlParameters.SetTaskParameters(CastedCommand.TaskParameters.Clone());
    }

    /// <summary>
    /// Each message tile shows only while it holds text, and the container resizes because the
    /// panel height changes.
    /// </summary>
    private void SetAvailabilityOfControls()
    {
        WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessageTasks.Text), lblMessageTasks);
        WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessageParameters.Text), lblMessageParameters);
        Container.Resize();
    }

    private bool IsAsyncRun
    {
        // IsChecked.Value throws if the box is ever in the indeterminate (null) state.
        get => chkIsAsyncRun.IsChecked.Value;
        set => chkIsAsyncRun.IsChecked = value;
    }
}
