/*
 * Builds one error's view in code: a warning-styled bordered grid with an icon column, a
 * stretching message column and a copy button column. The display mode chooses which extra rows
 * appear: location, project, inner exception messages, custom content or a Details button. Clicks
 * are not acted on here; they become request events carrying an action, module, project path, text
 * or error for a parent to handle. Initialize builds the whole layout, so the parameterless
 * constructor leaves the control empty until Initialize is called.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.InputState;
using Morph.CSContracts.Locations;
using Morph.Util;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Morph.Errors
{
  internal partial class ErrorControl : UserControl
  {
    /// <summary>
    ///   Type of control that is displayed when an error is a LicenseError
    ///   This property allows you to access this control's content by casting, without having to reference the assembly that contains the type
    /// </summary>
    public static Type LicenseErrorContentControlType { get; set; }

    public Error Error { get; private set; }

    public ErrorControlMode Mode { get; private set; }

    /// <summary>
    /// _proj may be null, and the project row is then skipped.
    /// </summary>
    private Project _proj;
    private string _tempPath = string.Empty;

    public ErrorControl() 
    {
    						//for XAML load
    }

    public ErrorControl(Error error, ErrorControlMode mode, Project proj, string tempPath)
    {
      Initialize(error, mode, proj, tempPath);
    }

    /// <summary>
    /// Sets the fields before building because the link handlers and the details button read Error
    /// and _proj later. Calling it again replaces Content with a fresh layout.
    /// </summary>
    public void Initialize(Error error, ErrorControlMode mode, Project proj, string tempPath)
    {
      Error = error;
      _proj = proj;
      _tempPath = tempPath;

      this.Mode = mode;

      // Row 0 holds the icon, the message and the top of the copy button, and later rows are
      // appended as each section needs one.
      Grid grid = new Grid {Margin = new Thickness(3)};
      grid.AddGridColumns(GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto);
      grid.AddGridRow();

      this.Content = ControlFactories.CreateBorder(grid, "WarningBackgroundBrush", "WarningBorderBrush");

      Image emptyImage = ControlFactories.CreateImage(ResourceHelper.GetImageSource("OverlayInvalid"),
        16, 16, new Thickness(5, 7, 5, 5), HorizontalAlignment.Left, VerticalAlignment.Top);
      grid.AddToGrid(emptyImage, 0, 0);



      TextBlock tbMessage = ControlFactories.CreateTextBlock(error.Message, new Thickness(5, 7, 5, 5), HorizontalAlignment.Stretch,
        VerticalAlignment.Top, wrapWithTrimming: true, selectable: true);

      // The sidebar caps the message at 45 pixels so long errors stay compact.
      if (mode == ErrorControlMode.Sidebar)
      {
        tbMessage.MaxHeight = 45;
      }

      grid.AddToGrid(tbMessage, 1, 0);

      // Location is shown only in the errors dialog and the launcher. Launcher errors always count
      // as outside the project, so a Launcher error with a location gets it as plain text and,
      // when a project is given, a project link.
      bool showLocation = HelperUtil.IsOneOf(mode, ErrorControlMode.ErrorsDialog, ErrorControlMode.Launcher) && Error.Location != null;
      bool isInProject = mode != ErrorControlMode.Launcher && error.IsInProject(_proj);

      // One shared row holds a two-column sub-grid of label and value rows, needed when a location
      // is shown or the error is outside the current project.
      if (showLocation || !isInProject)
      {
        grid.AddGridRow();

        Grid gridLi = new Grid();
        gridLi.AddGridColumns(GridLength.Auto, new GridLength(1, GridUnitType.Star));
        grid.AddToGrid(gridLi, 1, grid.RowDefinitions.Count - 1, 1, 1);

        if (showLocation)
        {
          gridLi.AddGridRow();
          gridLi.AddToGrid(ControlFactories.CreateTextBlock("Location:", new Thickness(5), HorizontalAlignment.Stretch,
            VerticalAlignment.Center), 0, 0);

          // Only a location in the current project becomes a link, since the click handler looks
          // it up in _proj.
          if (isInProject)
          {
            gridLi.AddToGrid(ControlFactories.CreateHyperlinkLabel(Error.Location.Description, new Thickness(0, 5, 5, 5), lnkLocation_Click,
              HorizontalAlignment.Left, VerticalAlignment.Center, tag: Error.Location, selectable: true, wrapWithTrimming: true), 1, 0);
          }
          else
          {
            gridLi.AddToGrid(ControlFactories.CreateTextBlock(Error.Location.Description,
              new Thickness(0, 5, 5, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center,
              wrapWithTrimming: true, selectable: true), 1, 0);
          }
        }

        // The launcher uses its own project path, while other modes ask the error for the project
        // it came from, which only its location tells.
        if (!isInProject && _proj != null && (mode == ErrorControlMode.Launcher || Error.Location != null))
        {
          string projPath = mode == ErrorControlMode.Launcher ? _proj.FilePath : Error.GetProjectPath();
          gridLi.AddGridRow();
          // The project row goes under the location row if one was added: row 1 after a location,
          // row 0 otherwise.
          gridLi.AddToGrid(ControlFactories.CreateTextBlock("Project:",
            new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center), 0, 
            gridLi.RowDefinitions.Count - 1);
          gridLi.AddToGrid(ControlFactories.CreateHyperlinkLabel(FileSystemUtil.SafeGetFileName(projPath),
            new Thickness(0, 5, 5, 5),  lnkProject_Click, HorizontalAlignment.Left, VerticalAlignment.Center, tag: projPath, 
            selectable: true, wrapWithTrimming: true), 1, gridLi.RowDefinitions.Count - 1);
        }
      }

      // Adds one row per exception in the inner chain, outermost first, each message in the
      // message column.
      if (mode == ErrorControlMode.Launcher && error.InnerException != null)
      {
        Exception inner = error.InnerException;
        while (inner != null)
        {
          grid.AddGridRow();
          grid.AddToGrid(ControlFactories.CreateTextBlock(inner.Message, new Thickness(5, 7, 5, 5), HorizontalAlignment.Stretch,
            VerticalAlignment.Top, wrapWithTrimming: true, selectable: true), 1, grid.RowDefinitions.Count - 1);
          inner = inner.InnerException;
        }
      }

      // License errors with a registered content type and call errors get custom content, but the
      // sidebar shows a Details button instead, as it also does for errors with an inner
      // exception.
      if (HasCustomContent(Error))
      {
        if (mode != ErrorControlMode.Sidebar)
        {
          grid.AddGridRow();
          UserControl content = GetCustomContent(Error) as UserControl;
          content.Margin = new Thickness(5);
          grid.AddToGrid(content, 1, grid.RowDefinitions.Count - 1);
        }
        else
        {
          AddDetailsButton(grid);
        }
      }
      else if (mode == ErrorControlMode.Sidebar && Error.InnerException != null)
      {
        AddDetailsButton(grid);
      }

      // The copy button is added last so that its row span, the current row count, covers every
      // row added above and keeps it in the right column beside all sections.
      var btnCopy = ControlFactories.CreateImageButton(ResourceHelper.GetImageSource(@"Query\Copy"), "Copy error to the Clipboard",
        24, 24, 16, 16, new Thickness(5, 3, 0, 5), HorizontalAlignment.Left, VerticalAlignment.Top, onClick: btnCopy_Click);
      btnCopy.Tag = Error;
      btnCopy.Padding = new Thickness(0);
      grid.AddToGrid(btnCopy, 2, 0, 1, grid.RowDefinitions.Count);
    }

    /// <summary>
    /// Appends a row with a button that asks for the errors dialog for this error and project.
    /// </summary>
    private void AddDetailsButton(Grid gridError)
    {
      gridError.AddGridRow();

      gridError.AddToGrid(ControlFactories.CreateButton("Details...", 75, 24, new Thickness(5), HorizontalAlignment.Left, VerticalAlignment.Center,
        btnDetails_Click), 1, gridError.RowDefinitions.Count - 1);
    }

    private void lnkLocation_Click(object sender, RoutedEventArgs e)
    {
      // The tag holds the error's Location set when the link was made. Action and module locations
      // are resolved against the current project; other location kinds, or a lookup that finds
      // nothing, raise no event.
      Location loc = (Location)((HyperlinkLabel)sender).Tag;

      if (loc is ActionLocation)
      {
        ActionBase action = ((ActionLocation)loc).FindAction(_proj);
        if (action != null)
        {
          OnNavigateToActionRequest(action);
        }
      }
      else if (loc is ModuleLocation)
      {
        Module module = ((ModuleLocation)loc).FindModule(_proj);
        if (module != null)
        {
          OnNavigateToModuleRequest(module);
        }
      }
    }

    private void lnkProject_Click(object sender, RoutedEventArgs e)
    {
      // Asks for the project to be opened in a new instance, with null extra arguments.
      string projPath = (string)((HyperlinkLabel)sender).Tag;
      OnOpenProjectInNewInstanceRequest(projPath, null);
    }

    private void btnCopy_Click(object sender, RoutedEventArgs e)
    {
      // The error travels in the button's Tag, and the copied text is its ToString.
      Error error = (Error)((ImageButton)sender).Tag;
      OnCopyRequest(error.ToString());
    }

    private void btnDetails_Click(object sender, RoutedEventArgs e)
    {
      OnShowErrorsDialogRequest(Error, _proj);
    }

    /// <summary>
    /// Decides whether the error gets extra content; for license errors this needs
    /// LicenseErrorContentControlType to be set.
    /// </summary>
    private bool HasCustomContent(Error error)
    {
      return (error is LicenseError && LicenseErrorContentControlType != null) ||
             error is CallError;
    }
                              
    /// <summary>
    /// Each event has a protected raiser, and overloads taking plain values wrap them in the event
    /// argument type before raising.
    /// </summary>
    public event ObjectEventHandler<ActionBase> NavigateToActionRequest;
    public event ObjectEventHandler<Module> NavigateToModuleRequest;
    public event ObjectEventHandler<Tuple<string, string>> OpenProjectInNewInstanceRequest;
    public event ObjectEventHandler<Tuple<string, InputState>> OpenModuleRequest;
    public event StringEventHandler CopyRequest;
    public event ObjectEventHandler<Tuple<Error, Project>> ShowErrorsDialogRequest;

    protected virtual void OnNavigateToActionRequest(ObjectEventArgs<ActionBase> e)
    {
      NavigateToActionRequest?.Invoke(this, e);
    }
    protected virtual void OnNavigateToActionRequest(ActionBase action)
    {
      OnNavigateToActionRequest(new ObjectEventArgs<ActionBase>(action));
    }

    protected virtual void OnNavigateToModuleRequest(ObjectEventArgs<Module> e)
    {
      NavigateToModuleRequest?.Invoke(this, e);
    }
    protected virtual void OnNavigateToModuleRequest(Module module)
    {
      OnNavigateToModuleRequest(new ObjectEventArgs<Module>(module));
    }

    protected virtual void OnOpenProjectInNewInstanceRequest(ObjectEventArgs<Tuple<string, string>> e)
    {
      OpenProjectInNewInstanceRequest?.Invoke(this, e);
    }
    /// <summary>
    /// The tuple holds the project path and an argument string, which the project link passes as
    /// null.
    /// </summary>
    protected virtual void OnOpenProjectInNewInstanceRequest(string projectPath, string args)
    {
      OnOpenProjectInNewInstanceRequest(new ObjectEventArgs<Tuple<string, string>>(
        new Tuple<string, string>(projectPath, args)));
    }

    protected virtual void OnOpenModuleRequest(ObjectEventArgs<Tuple<string, InputState>> e)
    {
      OpenModuleRequest?.Invoke(this, e);
    }

    protected virtual void OnCopyRequest(StringEventArgs e)
    {
      CopyRequest?.Invoke(this, e);
    }
    protected virtual void OnCopyRequest(string text)
    {
      OnCopyRequest(new StringEventArgs(text));
    }

    protected virtual void OnShowErrorsDialogRequest(ObjectEventArgs<Tuple<Error, Project>> e)
    {
      ShowErrorsDialogRequest?.Invoke(this, e);
    }
    protected virtual void OnShowErrorsDialogRequest(Error error, Project proj)
    {
      OnShowErrorsDialogRequest(new ObjectEventArgs<Tuple<Error, Project>>(new Tuple<Error, Project>(error, proj)));
    }
  }
}
