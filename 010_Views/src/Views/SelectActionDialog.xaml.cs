/*
 * Shows a modal list of actions and returns the one the user picks. The static SelectAction method
 * hands the list to the dialog before it opens, and OnLoaded turns each action into a
 * SelectActionListItem row. The OK button, a row click and the Enter key (only when a row is
 * selected) all close the dialog with a true result, and SelectAction then reads the selected row.
 * Window size, position and column widths are read from the shared configuration on initialization
 * and written back on closing.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.Workflow;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Views;

internal sealed partial class SelectActionDialog : DialogWindowBase
{
   /// <summary>
   /// Set only through the private Actions setter in SelectAction, before ShowDialog, because
   /// OnLoaded reads it when the window loads.
   /// </summary>
   private List<ActionBase> actions = new List<ActionBase>();

   public SelectActionDialog()
   {
      this.InitializeComponent();
      // GetSelectedAction casts the selected item to SelectActionListItem, so rows must be of this
      // type or no action is returned.
      this.ActionList.SetItemType(typeof (SelectActionListItem));
      this.ActionList.AddColumn("Name", "Name", 350);
      this.ActionList.AddColumn("Table", "Table", 100);
      this.ActionList.AddColumn("Module", "Module", 100);
      this.ActionList.AddColumn("Notes", "Notes", 190);
      // The Name column stays defined but is hidden, so only Table, Module and Notes are visible.
      this.ActionList.SetHiddenColumns(new string[1]
      {
        "Name"
      });
      this.ActionList.SetEmptyAction(new Action(this.OnSelectionChanged));
      // Closes the dialog at once with a true result; SelectAction then returns whatever row is
      // selected.
      this.ActionList.SetRowClickHandler((Action<int>) (i =>
      {
        this.DialogResult = new bool?(true);
      }));
    }

   public List<ActionBase> Actions
   {
      get => this.actions;
      private set => this.actions = value;
    }

   protected override void OnInitialized(EventArgs e)
   {
      base.OnInitialized(e);
      // Manual sizing keeps content sizing from overriding the size restored by
      // LoadListSelectActionSettings.
      this.ResizeMode = ResizeMode.CanResizeWithGrip;
      this.SizeToContent = SizeToContent.Manual;
      this.LoadListSelectActionSettings();
    }

   protected override void OnClosing(CancelEventArgs e)
   {
      this.SaveListSelectActionSettings();
      base.OnClosing(e);
    }

   private void OnLoaded(object sender, RoutedEventArgs e)
   {
      this.QueueActionsToList(this.Actions);
      this.UpdateControlState();
    }

   private void QueueActionsToList(List<ActionBase> actions)
   {
      List<SelectActionListItem> selectActionListItemList = new List<SelectActionListItem>();
      // A null or empty list still sets an empty items source, which leaves the OK button
      // disabled.
      if (!CollectionUtil.IsListNullOrEmpty((System.Collections.IList) actions))
      {
        foreach (ActionBase action1 in actions)
        {
          // Line breaks in the note become a marker text so the note fits a single-line cell; a
          // missing table or module gives a null cell.
          SelectActionListItem actionListItem = new SelectActionListItem(ActionRegistry.GetActionImage(action1), action1.LongDisplayName, action1.Table?.Name, action1.Module?.Name, action1.Note.Replace("\r\n", "<LINE_BREAK>"), action1);
          selectActionListItemList.Add(actionListItem);
        }
      }
      this.ActionList.SetItemsSource(selectActionListItemList);
    }

   private void UpdateControlState()
   {
      WpfUtil.EnableControls(this.GetSelectedAction() != null, this.OkButton);
    }

   private void OnOkClick(object sender, RoutedEventArgs e)
   {
      this.DialogResult = new bool?(true);
    }

   private void OnSelectionChanged()
   {
      this.UpdateControlState();
    }

   private void OnDialogKeyDown(object sender, KeyEventArgs e)
   {
      if (e.Key != Key.Return || this.GetSelectedAction() == null)
        return;
      this.DialogResult = new bool?(true);
    }

   public ActionBase GetSelectedAction() => (this.ActionList.GetSelectedItem() as SelectActionListItem)?.Action;

   private void LoadListSelectActionSettings()
   {
      ViewSettings2 configuration = Morph.Global.Configuration.SelectActionDialogConfiguration;
      ConfigurationUtil.ReadWindowLocationAndSize(this, configuration.GetLocation());
      ColumnWidthConfiguration.ApplyColumnWidths(this.ActionList, configuration.GetIntList());
    }

   private void SaveListSelectActionSettings()
   {
      ViewSettings2 configuration = Morph.Global.Configuration.SelectActionDialogConfiguration;
      ConfigurationUtil.SaveWindowLocationAndSize(this, configuration.GetLocation());
      ColumnWidthConfiguration.SaveColumnWidths(this.ActionList, configuration.GetIntList());
    }

   public static ActionBase SelectAction(List<ActionBase> actions, Window owner)
   {
      Mouse.OverrideCursor = null;
      SelectActionDialog selectActionDialog = new SelectActionDialog()
      {
        Owner = owner,
        Actions = actions
      };
      // A null or false dialog result yields null, as does a true result with no selected row.
      return selectActionDialog.ShowDialog().GetValueOrDefault() ? selectActionDialog.GetSelectedAction() : null;
    }
}
