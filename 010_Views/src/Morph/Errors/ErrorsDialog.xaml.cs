/*
 * Shows a modal window that lists a module's errors and warnings on two tabs and lets the user
 * jump from an entry to its action or module in the workspace. The static ShowErrorsDialog
 * overloads fill the data properties through an object initializer and then call ShowDialog. The
 * Loaded handler reads those properties to populate both lists, so they must be set before the
 * window loads. The window's location and size are restored when it initializes and stored when it
 * closes, using the shared configuration. Requests raised by the event lists either navigate and
 * close the dialog, or open a project or module.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.InputState;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Morph.Util;
using Morph.Engine;
using Views;

namespace Morph.Errors
{
  /// <summary>
  /// Interaction logic for ErrorsDialog.xaml
  /// </summary>
  partial class ErrorsDialog : DialogWindowBase
  {
    /// <summary>
    ///   Infrastructure
    /// </summary>
    public string TempPath { get; set; } = string.Empty;

    /// <summary>
    ///   Creates a new ErrorsDialog object
    /// </summary>
    public ErrorsDialog()
    {
      InitializeComponent();
    }



    /// <summary>
    ///   Gets / sets errors to show
    /// </summary>
    public IEnumerable<Error> Errors { get; private set; }

    /// <summary>
    ///   Gets / sets warnings to show
    /// </summary>
    public IEnumerable<Warning> Warnings { get; private set; }

    /// <summary>
    ///   Gets / sets if the warnings tab should be selected when showing the errors form
    /// </summary>
    public bool IsWarningsTabSelected { get; private set; }

    /// <summary>
    ///   Gets / sets if this dialog is for an error detected while calculating the module.
    /// </summary>
    public bool IsCalculationError { get; private set; }

    /// <summary>
    /// Handed to both event lists through SetProject when the window loads.
    /// </summary>
    public Project Project { get; private set; }


    /// <summary>
    /// Fills the tabs from Errors and Warnings. An empty error set hides the Errors tab and selects
    /// Warnings. Warnings are capped at 99 entries. The info label is only ever visible for
    /// calculation errors.
    /// </summary>
    private void window_Loaded(object sender, RoutedEventArgs e)
    {
      // Kept for the warnings branch, so the warnings message never replaces the error message in
      // lblInfo.
      bool hasErrors = !Errors.IsEnumerableNullOrEmpty();
      if (hasErrors)
      {
        // Populate controls
        var cntErrors = Errors.Count();

        ctlErrors.SetProject(Project);
        ctlErrors.SetContextText(TempPath);
        // Errors are listed in the reverse of the order they were supplied.
        ctlErrors.ShowEvents(Errors.Reverse());
        tbiErrors.Header = $"{Strings.Errors} ({cntErrors})";

        this.lblInfo.Text = Strings.ModuleContainsErrors
                            + ContractsUtil.QuantityString(cntErrors, "error")
                            + Strings.Because;
        lblInfo.Image = Global.WarningImageSource;
      }
      else // No errors
      {
        WpfUtil.SetVisibility(false, tbiErrors);
        tabControl.SelectedItem = tbiWarnings;
      }

      if (!Warnings.IsEnumerableNullOrEmpty())
      {
        var cntWarnings = Warnings.Count();

        ctlWarnings.SetProject(Project);
        ctlWarnings.SetContextText(TempPath);
        // Only the first 99 warnings are listed. The header count is formatted against the same
        // cap of 99.
        ctlWarnings.ShowEvents(Warnings.Take(99));
        tbiWarnings.Header = Strings.Warnings + ContractsUtil.FormatNumberWithPlus(cntWarnings, 99) + ")";
        // For example, with 150 warnings, 99 are listed and lblMaxWarnings reports the remaining
        // 51.
        if (cntWarnings > 99)
        {
          lblMaxWarnings.Text = Strings.TooltipsPresentMax1 + (cntWarnings - 99) + Strings.TooltipsPresentMax2;
          WpfUtil.SetVisibility(true, lblMaxWarnings);
        }
        else
        {
          WpfUtil.SetVisibility(false, lblMaxWarnings);
        }


        // Select the appropriate tab
        if (IsWarningsTabSelected)
        {
          tabControl.SelectedItem = tbiWarnings;
        }

        // The warnings message is written only when there are no errors, so an error summary
        // always takes precedence.
        if (!hasErrors)
        {
          string strWarnings = cntWarnings == 1 ? " warning." : " warnings.";
          this.lblInfo.Text = Strings.ViewTheWarningsIndicated +
                              ContractsUtil.QuantityString(cntWarnings, "Warning") + Strings.ViewTheWarningsIndicated2 +
                              strWarnings + Strings.ViewTheWarningsIndicated3;
          lblInfo.Image = ResourceLoader.GetImage(
            Morph.Wpf.Common.Utils.ImagesResources.WarningBullet);
        }
      }
      else // No warnings
      {
        WpfUtil.SetVisibility(false, tbiWarnings);
      }

      // Visibility depends only on IsCalculationError, so any text set above stays hidden
      // otherwise.
      WpfUtil.SetVisibility(IsCalculationError, lblInfo);
    }

    /// <summary>
    /// Whether a click on an error's action or module goes there (false where the dialog is opened from that
    /// action's own container).
    /// </summary>
    public bool ShowNavigate { get; set; } = true;

    /// <summary>
    /// Ignored when ShowNavigate is false. In extensions mode, or while the home screen is shown,
    /// the dialog is hidden first so the target becomes visible. It closes only if NavigateToAction
    /// reports success.
    /// </summary>
    private void ctlRuntimeEvents_NavigateToActionRequest(object sender, ObjectEventArgs<ActionBase> e)
    {
      if (!ShowNavigate)
        return;
      if (Global.WorkArea.ExtensionsMode)
      {
        this.Hide();
      }
      else if (Global.WorkflowAppControl.IsHomeScreenShown)
      {
        this.Hide();
        Global.WorkflowAppControl.HideHomeScreen(true);
      }

      if (Global.WorkArea.NavigateToAction(e.Object))
      {
        Close();
      }
    }

    /// <summary>
    /// Same hiding rules as action navigation, but after selecting the module in the module bar the
    /// dialog always closes.
    /// </summary>
    private void ctlRuntimeEvents_NavigateToModuleRequest(object sender, ObjectEventArgs<Module> e)
    {
      if (!ShowNavigate)
        return;
      if (Global.WorkArea.ExtensionsMode)
      {
        this.Hide();
      }
      else if (Global.WorkflowAppControl.IsHomeScreenShown)
      {
        this.Hide();
        Global.WorkflowAppControl.HideHomeScreen(true);
      }

      Global.WorkflowAppControl.ModuleBar.SelectModule(e.Object);
      Close();
    }

    /// <summary>
    /// The dialog stays open; the tuple's two strings go to OpenProjectInNewInstance unchanged.
    /// </summary>
    private void ctlRuntimeEvents_OpenProjectInNewInstanceRequest(object sender, ObjectEventArgs<Tuple<string, string>> e)
    {
      Global.OpenProjectInNewInstance(e.Object.Item1, e.Object.Item2);
    }

    /// <summary>
    /// The dialog closes before the module is opened.
    /// </summary>
    private void ctlRuntimeEvents_OpenModuleRequest(object sender, ObjectEventArgs<Tuple<string, InputState>> e)
    {
      Close();
      Global.WorkflowAppControl.OpenModule(e.Object.Item1, e.Object.Item2);
    }

    private void btnCopyAll_Click(object sender, RoutedEventArgs e)
    {
      // Copies the list on the tab currently selected. Nothing reaches the clipboard when that
      // text is empty.
      string allItems = (tabControl.SelectedItem == tbiErrors) ? ctlErrors.GetAllText() : ctlWarnings.GetAllText();
      if (!string.IsNullOrEmpty(allItems))
      {
        ClipboardHelper.Copy(allItems, this);
      }
    }

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }




    /// <summary>
    /// Manual sizing stops the window from sizing to its content, so the size restored by
    /// ReadSettings is kept.
    /// </summary>
    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      ResizeMode = ResizeMode.CanResizeWithGrip;
      SizeToContent = SizeToContent.Manual;

      ReadSettings();
    }


    /// <summary>
    ///   Stores form settings prior to closing it
    /// </summary>
    /// <param name="e">Supplied arguments</param>
    protected override void OnClosing(CancelEventArgs e)
    {
      // Location and size are saved before base.OnClosing raises the Closing event.
      SaveSettings();
      base.OnClosing(e);
    }


    private void ReadSettings()
    {
      ConfigurationUtil.ReadWindowLocationAndSize(this,
        Global.Configuration.ErrorsDialogLocationAndSize);
    }

    private void SaveSettings()
    {
      ConfigurationUtil.SaveWindowLocationAndSize(this,
        Global.Configuration.ErrorsDialogLocationAndSize);
    }

    /// <summary>
    /// Builds a Model from the module, collects its errors and warnings, and passes them to the
    /// collection overload.
    /// </summary>
    public static void ShowErrorsDialog(Module module, bool isWarningsTabSelected, bool isCalculationError, Project proj, string tempPath,
                                        string title = null, Window owner = null)
    {
      var model = new Model(module);
      Error[] errors = ModelServices.CollectErrors(model);
      Warning[] warnings = ModelServices.CollectWarnings(model);
      ShowErrorsDialog(errors, warnings, isWarningsTabSelected, isCalculationError, proj, tempPath, title, owner);
    }

    public static void ShowErrorsDialog(IEnumerable<Error> errors, IEnumerable<Warning> warnings, bool isWarningsTabSelected,
                                        bool isCalculationError, Project proj, string tempPath,
                                        string title = null, Window owner = null, bool showNavigate = true)
    {
      // The properties have private setters, so they can only be filled here, before ShowDialog
      // triggers the Loaded handler.
      var frm = new ErrorsDialog
      {
        ShowNavigate = showNavigate,
        Errors = errors,
        Warnings = warnings,
        IsWarningsTabSelected = isWarningsTabSelected,
        IsCalculationError = isCalculationError,
        Project = proj,
        TempPath = tempPath,
        Owner = owner
      };
      // A null or empty title keeps the window's default title.
      if (!string.IsNullOrEmpty(title))
      {
        frm.Title = title;
      }
      frm.ShowDialog();
    }

    /// <summary>
    /// Shows a single error under the CriticalError title with the Errors tab selected. No warnings
    /// are passed.
    /// </summary>
    public static void ShowErrorsDialog(Error error, Project proj, string tempPath, bool isCalculationError = true,
                                        Window owner = null, bool showNavigate = true)
    {
      ShowErrorsDialog(new SingleItemList<Error>(error), null, false, isCalculationError, proj, tempPath, Strings.CriticalError, owner, showNavigate);
    }

  }
}
