/*
 * Shows one FileTask as a row with a command icon and label, a status message and a state
 * indicator. SetTask stores the task and calls UpdateView, which redraws everything.
 * OnTaskPropertyChanged redraws only the part that the given property key refers to.
 * SetExceptionStatus maps the log state to a check mark, a spinning indicator or nothing. The two
 * link handlers open the input file, the output file or the message log, depending on state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Client.WpfApplication;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Controls;
using Morph.DataDrivers;
using Morph.DataDrivers.FileManager;

namespace App.Dialogs
{
  /// <summary>
  /// Interaction logic for TaskItemControl.xaml
  /// </summary>
  internal sealed partial class FileTaskControl : UserControl
  {
    private FileTask _task;

    public FileTaskControl()
    {
      InitializeComponent();
    }

    public FileTaskControl(TaskDetailsHost host)
      : this()
    {
      // Registers this control with the host so the host can reach it.
      host.SetTaskItemControl(this);
    }

    // ***************************************************************
    // Public method region
    // ***************************************************************

    public void UpdateView()
    {
      if (GetTask() != null)
      {
        CommandImage.Source = LocationTypeMapper.GetTaskCommandImageSource(GetTask().GetTaskCommand());
        if (GetTask().GetTaskCommand() == FileOperation.DeleteFolder)
        {
          // Only DeleteFolder tasks append BuiltinTaskKeys.PdfReportPrefix and the command's
          // target path to the description.
          CommandLabel.Text = LocationTypeMapper.GetFileTaskDescription(GetTask().GetTaskCommand()) + BuiltinTaskKeys.PdfReportPrefix + GetTask().GetCommandTargetPath();
        }
        else
        {
          CommandLabel.Text = LocationTypeMapper.GetFileTaskDescription(GetTask().GetTaskCommand());
        }

        SourceTargetPathLabel.Text = GetTask().GetLogItem().StatusMessage;

        SetExceptionStatus();
      }
    }

    public void OnTaskPropertyChanged(string argument)
    {
      if (GetTask() != null)
      {
        switch (argument)
        {
          // Keys other than these two are ignored.
          case BuiltinTaskKeys.ModulePropertyLog:
            SourceTargetPathLabel.Text = GetTask().GetLogItem().StatusMessage;
            break;
            
          case BuiltinTaskKeys.ModulePropertyLogStatus:
            SetExceptionStatus();

            // The archiving look is applied only here, when a status change reports Completed;
            // UpdateView does not apply it.
            if (GetTask().GetLogItem().State == FileTaskState.Completed)
              MakeRunning2ArchivingState();
            break;
        }
      }
    }

    private void MakeRunning2ArchivingState()
    {
      // FindResource throws if either brush key cannot be found in the resource lookup.
      StatusBorder.Background = (Brush) FindResource("ArchivingBorderBrush1");
      StatusBorder.BorderBrush = (Brush) FindResource("ArchivingBorderBrush2");
      DetailsButton.Text = "ARCHIVING";
      ArchivingImage.Text = "View result";
      ArchivingImage.Image = ResourceKeys.FromResource("Clock_InArchiving.png");
    }

    private void SetExceptionStatus()
    {
      if (GetTask() != null)
      {
        // Archived shows the check mark, Running shows the spinning indicator, and every other
        // state hides both and stops the rotation.
        if (GetTask().GetLogItem().State == FileTaskState.Archived)
        {
          ActionImage.Source = ResourceKeys.FromResource("CheckMark2_24.png");
          ArchiveProgressControl_Running.StopRotation();
          WpfUtil.SetVisibility(true, ActionImage);
          WpfUtil.SetVisibility(false, ArchiveProgressControl_Running);
        }
        else if (GetTask().GetLogItem().State == FileTaskState.Running)
        {
          ActionImage.Source = null;
          ArchiveProgressControl_Running.StartRotation();
          WpfUtil.SetVisibility(false, ActionImage);
          WpfUtil.SetVisibility(true, ArchiveProgressControl_Running);
        }
        else
        {
          ActionImage.Source = null;
          ArchiveProgressControl_Running.StopRotation();
          WpfUtil.SetVisibility(false, ActionImage, ArchiveProgressControl_Running);
        }
      }
    }

    private void Link4_MouseDown(object sender, RoutedEventArgs e)
    {
      // With no task, the null-conditional skips both ViewInputFile and Show.
      GetTask()?.ViewInputFile().Show();
    }

    private void Link5_Click(object sender, RoutedEventArgs e)
    {
      // A Completed task opens its output file; any other state opens the message log, and a null
      // task does nothing.
      if (GetTask() != null && GetTask().GetLogItem().State == FileTaskState.Completed)
      {
        GetTask()?.ViewOutputFile();
      }
      else
      {
        GetTask()?.ViewMessageLog();
      }
    }

    // ***************************************************************
    // Accessor/Mutator method region
    // ***************************************************************

    public FileTask GetTask()
    {
      return _task;
    }

    public void SetTask(FileTask task)
    {
      _task = task;
      UpdateView();
    }
  }
}
