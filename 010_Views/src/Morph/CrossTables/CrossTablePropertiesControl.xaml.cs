/*
 * Property page for a cross table that fills a source-table combo box and a core-properties
 * control from the cross table. It finds pending edits by comparing the controls' current values
 * with the cross table, and enables Apply and Revert only while edits exist. Apply validates,
 * writes the edits back, marks the owning action edited, records an undo operation and refreshes
 * the views, optionally starting an automatic run. The _isShowingProperties flag and the disabled
 * change notifier keep the page from reacting to its own updates while ShowProperties refills the
 * controls. Leaving the page goes through AllowSelectionChange, which asks the user to apply or
 * revert when edits are pending.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AnalysisPanel;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;

namespace Morph.CrossTables
{
  partial class CrossTablePropertiesControl: ChartPropertiesPageBase
  {
    /// <summary>
    /// True only while ShowProperties is filling the controls; the change handlers check it and
    /// ignore the events this causes.
    /// </summary>
    private bool _isShowingProperties;
    private PropertyChangeNotifier _propertyChangedHandler; 

    public CrossTablePropertiesControl(CrossTableControl crossTableControl)
    {
      InitializeComponent();

      // Must be set before InitializeHeader, which reads CrossTable through this control.
      CrossTableControl = crossTableControl;

      ctlCoreProperties.CustomColors = Global.Configuration.CustomColors;
      ctlCoreProperties.ColorGradientDialogLocation = Global.Configuration.ColorGradientDialogLocation;
      
      InitializeHeader();

      // Created last, so nothing the constructor does to the core control can reach
      // HandleCorePropertyChanged.
      _propertyChangedHandler = new PropertyChangeNotifier(new CrossTableCorePropertiesControl[] { ctlCoreProperties }, HandleCorePropertyChanged);
    }

    public CrossTableControl CrossTableControl { get; private set; }
    public CrossTable CrossTable => CrossTableControl?.GetCrossTable();

    private void control_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      Resize();
    }


    private void InitializeHeader()
    {
      imgImage.Source = ActionImages.GetCrossTableImageSource(CrossTable.Action);
      tbMiniHelp.Text = ActionImages.GetCrossTableDescription(CrossTable.Action);
      UpdateTitle();
    }


    public void UpdateTitle()
    {
      tbTitle.Text = "Cross table: " + CrossTable.Name;
    }


    public void Resize()
    {
      try
      {
        if (this.ActualHeight > 0)
        {
          if (!(scrollViewer.Content is FrameworkElement element))
          {
            return;
          }

          element.UpdateLayout();
          // Available height is what remains after the title, note, back button and command panel;
          // the scroll viewer gets the content's desired height plus 2, clamped to between 0 and
          // that height. Example: 600 minus 200 leaves 400; content wanting 300 gets 302, content
          // wanting 500 gets 400.
          double height = this.ActualHeight - gridTitle.ActualHeightWithMargins() - ctlNote.ActualHeightWithMargins() - btnBack.ActualHeightWithMargins() - pnlCommands.ActualHeightWithMargins();
          double desiredHeight = element.DesiredSize.Height + 2;

          if (height < 0)
          {
            height = 0;
          }

          if (desiredHeight > height)
          {
            desiredHeight = height;
          }

          scrollViewer.Height = desiredHeight;
        }
      }
      catch (Exception e)
      {
        Loggers.Ui.Error(e, "An error occurred while trying to resize crosstable properties control.");
      }
    }


    public override void Refresh()
    {
      ShowProperties();
      ctlNote.Note = CrossTable.Note;
    }


    public void ShowProperties()
    {
      _isShowingProperties = true;
      _propertyChangedHandler?.Disable();

      lblPrevalidation.Text = "First import a dataset to input of the " + Action.TypeName + " action, before setting up a cross table.";
      WpfUtil.SetVisibility(Action.Tables.Count == 0, lblPrevalidation);

      // When the cross table has a source table name that does not resolve to a table object, the
      // combo box is initialized with the name instead of a table.
      if (!String.IsNullOrEmpty(CrossTable.SourceTableName) && CrossTable.SourceTable == null)
      {
        cboSourceTable.Initialize(Action.Tables, CrossTable.SourceTableName, null, true, null);
      }
      else
      {
        cboSourceTable.Initialize(Action.Tables, CrossTable.SourceTable, null, null);
      }

      // The core control is bound to the cross table's core settings and the action's first input.
      ctlCoreProperties.Initialize(CrossTable.Core, CrossTable.Action.FirstInput);

      _isShowingProperties = false;
      // Re-enabled before recomputing the command state, so later edits update Apply and Revert
      // again.
      _propertyChangedHandler?.Enable();
      SetAvailabilityOfCommands();
    }


    public void SelectTabByLegendTag(Legend tag)
    {
      ctlCoreProperties.SelectTabByLegendTag(tag);
    }

    private void btnBack_Click(object sender, RoutedEventArgs e)
    {
      GoBack();
    }


    private void btnApply_Click(object sender, RoutedEventArgs e)
    {
      Apply();
    }


    private void btnRevert_Click(object sender, RoutedEventArgs e)
    {
      Revert();
    }


    private void ctlNote_NoteChanged(object sender, ValueChangingEventArgs e)
    {
      // The undo operation reads the old note before the next line overwrites it, so these two
      // lines must stay in this order.
      ActionHistory2.AddOperation(new NoteChangeAction(CrossTable, CrossTable.Note, ctlNote.Note));
      CrossTable.Note = ctlNote.Note;
    }


    private void cboSourceTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (!_isShowingProperties)
      {
        SetAvailabilityOfCommands();
        if (this.SourceTable != null && SourceTable.LastAction != null)
        {
          // The core control's dataset follows the first output of the chosen table's LastAction;
          // with no table or no last action, the previous dataset is kept.
          ctlCoreProperties.MetaDataset = SourceTable.LastAction.FirstOutput;
        }

        ctlCoreProperties.ShowProperties();
      }
    }


    private void HandleCorePropertyChanged(EventArgs e)
    {
      if (!_isShowingProperties)
      {
        SetAvailabilityOfCommands();
      }
    }


    private void GoBack()
    {
      if (!DisableOverview)
      {
        // AllowSelectionChange returns null when nothing is pending and the dialog's answer
        // otherwise; only an explicit false keeps the page, so null and true both return to the
        // overview.
        bool? doGoBack = ParentControl.AllowSelectionChange(false);
        if (!(!doGoBack.GetValueOrDefault() & doGoBack.HasValue))
          ParentControl.ShowOverview();
      }
    }


    private void SetAvailabilityOfCommands()
    {
      var changes = GetPropertyChanges();
      
      btnApply.IsEnabled = changes.HasChanges;
      btnRevert.IsEnabled = changes.HasChanges;
    }


    private PropertyChangeList GetPropertyChanges()
    {
      // Built fresh on each call from the controls' current values, so it reflects unapplied
      // edits; SourceTable here is the combo box selection, compared with the cross table's own
      // value.
      var changes = new PropertyChangeList(CrossTable);

      if (SourceTable != CrossTable.SourceTable)
      {
        changes.AddChangedProperty("SourceTable", CrossTable.SourceTable, SourceTable);
      }

      ctlCoreProperties.GetPropertyChanges(changes);

      return changes;
    }


    public bool Validate()
    {
      if (!cboSourceTable.Validate("source table", null))
      {
        return false;
      }

      if (!ctlCoreProperties.Validate())
      {
        return false;
      }

      return true;
    }


    public override bool Apply()
    {
      // Returns false only when validation fails; with nothing changed it returns true without
      // touching the cross table or the undo history.
      if (!Validate())
      {
        return false;
      }

      PropertyChangeList changes = GetPropertyChanges();

      if (!changes.HasChanges)
      {
        return true;
      }

      // The change list was built before these writes, so for the source table it still holds the
      // old value for the undo entry.
      CrossTable.SourceTable = this.SourceTable;
      ctlCoreProperties.Apply();

      CrossTable.Action.IsEdited = true;
      CrossTable.Invalidate();

      Loggers.App.Debug("Editing cross table '" + CrossTable.Name + "' of action '" + CrossTable.Module.DisplayName + "'. Changed properties: " + StringUtil.JoinStringList(changes.ChangedPropertyNames));
      ActionHistory2.AddOperation(new ActionRequest(changes, CrossTable));
      
      CrossTableControl.Refresh();
      ActionOverview.CreateConnectors();

      if (Action.AutoRun)
      {
        AutoRunService.RunWorkspace();
      }

      // The controls now match the cross table, so this recomputes Apply and Revert from the
      // applied state.
      SetAvailabilityOfCommands();
      return true;
    }


    public override void Revert(bool showProperties = true)
    {
      // With showProperties false, only the button state is recomputed and the controls keep their
      // edited values.
      if (showProperties)
      {
        ctlCoreProperties.Revert();
        ShowProperties();
      }

      SetAvailabilityOfCommands();
    }


    public override bool? AllowSelectionChange(bool showPropertiesOnRevert)
    {
      if (GetPropertyChanges().HasChanges)
      {
        return ApplyRevertDialog.ShowApplyRevertDialog(this, showPropertiesOnRevert);
      }

      return null;
    }


    public override void SwitchToAnalysisMode()
    {
      // Both mode switches only refresh the back button, whose visibility follows
      // ActionOverview.AnalysisMode.
      SetVisibilityOfBackButton();
    }


    public override void SwitchFromAnalysisMode()
    {
      SetVisibilityOfBackButton();
    }


    public override void Dispose()
    {
      ctlCoreProperties.Dispose();
    }


    private void SetVisibilityOfBackButton()
    {
      WpfUtil.SetVisibility(!DisableOverview, btnBack);
    }


    private Table SourceTable => cboSourceTable.SelectedTable;
    /// <summary>
    /// In analysis mode the back button is hidden and GoBack does nothing.
    /// </summary>
    private bool DisableOverview => ActionOverview.AnalysisMode;
  }
}
