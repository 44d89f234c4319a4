/*
 * Edits the format mode of a modify-JSON command with a combo box filled from the
 * ModifyJsonFormatMode enum. The selected index is cast straight to the enum, so the combo's item
 * order must match the enum's numeric values.
 */
using System.Windows;
using System.Windows.Controls;

namespace ActionViews
{
   /// <summary>
   /// Interaction logic for ModifyJsonOption.xaml
   /// </summary>
   internal sealed partial class ModifyJsonFormatView : CommandViewBase
   {
      public ModifyJsonFormatView(Morph.CSContracts.Commands.ModifyJsonCommandFormat _ViewModel) : base(_ViewModel)
      {
         this.InitializeComponent();
         FormatModeCombo.LoadEnumItems<Morph.CSContracts.ModifyJsonFormatMode>(null);
      }


      public Morph.CSContracts.Commands.ModifyJsonCommandFormat GetCommand()
      {
         return ViewModelAsObject() as Morph.CSContracts.Commands.ModifyJsonCommandFormat;
      }

      public override void LoadViewModel()
      {
         SetFormatMode(this.GetCommand().FormatMode);
      }

      /// <summary>
      /// Records a change, with the old value then the new one, only when the combo differs from
      /// the command.
      /// </summary>
      public override void RecordChanges(ChangeRecorder _Recorder)
      {
         if (GetFormatMode() != this.GetCommand().FormatMode)
         {
            _Recorder.RecordChange(this.GetCommand(), "FormatMode", this.GetCommand().FormatMode, GetFormatMode());
         }
      }

      /// <summary>
      /// Overwrites the command's mode even if nothing changed.
      /// </summary>
      public override void ApplyToCommand()
      {
         this.GetCommand().FormatMode = this.GetFormatMode();
      }

      private Morph.CSContracts.ModifyJsonFormatMode GetFormatMode()
      {
         return (Morph.CSContracts.ModifyJsonFormatMode)FormatModeCombo.SelectedIndex;
      }

      private void SetFormatMode(Morph.CSContracts.ModifyJsonFormatMode _Value)
      {
         FormatModeCombo.SelectedIndex = (int)_Value;
      }
   }
}
