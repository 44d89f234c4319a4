using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Controls;
using Morph.Workflow;
using Morph.Workflow.ActionProperties;

using System;

namespace Views;

internal sealed class JsonImportView 
  : ActionDialogBase, IComponentConnector
{
  internal Morph.Controls.TextEncodingControl encodingControl;
  internal EnumComboBox2 parsingModeComboBox;
  private bool _contentLoaded;

  public JsonImportView()
  {
    InitializeComponent();
    parsingModeComboBox.InitializeAsEnumComboBox<JsonParsingMode>();
  }
  
  public ImportJsonAction GetImportAction()
  {
    return (ImportJsonAction) Action;
  }
  
  public override void ShowProperties()
  {
    SetEncoding( GetImportAction().Encoding.Clone() );
    SetParsingMode( GetImportAction().ParsingMode );
  }
  
  public override void Apply()
  {
    GetImportAction().Encoding = GetEncoding();
    GetImportAction().ParsingMode = GetParsingMode();
  }
  
  public override void GetPropertyChanges( ChangeCollector changes )
  {
    if (GetImportAction() == null) { return; }

    if (!GetEncoding().Equals( GetImportAction().Encoding ))
    {
      changes.Add( nameof(ImportJsonAction.Encoding), GetImportAction().Encoding, GetEncoding() );
    }
    if (GetParsingMode() != GetImportAction().ParsingMode)
    {
      changes.Add( nameof(ImportJsonAction.ParsingMode), GetImportAction().ParsingMode, GetParsingMode() );
    }
  }
  
  public override Size DialogSize
  {
    get
    {
      return new Size( 350, 220 );
    }
  }

  public TextEncoding GetEncoding()
  {
    return encodingControl.TextEncoding;
  }

  public void SetEncoding( TextEncoding encoding )
  {
    encodingControl.TextEncoding = encoding;
  }
  
  public JsonParsingMode GetParsingMode()
  {
    return (JsonParsingMode) parsingModeComboBox.SelectedIndex;
  }

  public void SetParsingMode( JsonParsingMode mode )
  {
    parsingModeComboBox.SelectedIndex = (int) mode;
  }

  [System.Diagnostics.DebuggerNonUserCode]
  [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
  public void InitializeComponent()
  {
    if (_contentLoaded)
    {
        return;
    }
    _contentLoaded = true;
    System.Uri resourceLocater = new System.Uri("../Json/ImportJsonControl.xaml", System.UriKind.Relative);    
    System.Windows.Application.LoadComponent(this, resourceLocater);
  }
  
  [System.Diagnostics.DebuggerNonUserCode]
  [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
  internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
  {
    return System.Delegate.CreateDelegate(delegateType, this, handler);
  }
  
  [System.Diagnostics.DebuggerNonUserCode]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
  [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
  void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
  {
    switch (connectionId)
    {
    case 1:
      encodingControl = (Morph.Controls.TextEncodingControl)target;
      break;
    case 2:
      parsingModeComboBox = (EnumComboBox2)target;
      break;
    default:
      this._contentLoaded = true;
      break;
    }
  }
}
