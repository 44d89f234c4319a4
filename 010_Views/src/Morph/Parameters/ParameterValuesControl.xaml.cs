/*
 * Shows the parameters of one module as editable controls and writes them back to that module only
 * when the user applies. Refresh works on a clone of the module's parameter list, so every edit
 * stays local until Apply hands the edited collection to the ModelParameterUpdater singleton. The
 * same singleton's change notification triggers Refresh, which also discards any pending edits.
 * The tsMode selector picks between all, constant-only and calculated-only views. Each switch
 * rebuilds the editor panel from the same local copy, so edits survive a mode change.
 */
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Localization;
using Morph.Engine;
using Morph.Controls;
using Morph.Configuration;
using Views;

namespace Morph.Parameters
{
    /// <summary>
    /// This control allows the user to enter values for the parameters of a module.
    /// </summary>
    internal partial class ParameterValuesControl : UserControl
    {
       /// <summary>
       /// Module last passed to Refresh; it is the reference that HasPropertyChanges compares
       /// against and that Apply writes into.
       /// </summary>
       private Module _module;
       /// <summary>
       /// Local clone of _module.Parameters that the editors change; null when the module has no
       /// parameters.
       /// </summary>
       private ParameterCollection _parameters;

       #region Initialization

       public ParameterValuesControl()
       {
          InitializeComponent();
          // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
          tsMode.AddItems(System.Enum.GetNames(typeof(ParameterDisplayMode)));
       }

       private void control_Loaded(object sender, RoutedEventArgs e)
       {
          UseLayoutRounding = false;

          if (WpfUtil.IsDesignMode())
             return;

          // Paired with the removal in control_Unloaded, so the control only listens for parameter
          // changes while it is loaded.
          ModelParameterUpdater.GetInstance().AddChangeHandler(new EventHandler(parameters_Changed));
                 
          //load mode, but first detach the selection changed handler from tsMode
          tsMode.SelectionChanged -= tsMode_SelectedIndexChanged;
          // Setting Mode moves tsMode's selection. With the handler detached, the saved category
          // is not written back to configuration and the controls are not rebuilt twice, since
          // Refresh below does that once.
          Mode = Global.Configuration.WorkflowEditorConfiguration.PropertiesCategory;
          tsMode.SelectionChanged += tsMode_SelectedIndexChanged;

          Refresh(_module);
       }

       private void control_Unloaded(object sender, RoutedEventArgs e)
       {
          // Undoes the subscription made in control_Loaded.
          ModelParameterUpdater.GetInstance().RemoveChangeHandler(new EventHandler(parameters_Changed));
       }

       private void control_SizeChanged(object sender, SizeChangedEventArgs e)
       {
          Resize();
       }

       private void parameters_Changed(object sender, EventArgs e)
       {
          // Reloading from _module also clones its parameters again, so unapplied edits are
          // dropped when any change notification arrives.
          Refresh(_module);
       }

       #endregion Initialization

       #region Control layout

       /// <summary>
       /// Sizes the scroll viewer to its content but never past the space left by the mode
       /// selector, manage button and command grid. Example: 400 high with those taking 30, 30 and
       /// 40 leaves 300; content desiring 100 gets 102, content desiring 500 is clamped to 300.
       /// </summary>
       private void Resize()
       {
          if (this.ActualHeight > 0)
          {
             UIElement child = (UIElement)scrollViewer.Content;
             // Updating the layout first makes DesiredSize reflect controls that were just added
             // to the panel.
             child.UpdateLayout();
             
             double availableHeight = this.ActualHeight - WpfUtil.ActualHeightWithMargins(tsMode) - WpfUtil.ActualHeightWithMargins(btnManage)
                                                        - WpfUtil.ActualHeightWithMargins(gridCommands);
             double desiredHeight = child.DesiredSize.Height + 2;

             // Keeps the height from going negative when the fixed parts take more than the
             // control's own height.
             if (availableHeight < 0) availableHeight = 0;
             if (desiredHeight > availableHeight) desiredHeight = availableHeight;                                                        

             scrollViewer.Height = desiredHeight;
          }
       }

       /// <summary>
       /// Rebuilds the editor panel from _parameters, creating editors only for the kinds the
       /// current Mode allows.
       /// </summary>
       private void LoadParameterControls()
       {
          // Old editors are detached before the panel is cleared, so editors that have been thrown
          // away no longer call the value-changed handlers.
          foreach (ParameterEditorBase2 ctlParameterValue in pnlParameters.Children.OfType<ParameterEditorBase2>())
          {
             ctlParameterValue.RemoveChangedHandler(ctlValue_ValueChanged);
             ctlParameterValue.KeyDown -= ctlValue_KeyDown;
          }

          foreach (CalculatedParameterValueControl ctlCalculatedValue in pnlParameters.Children.OfType<CalculatedParameterValueControl>())
          {
             ctlCalculatedValue.RemoveChangedHandler(ctlCalculated_ValueChanged);            
          }

          pnlParameters.Children.Clear();
          
          // An empty panel is left when the module has no parameters.
          if (_parameters == null)
             return;

          //create new controls for each parameter
          ParameterCollection calculatedDependentParameters = _parameters.ExceptCalculated();          

          foreach (ParameterBase parameter in _parameters)
          {
             if (parameter.IsCalculated && ShouldShowCalculatedParameters)
             {
                CalculatedParameterValueControl control = new()
                {
                   ParameterNames = _parameters.Names,
                   Margin = new Thickness(10, 5, 10, 10)
                };
                
                pnlParameters.Children.Add(control);

                control.Parameter = parameter;
                control.AddChangedHandler(new EventHandler(ctlCalculated_ValueChanged));
             }
             else if (!parameter.IsCalculated && ShouldShowConstantParameters)
             {                
                // Each constant editor receives the collection returned by ExceptCalculated
                // through SetAllParameters in CreateForParameter.
                ParameterEditorBase2 control = CreateForParameter(parameter, calculatedDependentParameters);
                control.OnHeaderChanged(Global.Project?.FilePath);
                control.Margin = new Thickness(10, 5, 10, 10);
                // Only constant editors get the Enter-to-apply key handler; calculated controls do
                // not.
                control.KeyDown += ctlValue_KeyDown;

                pnlParameters.Children.Add(control);

                control.Parameter = parameter;
                control.AddChangedHandler(new EventHandler(ctlValue_ValueChanged));             }
          }
       }

       /// <summary>
       /// Evaluates the edited parameters in a clone of the module and then asks each calculated
       /// control to show its evaluated value.
       /// </summary>
       private void UpdateCalculatedParameters()
       {
          try
          {
             //evaluate parameters
             Module module = _module.Clone();
             // The assignment goes to the clone, so _module.Parameters still refers to the stored
             // collection that HasPropertyChanges compares with.
             module.Parameters = _parameters;
             Morph.Engine.Parameters.EvaluateInModule(module);
             
             foreach (CalculatedParameterValueControl ctlParameterValue in pnlParameters.Children.OfType<CalculatedParameterValueControl>())
             {
                ctlParameterValue.ShowEvaluatedValue();
             }
          }
          catch (Exception ex)
          {
             // Evaluation errors are passed to the global handler instead of escaping from the
             // value-changed event.
             Global.HandleException(ex);
          }
       }

       private void HandlePropertyChanged()
       {
          SetAvailabilityOfCommands(this.HasPropertyChanges);          
       }

       private void SetVisibilityOfControls()
       {
          // The && short-circuits keep HasConstant and HasCalculated from being called on a null
          // collection.
          bool hasParameters = !CollectionUtil.IsListNullOrEmpty(_parameters);
          bool hasConstant = hasParameters && _parameters.HasConstant();
          bool hasCalculated = hasParameters && _parameters.HasCalculated();

          // In each mode, either the scroll viewer with its commands or the localized "no
          // parameters" text is shown, never both.
          switch (Mode)
          {
             case ParameterDisplayMode.All:
                tbNoParameters.Text = string.Format(Localizer.Localize("ModuleTypeHasNoParameters"), _module?.TypeName);
                WpfUtil.SetVisibility(hasParameters, scrollViewer, gridCommands);
                WpfUtil.SetVisibility(!hasParameters, tbNoParameters);
                break;
             case ParameterDisplayMode.Constant:
                tbNoParameters.Text = string.Format(Localizer.Localize("ModuleTypeHasNoConstantParameters"), _module?.TypeName);
                WpfUtil.SetVisibility(hasConstant, scrollViewer, gridCommands); WpfUtil.SetVisibility(!hasConstant, tbNoParameters);
                break;
             case ParameterDisplayMode.Calculated:
                tbNoParameters.Text = string.Format(Localizer.Localize("ModuleTypeHasNoCalculatedParameters"), _module?.TypeName);
                WpfUtil.SetVisibility(hasCalculated, scrollViewer, gridCommands);
                WpfUtil.SetVisibility(!hasCalculated, tbNoParameters);
                break;
          }
       }
       
       /// <summary>
       /// Apply is enabled or disabled, while Revert is shown or hidden.
       /// </summary>
       private void SetAvailabilityOfCommands(bool enableApplyRevert)
       {
          WpfUtil.EnableControls(enableApplyRevert, btnApply);
          WpfUtil.SetVisibility(enableApplyRevert, btnRevert);
       }

       #endregion Control layout

       #region Properties & methods

       public void Refresh(Module module)
       {
          // A null module is ignored, and the previous module and edits are kept.
          if (module == null)
             return;

          _module = module;
          // Cloning keeps edits away from the module until Apply; an empty list is stored as null,
          // which LoadParameterControls treats as nothing to show and Apply treats as nothing to
          // do.
          _parameters = !CollectionUtil.IsListNullOrEmpty(_module.Parameters) ? _module.Parameters.Clone() : null;

          SetVisibilityOfControls();
          LoadParameterControls();
          HandlePropertyChanged();
          // Resize runs last because it measures the controls just loaded.
          Resize();
       }

       public bool? Apply()
       { 
          // With nothing to apply, this reports success (true) without calling the updater.
          if (_module == null || _parameters == null)
             return true;

          return ModelParameterUpdater.GetInstance().ApplyParametersToModule(_module, _parameters);
       }

       public void Revert(bool showProperties = true)
       {
          // Passing false leaves the edits untouched; the default reloads from _module and drops
          // them.
          if (showProperties)
             Refresh(_module);
       }

       /// <summary>
       /// Compares element by element in order, using ParameterComparer; it is false whenever there
       /// is no module or no local copy.
       /// </summary>
       public bool HasPropertyChanges => _module != null && _parameters != null
                                         && !_parameters.SequenceEqual(_module.Parameters, new ParameterComparer(false));

       #endregion Properties & methods

       #region Events       

       private void ctlValue_KeyDown(object sender, KeyEventArgs e)
       {
          if (e.Key == Key.Enter)
          {
             Apply();
          }
       }

       private void ctlValue_ValueChanged(object sender, EventArgs e)
       {
          UpdateCalculatedParameters();
          HandlePropertyChanged();
       }

       private void ctlCalculated_ValueChanged(object sender, EventArgs e)
       {
          UpdateCalculatedParameters();
          HandlePropertyChanged();
       }

       private void btnApply_Click(object sender, RoutedEventArgs e)
       {
          Apply();
       }

       private void btnRevert_Click(object sender, RoutedEventArgs e)
       {
          Revert();
       }

       private void btnManage_Click(object sender, RoutedEventArgs e)
       {          
          global::Views.SidebarHost sidebar = this.SidebarControl;

          if (sidebar != null)
          {
             bool? allowSelectionChange = sidebar.AllowSelectionChange(true);
             // Only an explicit false from the sidebar cancels; null or true lets the dialog open,
             // as does having no sidebar.
             if (allowSelectionChange == false && allowSelectionChange.HasValue) return;
          }

          ParametersDialog.ShowParametersDialog(null);
       }

       /// <summary>
       /// Saves the chosen mode to configuration, then redoes Refresh's steps without cloning
       /// again, so unapplied edits carry over to the new view.
       /// </summary>
       private void tsMode_SelectedIndexChanged(object sender, EventArgs e)
       {
          Global.Configuration.WorkflowEditorConfiguration.PropertiesCategory = this.Mode;
          SetVisibilityOfControls();
          LoadParameterControls();
          HandlePropertyChanged();
          Resize();
       }

       #endregion Events       

       #region Helper properties & methods

       private global::Views.SidebarHost SidebarControl => WpfUtil.FindParentByType<global::Views.SidebarHost>(this);

       private ParameterDisplayMode Mode
       {
          get
          {
             // Relies on tsMode's items following the enum order, as loaded in the constructor.
             return (ParameterDisplayMode)tsMode.SelectedIndex;
          }
          set
          {
             tsMode.SelectedIndex = (int)value;
          }
       }

       private bool ShouldShowConstantParameters => HelperUtil.IsOneOf(Mode, ParameterDisplayMode.All, ParameterDisplayMode.Constant);
       private bool ShouldShowCalculatedParameters => HelperUtil.IsOneOf(Mode, ParameterDisplayMode.All, ParameterDisplayMode.Calculated);

       /// <summary>
       /// Picks an editor by testing the parameter's type from top to bottom, taking the first
       /// match. Unmatched types and a null parameter get a TextParameterEditor2.
       /// </summary>
       public static ParameterEditorBase2 CreateForParameter(ParameterBase parameter, ParameterCollection parameters)
       {
          ParameterEditorBase2 ctlParameterValue;

          if (parameter is TextParameter)
             ctlParameterValue = new TextParameterEditor2();
          else if (parameter is FilePathParameter)
             ctlParameterValue = new global::TextParameterEditor();
          else if (parameter is FolderPathParameter)
             ctlParameterValue = new ParameterTextBoxControl();
          else if (parameter is DateParameter)
             ctlParameterValue = new DateParameterEditor();
          else if (parameter is CheckBoxParameter)
             ctlParameterValue = new CheckBoxParameterEditor();
          else if (parameter is FixedListParameter)
             ctlParameterValue = new FixedListParameterValueControl();
          else if (parameter is MultipleChoiceParameter)
             ctlParameterValue = new MultipleChoiceParameterValueControl();
          else if (parameter is FileUploadsParameter)
             ctlParameterValue = new FileUploadsEditor();
          else if (parameter is ColumnSelectorParameter)
             ctlParameterValue = new ColumnSelectorEditor(null);
          else
             ctlParameterValue = new TextParameterEditor2();

          ctlParameterValue.SetAllParameters(parameters);
          // A null parameter still gets an editor and the full parameter list, but no hint.
          if (parameter != null)
          {
             ctlParameterValue.SetHint(parameter.Name);
          }

          return ctlParameterValue;
       }

       #endregion Helper properties & methods
    }
}
