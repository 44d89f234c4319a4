/*
 * Edits the sheet name of an ExcelCommandDeleteSheet through NameEditor. ShowPropertiesOverride
 * loads a clone of the stored name and refreshes the suggestion list. GetPropertyChanges records a
 * change only when the edited name differs from the stored one, and Apply writes the edited name
 * back.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using System.Collections.Generic;
using System.Windows;

namespace ActionViews
{
  internal sealed partial class DeleteSheetEditor : CommandEditorBase
  {
    public DeleteSheetEditor(ExcelCommandDeleteSheet b)
      : base(b)
    {
      this.InitializeComponent();
      this.NameEditor.vov();
    }

    public ExcelCommandDeleteSheet GetCommand() => (ExcelCommandDeleteSheet) this.mjw();

    public override void ShowPropertiesOverride()
    {
      this.SetSheetName(this.GetCommand().SheetName.Clone());
      this.RefreshWorksheetNames();
    }

    public override void GetPropertyChanges(ChangeRecorder b)
    {
      // When the edited name equals the stored one, no change is recorded.
      if (this.GetSheetName().Equals((object) this.GetCommand().SheetName))
        return;
      b.omh((object) this.GetCommand(), nameof (ExcelCommandDeleteSheet.SheetName), (object) this.GetCommand().SheetName, (object) this.GetSheetName());
    }

    public override void Apply() => this.GetCommand().SheetName = this.GetSheetName();

    public override async void RefreshWorksheetNames()
    {
      // A literal sheet name is offered right away as a one-entry list, which the loaded names
      // then replace.
      if (this.GetSheetName().HasValue && this.GetSheetName().Type == TypifiedTextType.PREFIX_STRING)
        this.NameEditor.vnm(new List<string>()
        {
          this.GetSheetName().Value
        });
      // When no loader is available nothing is awaited and the list is set to null.
      var namesTask = this.mka()?.Invoke();
      List<string> names = namesTask != null ? await namesTask : null;
      this.NameEditor.vnm(names);
    }

    private TypifiedText GetSheetName() => this.NameEditor.TypifiedText;

    private void SetSheetName(TypifiedText b) => this.NameEditor.vos(b, this.mjy());
  }
}
