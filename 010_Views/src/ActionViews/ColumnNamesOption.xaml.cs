/*
 * Edits a column-names verification through eight child editors, each bound to one property of the
 * typed view model. Loading, change recording and applying are each forwarded to every child in
 * the same fixed order.
 */
using System.Windows;
using System.Windows.Controls;

namespace ActionViews
{
   /// <summary>
   /// Interaction logic for ColumnNamesOption.xaml
   /// </summary>
   internal sealed partial class ColumnNamesVerificationView : VerificationViewBase
   {
      /// <summary>
      /// The base view model must be a ColumnNamesVerification, because TypedViewModel casts it
      /// with as.
      /// </summary>
      public ColumnNamesVerificationView(Morph.CSContracts.Actions.Verify.VerificationBase _ViewModel) :
         base(_ViewModel)
      {
         this.InitializeComponent();
      }

      /// <summary>
      /// Returns null if the view model is another VerificationBase type.
      /// </summary>
      private Morph.CSContracts.Actions.Verify.ColumnNamesVerification TypedViewModel()
      {
         return this.ViewModelAsObject() as Morph.CSContracts.Actions.Verify.ColumnNamesVerification;
      }

      /// <summary>
      /// Pushes each stored value into its matching editor.
      /// </summary>
      public override void LoadViewModel()
      {
         NamesFromColumn.UpdateX(this.TypedViewModel().NamesFromColumn);
         Characters.UpdateX(this.TypedViewModel().Characters);
         ColumnExists.UpdateX(this.TypedViewModel().ColumnExists);
         ColumnDoesNotExist.UpdateX(this.TypedViewModel().ColumnDoesNotExist);
         AllColumnNamesContain.UpdateX(this.TypedViewModel().AllColumnNamesContain);
         NoColumnNameContains.UpdateX(this.TypedViewModel().NoColumnNameContains);
         ColumnCountLess.UpdateX(this.TypedViewModel().ColumnCountLess);
         ColumnCountGreater.UpdateX(this.TypedViewModel().ColumnCountGreater);
      }

      /// <summary>
      /// Each child compares its own edited value and adds its own entry to the shared recorder.
      /// </summary>
      public override void RecordChanges(ChangeRecorder _Recorder)
      {
         NamesFromColumn.RecordChanges(_Recorder);
         Characters.RecordChanges(_Recorder);
         ColumnExists.RecordChanges(_Recorder);
         ColumnDoesNotExist.RecordChanges(_Recorder);
         AllColumnNamesContain.RecordChanges(_Recorder);
         NoColumnNameContains.RecordChanges(_Recorder);
         ColumnCountLess.RecordChanges(_Recorder);
         ColumnCountGreater.RecordChanges(_Recorder);
      }

      /// <summary>
      /// Writes each editor's value back into the view model.
      /// </summary>
      public override void ApplyToCommand()
      {
         NamesFromColumn.ApplyToCommand();
         Characters.ApplyToCommand();
         ColumnExists.ApplyToCommand();
         ColumnDoesNotExist.ApplyToCommand();
         AllColumnNamesContain.ApplyToCommand();
         NoColumnNameContains.ApplyToCommand();
         ColumnCountLess.ApplyToCommand();
         ColumnCountGreater.ApplyToCommand();
      }
   }
}
