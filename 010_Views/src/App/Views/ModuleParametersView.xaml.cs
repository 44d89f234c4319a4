namespace App.Views
{
  using System;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  using Morph.CSContracts;
  using Morph.CSContracts.Parameters;
  using Morph.CSContracts.Util;

  /// <summary>
  /// Interaction logic for ModuleParametersView.xaml
  /// </summary>
  internal sealed partial class ModuleParametersView : UserControl
  {
    /// <summary>
    /// The model module; replaced only by a non-null argument to SetModule, so it keeps the last
    /// module shown.
    /// </summary>
    private Module module;

    /// <summary>
    /// Working copy edited by the GUI; null when the module has no parameters, which disables
    /// apply, unsaved-change checks and display.
    /// </summary>
    private ParameterCollection parameters;

    /// <summary>
    /// Initializes a new instance of the ModuleParametersView class.
    /// </summary>
    public ModuleParametersView()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Sets the single Module that is represented by the current view.
    /// </summary>
    /// <param name="module"></param>
    public void SetModule(Module module)
    {
      // A null module leaves the current module and edited parameters untouched.
      if (module == null)
      {
        return;
      }

      this.module = module;

      if (!CollectionUtil.IsListNullOrEmpty(this.module.Parameters))
      {
        // Editors work on a clone so the module stays unchanged until ApplyChanges, and
        // HasUnsavedChanges can compare the two.
        this.parameters = this.module.Parameters.Clone();
      }
      else
      {
        this.parameters = null;
      }

      // Visibility first, then editors, then buttons, then size: the resize measures the freshly
      // built editors and visible panels.
      this.SetViewVisibility();
      this.DisplayParameters();
      this.RefreshApplyCancelUI();
      this.ResizeContent();
    }

    /// <summary>
    /// Applies the changes to parameters in the GUI to the model module.
    /// </summary>
    /// <returns>
    /// False if errors ocurred; otherwise true.
    /// </returns>
    public bool ApplyChanges()
    {
      // Nothing to apply counts as success, so callers can proceed.
      if (this.module == null || this.parameters == null)
      {
        return true;
      }

      // The module is left unchanged if any editor fails validation.
      if (!this.ValidateEditors())
      {
        return false;
      }

      return ModuleParameterService.Apply(this.module, this.parameters);
    }

    /// <summary>
    /// Discards the changes in the GUI by loading the module again.
    /// </summary>
    /// <param name="reload"></param>
    public void ReloadModule(bool reload)
    {
      if (reload)
      {
        this.SetModule(this.module);
      }
    }

    /// <summary>
    /// Indicates whether the parameters in the GUI differ from the parameters of the module.
    /// </summary>
    /// <returns></returns>
    public bool HasUnsavedChanges()
    {
      // Compares element by element in order; a reordered collection counts as changed.
      return this.module != null
        && this.parameters != null
        && !this.parameters.SequenceEqual(this.module.Parameters, new ParameterComparer(false));
    }

    private void OnViewLoaded(object sender, RoutedEventArgs e)
    {
      if (WpfUtil.IsDesignMode())
      {
        return;
      }

      // Paired with the removals in OnViewUnloaded; Loaded can fire again after Unloaded, so
      // handlers must not outlive the view.
      ModuleParameterService.AddChangedHandler(this.OnModuleChanged);
      ModuleChangeNotifier.Subscribe(this.OnModuleChanged);

      // The handler is detached while restoring the saved mode so that restoring does not write
      // the setting back or rebuild the editors early.
      this.ModeSelector.SelectionChanged -= this.OnParametersModeChanged;
      this.SetParametersMode(AppServices.GetSettings().OverviewParametersMode);
      this.ModeSelector.SelectionChanged += this.OnParametersModeChanged;

      // Rebuilds from the last module, since a module set before loading was displayed in the mode
      // not yet restored.
      this.SetModule(this.module);
    }

    private void OnViewUnloaded(object sender, RoutedEventArgs e)
    {
      ModuleParameterService.RemoveChangedHandler(this.OnModuleChanged);
      ModuleChangeNotifier.Unsubscribe(this.OnModuleChanged);
    }

    private void OnViewSizeChanged(object sender, SizeChangedEventArgs e)
    {
      this.ResizeContent();
    }

    private void OnModuleChanged(object sender, EventArgs e)
    {
      // Any module change discards unapplied edits, because SetModule clones the parameters again.
      this.SetModule(this.module);
    }

    private void ResizeContent()
    {
      // Skipped before the control has a height, when the available space would be computed from
      // zero.
      if (this.ActualHeight > 0)
      {
        // calculates a desired height for the parameters based on the desired size of the parameters panel
        // and subtracts this, the heights of the highlights and the available height from the desired height of this control
        // and the actual height of this control
        // this results in a height that is as big as possible for showing the parameters
        this.MaximizeScrollViewerHeight();
      }
    }

    /// <summary>
    /// Calculates a desired height for the parameters based on the desired size of the parameters panel 
    /// and subtracts this, the heights of the highlights and the available height from the desired height of this control 
    /// and the actual height of this control
    /// this results in a height that is as big as possible for showing the parameters
    /// </summary>
    private void MaximizeScrollViewerHeight()
    {
      // UpdateLayout is needed so DesiredSize reflects the editors just added.
      FrameworkElement parameters = (FrameworkElement)this.ParametersScroller.Content;
      parameters.UpdateLayout();

      // Space left after the mode selector, header actions and footer; for example 500 - 30 - 40 -
      // 50 = 380.
      double scrollViewerHeight = this.ActualHeight - WpfUtil.ActualHeightWithMargins(this.ModeSelector) - WpfUtil.ActualHeightWithMargins(this.HeaderActions) - WpfUtil.ActualHeightWithMargins(this.FooterPanel);
      // Two extra pixels over the content height; with content 200 the scroller gets 202, with
      // content 600 it is capped at 380.
      double abstractScollViewerHeight = parameters.DesiredSize.Height + 2;

      if (scrollViewerHeight < 0)
      {
        scrollViewerHeight = 0;
      }

      if (abstractScollViewerHeight > scrollViewerHeight)
      {
        abstractScollViewerHeight = scrollViewerHeight;
      }

      this.ParametersScroller.Height = abstractScollViewerHeight;
    }

    private void DisplayParameters()
    {
      // remove existing parameters
      foreach (var parameter in this.ParameterPanel.Children.OfType<ParameterEditorBase>())
      {
        // Handlers are detached before Clear so removed editors no longer call back into this
        // view.
        parameter.ApplyParameterChanges -= this.OnApplyParemeterChanges;
        parameter.KeyDown -= this.OnKeyDown;
      }

      foreach (CalculatedParameterEditor calculated in this.ParameterPanel.Children.OfType<CalculatedParameterEditor>())
      {
        calculated.ApplyParameterChanges -= this.OnApplyParemeterChanges;
      }

      this.ParameterPanel.Children.Clear();


      // refresh UI
      if (this.parameters == null)
      {
        return;
      }

      // Editors of constant parameters receive only the non-calculated parameters.
      var externalParameters = this.parameters.ExceptCalculated();

      // calculated parameters
      foreach (var param in this.parameters)
      {
        if (param.IsCalculated && this.AreCalculatedParametersShown())
        {
          var panelCalculatedVariables = new CalculatedParameterEditor();
          // A calculated editor gets the names of all parameters, constant and calculated.
          panelCalculatedVariables.InitializeByNameCollection(this.parameters.Names);
          panelCalculatedVariables.Margin = new Thickness(10, 5, 10, 10);

          // Added to the panel before InitializeByParameterType, as for constant editors.
          this.ParameterPanel.Children.Add(panelCalculatedVariables);

          panelCalculatedVariables.InitializeByParameterType(param);
          
          panelCalculatedVariables.ApplyParameterChanges += this.OnApplyParemeterChanges;
        }
        else if(!param.IsCalculated && this.AreExternalParametersShown())
        {
          ParameterEditorBase view = CreateEditor(param, externalParameters);
          view.RootFilePath = AppServices.GetCurrentProject()?.FilePath;
          view.Margin = new Thickness(10, 5, 10, 10);
          view.KeyDown += this.OnKeyDown;

          this.ParameterPanel.Children.Add(view);

          view.InitializeByParameterType(param);
          view.ApplyParameterChanges += this.OnApplyParemeterChanges;
        }
      }
    }

    /// <summary>
    /// Evaluates the parameters in the GUI against a copy of the module
    /// and refreshes the controls that represent calculated parameters.
    /// </summary>
    private void EvaluateParameters()
    {
      try
      {
        // Evaluation runs on a clone carrying the edited parameters, so the model module is not
        // evaluated with unapplied values.
        Module clone = this.module.Clone();
        clone.Parameters = this.parameters;

        Morph.Engine.Parameters.EvaluateInModule(clone);

        foreach (var calculated in this.ParameterPanel.Children.OfType<CalculatedParameterEditor>())
        {
          // Calculated editors reread their values after evaluation.
          calculated.Initialize();
        }
      }
      catch (Exception ex)
      {
        // Evaluation failures are reported, not thrown, so editing can continue.
        AppServices.ShowError(ex, null);
      }
    }

    private void RefreshApplyCancelUI()
    {
      this.UpdateApplyCancelUI(this.HasUnsavedChanges());
    }

    private void SetViewVisibility()
    {
      bool hasParameters = !CollectionUtil.IsListNullOrEmpty(this.parameters);
      // Both are false when there are no parameters, which shows the summary text instead of the
      // scroller.
      bool hasExternalParameters = hasParameters && this.parameters.HasConstant();
      bool hasCalculatedParameters = hasParameters && this.parameters.HasCalculated();

      switch (this.GetParametersMode())
      {
        case ParameterDisplayMode.All:
          // The localized format string takes the module type name as its first argument.
          this.SummaryText.Text = string.Format(this.Localize("tableParameters"), this.module?.TypeName);
          WpfUtil.SetVisibility(hasParameters, this.ParametersScroller, this.FooterPanel);
          WpfUtil.SetVisibility(!hasParameters, this.SummaryText);
          break;

        case ParameterDisplayMode.Constant:
          this.SummaryText.Text = string.Format(this.Localize("tableExternalParameters"), this.module?.TypeName);
          WpfUtil.SetVisibility(hasExternalParameters, this.ParametersScroller, this.FooterPanel);
          WpfUtil.SetVisibility(!hasExternalParameters, this.SummaryText);
          break;

        case ParameterDisplayMode.Calculated:
          this.SummaryText.Text = string.Format(this.Localize("tableCalculatedParameters"), this.module?.TypeName);
          WpfUtil.SetVisibility(hasCalculatedParameters, this.ParametersScroller, this.FooterPanel);
          WpfUtil.SetVisibility(!hasCalculatedParameters, this.SummaryText);
          break;
      }
    }

    private void UpdateApplyCancelUI(bool isCommandVisible)
    {
      this.ApplyButton.IsEnabled = isCommandVisible;
      this.CancelButton.IsEnabled = isCommandVisible;
    }

    private bool ValidateEditors()
    {
      foreach (var editor in this.ParameterPanel.Children.OfType<ParameterEditorBase>())
      {
        // Stops at the first invalid editor; later editors are not validated.
        if (!editor.Validate(null))
        {
          return false;
        }
      }

      return true;
    }

    #region EVENT HANDLER
    /// <summary>
    /// Raised when a key is pressed, subscribed to the control representing a module's parameters.
    /// Executes the command when Return is pressed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == System.Windows.Input.Key.Return)
      {
        // The result is ignored; a failed validation leaves the edits in place.
        this.ApplyChanges();
      }
    }

    /// <summary>
    /// Raised when the controls that represent parameters indicate changes are present.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnApplyParemeterChanges(object sender, EventArgs e)
    {
      this.EvaluateParameters();
      this.RefreshApplyCancelUI();
    }

    private void OnButtonOKClick(object sender, RoutedEventArgs e)
    {
      this.ApplyChanges();
    }

    private void OnButtonCancelClick(object sender, RoutedEventArgs e)
    {
      this.ReloadModule(true);
    }

    private void OnEditParametersClick(object sender, RoutedEventArgs e)
    {
      ProjectPanelBase panel = this.FindParentPanel();
      if (panel != null)
      {
        // A false answer cancels; null, or no parent panel, still proceeds to edit.
        bool? confirmed = panel.TryConfirm(true);
        if (confirmed == false)
        {
          return;
        }
      }

      ModuleParameterService.EditParameters();
    }

    private void OnParametersModeChanged(object sender, EventArgs e)
    {
      // The chosen mode is stored so the next load restores it.
      AppServices.GetSettings().OverviewParametersMode = this.GetParametersMode();
      this.SetViewVisibility();
      this.DisplayParameters();
      this.RefreshApplyCancelUI();
      this.ResizeContent();
    }
    #endregion

    #region UTILITY METHODS
    private ProjectPanelBase FindParentPanel()
    {
      return WpfUtil.FindParentByType<ProjectPanelBase>(this);
    }

    private ParameterDisplayMode GetParametersMode()
    {
      // The checked radio button value is cast directly to the enum, so button values must match
      // ParameterDisplayMode values.
      return (ParameterDisplayMode)this.ModeSelector.GetCheckedRadioButtonValue();
    }

    private void SetParametersMode(ParameterDisplayMode mode)
    {
      this.ModeSelector.CheckRadioButtonByValue((int)mode);
    }

    private bool AreExternalParametersShown()
    {
      return HelperUtil.IsOneOf(this.GetParametersMode(), ParameterDisplayMode.All, ParameterDisplayMode.Constant);
    }

    private bool AreCalculatedParametersShown()
    {
      return HelperUtil.IsOneOf(this.GetParametersMode(), ParameterDisplayMode.All, ParameterDisplayMode.Calculated);
    }

    /// <summary>
    /// Creates an appropriate ParameterEditorBase control for the given parameter.
    /// </summary>
    /// <returns>
    /// An editor control depending on the given parameter's type.
    /// If the given parameter's type is unknown or invalid, a text editor is returned.
    /// </returns>
    public static ParameterEditorBase CreateEditor(ParameterBase param, ParameterCollection existingParameters)
    {
      ParameterEditorBase view;

      if (param is TextParameter)
      {
        view = new TextParameterEditor();
      }
      else if (param is FilePathParameter)
      {
        view = new FilePathParameterEditor();
      }
      else if (param is FolderPathParameter)
      {
        view = new FolderPathParameterEditor();
      }
      else if (param is DateParameter)
      {
        view = new DateParameterEditor();
      }
      else if (param is CheckBoxParameter)
      {
        view = new CheckBoxParameterEditor();
      }
      else if (param is FixedListParameter)
      {
        view = new FixedListParameterEditor();
      }
      else if (param is MultipleChoiceParameter)
      {
        view = new MultipleChoiceParameterEditor();
      }
      else
      {
        // Unknown types and null fall back to a text editor; the label is set only for a non-null
        // parameter.
        view = new TextParameterEditor();
      }

      view.Initialize(existingParameters);
      if (param != null)
      {
        view.Label = param.Name;
      }
      return view;
    }
    
    /// <summary>
    /// Localizes a string.
    /// </summary>
    /// <param name="text">
    /// The text that is the key for looking up the translation.
    /// </param>
    /// <returns>
    /// The localized string.
    /// </returns>
    protected string Localize(string text)
    {
      // A missing translation yields an empty string, so string.Format in SetViewVisibility
      // receives no null format.
      return Morph.CSContracts.Localization.Localizer.Localize(this, text) ?? string.Empty;
    }
    #endregion
  }
}
