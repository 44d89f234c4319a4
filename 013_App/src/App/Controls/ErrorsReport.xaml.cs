/*
 * A WPF control that shows one error record. The constructor fills a message template and
 * parameter list when the error has parameters, summarises any default parameters, and labels
 * whether the called location is in the project or in a module. Clicking the location link either
 * raises an input-state event or saves the input state to a temp file and raises a command event
 * carrying the project path and a "-i" argument. Which route is taken depends on whether the
 * location is in the project and on the panel that hosts this control. Listeners subscribe through
 * the paired Add/Remove methods.
 */
#region

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.InputState;
using Morph.CSContracts.Locations;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.Wpf.Common.WpfControls.UserControls;

using static MessageBoxHelper;

#endregion

namespace App.Controls
{
  /// <summary>
  ///   Represents the view of a single registered error.
  /// </summary>
  internal sealed partial class CallErrorDialog
  {

    /// <summary>
    /// Stays empty when the parameterless constructor is used, so Path.Combine later yields a bare
    /// relative file name.
    /// </summary>
    private readonly string mTempFolder = string.Empty;
    private readonly CallError mError;
    private readonly Project mProject;
    private ObjectEventHandler<Tuple<string, string>> mModuleSelected;
    private ObjectEventHandler<Tuple<string, InputState>> mLocationSelected;

    public CallErrorDialog()
    {
      InitializeComponent();
    }

    public CallErrorDialog(CallError e, Project project, string tempFolder) : this()
    {
      mError = e;
      mProject = project;
      mTempFolder = tempFolder;

      // Ties the message text and parameter panel to whether the error carries parameters.
      WpfUtil.SetVisibility(mError.HasParameters, messageText, parameterPanel);

      if (mError.HasParameters)
      {
        parameterList.ItemsSource = mError.OverriddenParameters;
        // The XAML text is a format template; {0} becomes the module name for in-project
        // locations, otherwise the project's file name, e.g. "model.proj" from its full path.
        if (mError.CalledLocation.IsInProject(project))
        {
          messageText.Text = string.Format(messageText.Text, mError.CalledLocation.ModuleName);
        }
        else
        {
          var projFileName = Path.GetFileName(mError.CalledLocation.ProjectPath);
          messageText.Text = string.Format(messageText.Text, projFileName);
        }
      }

      // Shown only for a non-empty default list; DefaultParametersText returns "" for null or
      // empty anyway.
      WpfUtil.SetVisibility(!CollectionUtil.IsListNullOrEmpty(mError.DefaultParameters), defaultText);
      defaultText.Text = DefaultParametersText(mError.DefaultParameters);

      //shows which location this error describes
      if (mError.CalledLocation is not null)
      {
        locationText.Text = mError.CalledLocation.IsInProject(mProject) ? HandyStrings.ERROR_IN_PROJECT_LOCATION : HandyStrings.ERROR_IN_MODULE_LOCATION;
      }
    }

    /// <summary>
    ///   Opens the action/module in Morph, on hyperlink click.
    /// </summary>
    /// <param name="sender"> The p sender. </param>
    /// <param name="e"> The <see cref="RoutedEventArgs" /> instance containing the event data. </param>
    private void HlinkErrorLocationClick(object sender, RoutedEventArgs e)
    {
      if (mError.CalledLocation is not null)
      {
        if (mError.CalledLocation.IsInProject(mProject))
        {
          // Return keeps an in-project click from also taking the module route below.
          ProjectActionClick();
          return;
        }

        ModuleLocationSelected();
      }
    }

    private void ModuleLocationSelected()
    {
      try
      {
        // Stays empty when no input state can be built, so the command opens the module with no
        // input file.
        var fileNameArg = string.Empty;
        var inputStateResult = MakeModuleInputState();
        if (inputStateResult is not null)
        {
          // A new GUID per click keeps each saved input file distinct, so repeated clicks do not
          // overwrite earlier files.
          var tempFile = Path.Combine(mTempFolder, $"tempInput_{Guid.NewGuid()}");
          inputStateResult.SaveFile(tempFile);

          //set the filename to be opened
          fileNameArg = "-i" + StringUtil.WrapIfContains(tempFile, " ", "\"");
        }

        //open the module in Morph
        OnCommandRequested(mError.CalledLocation.ProjectPath, fileNameArg);
      }
      catch (Exception e)
      {
        // Failures while building, saving or raising the command are shown in a message box and
        // not rethrown.
        ShowMessage(HandyStrings.ERROR_INPUT_GENERATION + e.Message, this);
      }
    }

    private void ProjectActionClick()
    {
      var launcher = GetEngineType();

      // Outside the Launcher panel, the input state goes straight to listeners, possibly null;
      // inside it, the file-based command route is used instead.
      if (launcher != LauncherPanel.Launcher)
      {
        OnInputRequested(mError.CalledLocation.ModuleName, MakeModuleInputState());
      }
      else
      {
        ModuleLocationSelected();
      }
    }

    /// <summary>
    /// Returns null when overrides exist but none has a value, or when the location is neither a
    /// module nor an action with a non-empty module name.
    /// </summary>
    private InputState? MakeModuleInputState()
    {
      if (mError.HasParameters)
      {
        var inputState = new InputState { ModuleName = mError.CalledLocation.ModuleName };
        foreach (var param in mError.OverriddenParameters)
        {
          // Only parameters whose override holds a value enter the input state.
          if (param.ResultOverride != FSharpOption<Morph.FSContracts.Cell>.None)
          {
            inputState.Parameters.Add(new InputParameter(param.Name, param.ResultOverride.Value));
          }
        }

        if (!CollectionUtil.IsListNullOrEmpty(inputState.Parameters))
        {
          return inputState;
        }
      }
      else if (mError.Location is NavigableLocation)
      {
        var moduleName = string.Empty;
        var tableName = string.Empty;
        // A module location leaves the table empty and the position at -1.
        var position = -1;

        if (mError.Location is ModuleLocation { } moduleLocation)
        {
          moduleName = moduleLocation.ModuleName;
        }
        else if (mError.Location is ActionLocation { } actionLocation)
        {
          moduleName = actionLocation.ModuleName;
          tableName = actionLocation.TableName;
          position = actionLocation.Position;
        }

        if (!string.IsNullOrEmpty(moduleName))
        {
          return new InputState
          {
            ModuleName = moduleName,
            TableName = tableName,
            ActionPosition = position
          };
        }
      }

      return null;
    }

    private ProjectErrorItem? GetParentLauncher()
    {
      return WpfUtil.FindParentByType<ProjectErrorItem>(this);
    }

    private LauncherPanel GetEngineType()
    {
      // Without an enclosing ProjectErrorItem, the control is treated as hosted by the errors
      // dialog.
      var parentLauncher = GetParentLauncher();
      if (parentLauncher is not null)
      {
        return parentLauncher.GetLaunchedFrom();
      }

      return LauncherPanel.ErrorsDialog;
    }

    private string DefaultParametersText(ParameterCollection parameters)
    {
      if (!CollectionUtil.IsListNullOrEmpty(parameters))
      {
        if (parameters.Count == 1)
        {
          return ContractsUtil.ParameterName(parameters[0].Name) + HandyStrings.DEFAULT_PARAMS_ONE;
        }

        if (parameters.Count == 2)
        {
          return ContractsUtil.ParameterName(parameters[0].Name) + HandyStrings.DEFAULT_PARAMS_TWO + ContractsUtil.ParameterName(parameters[1].Name) + HandyStrings.DEFAULT_PARAMS_TWO_END;
        }

        // For four parameters, end is "2 others", giving first + DEFAULT_PARAMS_MORE + "second 2
        // others" + DEFAULT_PARAMS_TWO_END; three give "second other".
        var end = parameters.Count - 2 == 1 ? " other" : $"{parameters.Count - 2} others";
        return ContractsUtil.ParameterName(parameters[0].Name) + HandyStrings.DEFAULT_PARAMS_MORE + $"{ContractsUtil.ParameterName(parameters[1].Name)} {end}" + HandyStrings.DEFAULT_PARAMS_TWO_END;
      }

      return string.Empty;
    }

    /// <summary>
    /// The overloads differ by tuple type: string pairs carry (project path, argument); InputState
    /// pairs carry (module name, input state).
    /// </summary>
    public void AddCommandRequested(ObjectEventHandler<Tuple<string, string>> handler)
    {
      mModuleSelected += handler;
    }

    public void RemoveCommandRequested(ObjectEventHandler<Tuple<string, string>> handler)
    {
      mModuleSelected -= handler;
    }

    public void AddCommandRequested(ObjectEventHandler<Tuple<string, InputState>> handler)
    {
      mLocationSelected += handler;
    }

    public void RemoveCommandRequested(ObjectEventHandler<Tuple<string, InputState>> handler)
    {
      mLocationSelected -= handler;
    }

    private void OnCommandRequested(ObjectEventArgs<Tuple<string, string>> e)
    {
      // With no subscribers, the click has no effect.
      mModuleSelected?.Invoke(this, e);
    }

    private void OnCommandRequested(string path, string fileNameArg)
    {
      OnCommandRequested(new ObjectEventArgs<Tuple<string, string>>(new Tuple<string, string>(path, fileNameArg)));
    }

    private void OnCommandRequested(ObjectEventArgs<Tuple<string, InputState>> e)
    {
      mLocationSelected?.Invoke(this, e);
    }

    private void OnInputRequested(string path, InputState? input)
    {
      OnCommandRequested(new ObjectEventArgs<Tuple<string, InputState>>(new Tuple<string, InputState>(path, input)));
    }
  }

}
