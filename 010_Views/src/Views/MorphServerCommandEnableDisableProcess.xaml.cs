/*
 * Property page for a command that enables or disables a server task. ShowProperties copies the
 * command's task, mode and already-enabled/disabled option into the editor and two combo boxes.
 * GetPropertyChanges records each value that differs from the command. Apply writes all three
 * back. Combo indices are cast straight to enum values, so each combo's item order must match its
 * enum's numeric values.
 */
namespace Views
{
   using System;
   using Morph.CSContracts;
   using Morph.CSContracts.Commands;
   using Morph.DataDrivers.MorphServer;
   using Morph.Wpf.Common.Utils;
    
   internal sealed partial class EnableDisableTaskPage : PropertyEditorBase
   {
      public EnableDisableTaskPage()
      {
         InitializeComponent();
         
         // Fills the combos from the enums; GetMode and GetOption depend on this item order.
         ModeComboBox.SetEnumOptionsExcept<MorphServerTaskEnableDisableMode>(null);
         OptionComboBox.SetEnumOptionsExcept<MorphServerTaskAlreadyEnabledDisabledOption>(null);
      }

      public MorphServerCommandEnableDisableTask GetCommand10() => (MorphServerCommandEnableDisableTask)GetCommand();

      public override void ShowProperties()
      {
         Editor.SetDataset(GetFirstInput());

         // The editor gets a clone rather than the command's own task; the command only changes in
         // Apply.
         Editor.SetTask(GetCommand10().Task.Clone());
         SetMode(GetCommand10().Mode);
         SetOption(GetCommand10().TaskAlreadyEnabledDisabledOption);
         // Called after SetMode so the status text reflects the loaded mode.
         Utility_ShowProcessesLabel();
      }

      public override void GetPropertyChanges(NamedItemCollection notes)
      {
         if (!GetCommand10().Task.Equals(Editor.GetTask()))
         {
            notes.AddItem(GetCommand10(), "Task", GetCommand10().Task, Editor.GetTask());
         }

         if (GetMode() != GetCommand10().Mode)
         {
            notes.AddItem(GetCommand10(), "Mode", GetCommand10().Mode, GetMode());
         }

         if (GetOption() != GetCommand10().TaskAlreadyEnabledDisabledOption)
         {
            notes.AddItem(GetCommand10(), "TaskAlreadyEnabledDisabledOption", GetCommand10().TaskAlreadyEnabledDisabledOption, GetOption());
         }
		}

      public override void Apply()
      {
         GetCommand10().Task = Editor.GetTask();
         GetCommand10().Mode = GetMode();
         GetCommand10().TaskAlreadyEnabledDisabledOption = GetOption();
      }

      public override void Dispose()
      {
         // Disposal only cancels any loading the editor still has in progress.
         Editor.CancelLoading();
      }

      /// <summary>
      /// A connection is required; SetServerSession passes it on to the editor.
      /// </summary>
      public override bool RequiresConnection => true;

      public override void SetServerSession(IServerConnection serverConnection)
      {
         Editor.SetConnection(serverConnection);
      }

      private void Editor_OnTypifiedTextChanged(object sender, EventArgs e)
      {
         // Per-property help no longer applies once the text changes, so the description is
         // cleared and then hidden.
         DescriptionBox.Text = string.Empty;
         Utility_ShowProcessesLabel();
      }

      private void Editor_OnPerPropertyHelpChanged(object sender, StringEventArgs e)
      {
         DescriptionBox.Text = e.Value;
         Utility_ShowProcessesLabel();
      }

      private void Editor_OnHelpClick(object sender, StringEventArgs e)
      {
         Utility_ShowProcessesLabel();
      }

      private void Utility_ShowProcessesLabel()
      {
         WpfUtil.SetVisibility(!string.IsNullOrEmpty(DescriptionBox.Text), DescriptionBox);

         // Any mode other than Disable is shown as "enable".
         StatusText.Text = @"Processes to " + (GetMode() == MorphServerTaskEnableDisableMode.Disable ? "disable" : "enable");
         Container.Resize();
      }

      /// <summary>
      /// With no selection, SelectedIndex is -1 and is cast to the enum unchanged.
      /// </summary>
      private MorphServerTaskEnableDisableMode GetMode() => (MorphServerTaskEnableDisableMode)ModeComboBox.SelectedIndex;
      private void SetMode(MorphServerTaskEnableDisableMode mode) => ModeComboBox.SelectedIndex = (int)mode;

      private MorphServerTaskAlreadyEnabledDisabledOption GetOption() => (MorphServerTaskAlreadyEnabledDisabledOption)OptionComboBox.SelectedIndex;
      private void SetOption(MorphServerTaskAlreadyEnabledDisabledOption option) => OptionComboBox.SelectedIndex = (int)option;
   }
}
