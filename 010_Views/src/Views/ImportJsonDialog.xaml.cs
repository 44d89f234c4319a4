using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Morph.Controls;

namespace Views {
  internal sealed partial class ImportJsonDialog : ActionItemBase
  {
    public ImportJsonDialog()
    {
      InitializeComponent();
      this.parsingModeList.SetEnumOptionsExcept<Morph.CSContracts.JsonParsingMode>(null);
    }

    public Morph.CSContracts.Actions.ImportJsonAction GetAction()
    {
      return (Morph.CSContracts.Actions.ImportJsonAction)this.Action;
    }

    public override void ShowProperties()
    {
      // Shows a clone so edits in the control do not change the action's encoding until Apply
      // runs. GetPropertyChanges then compares the control against the untouched original.
      this.SetEncoding(this.GetAction().Encoding.Clone());
      this.SetParsingMode(this.GetAction().ParsingMode);
    }

    public override void Apply()
    {
      this.GetAction().Encoding = this.GetEncoding();
      this.GetAction().ParsingMode = this.GetParsingMode();
    }

    public override void GetPropertyChanges(NamedItemCollection changes)
    {
      // Leaves the change list empty when no action is bound yet.
      if (this.GetAction() == null)
        return;
      if (!this.GetEncoding().Equals(this.GetAction().Encoding))
        changes.AddItem(ResourceStrings.ResolveString(548608440), this.GetAction().Encoding, this.GetEncoding());
      if (this.GetParsingMode() != this.GetAction().ParsingMode)
        changes.AddItem(ResourceStrings.ResolveString(548631594), this.GetAction().ParsingMode, this.GetParsingMode());
    }

    public override System.Windows.Size DialogSize => new System.Windows.Size(350d,  220d);

    public Morph.CSContracts.Actions.TextEncoding GetEncoding()
    {
      return this.encodingControl.TextEncoding;
    }

    public void SetEncoding(Morph.CSContracts.Actions.TextEncoding encoding)
    {
      this.encodingControl.TextEncoding = encoding;
    }

    public Morph.CSContracts.JsonParsingMode GetParsingMode()
    {
      // The enum value is taken straight from the selected index, so the options must be listed in
      // enum order with no gaps. SetEnumOptionsExcept with null leaves no value out, which keeps
      // that order. An index of -1 becomes -1 cast to the enum.
      return (Morph.CSContracts.JsonParsingMode)this.parsingModeList.SelectedIndex;
    }

    public void SetParsingMode(Morph.CSContracts.JsonParsingMode mode)
    {
      this.parsingModeList.SelectedIndex = (int)mode;
    }
  }
}
