using System.Windows.Controls;
using System.Windows.Markup;

using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Workflow;
using Morph.Workflow.ActionProperties;

using System;

namespace Views;

internal sealed class ForgetControl 
  : ActionViewBase, IComponentConnector
{
  internal ParameterEditor2 keyProperty;
  internal EnumComboBox2 KeyNotFoundOptionBox;
  private bool _contentLoaded;

  public ForgetControl( SharedMemoryCommandBase command )
    : base(command)
  {
    InitializeComponent();
    GlueUp(keyProperty);
    KeyNotFoundOptionBox.InitializeAsEnumComboBox<SharedMemoryForgetKeyNotFoundOption>();
  }
  
  public SharedMemoryCommandForget Command()
  {
    return (SharedMemoryCommandForget) Action;
  }
  
  public override void ShowProperties()
  {
    Key = Command().Key.Clone();
    NotFoundOption = Command().KeyNotFoundOption;
  }
  
  public override void GetPropertyChanges( ChangeCollector changes )
  {
    if (!Key.Equals( Command().Key ))
    {
      changes.Add( Command(), nameof(SharedMemoryCommandForget.Key), Command().Key, Key );
    }
    if (NotFoundOption != Command().KeyNotFoundOption)
    {
      changes.Add( Command(), nameof(SharedMemoryCommandForget.KeyNotFoundOption), Command().KeyNotFoundOption, NotFoundOption );
    }
  }
  
  public override void Apply()
  {
    Command().Key = Key;
    Command().KeyNotFoundOption = NotFoundOption;
  }

  private TypifiedText Key
  {
    get
    {
      return keyProperty.TypifiedText;
    }
    set
    {
      keyProperty.InitializePropertyFrom( value, GetReadableMetaColumns() );
    }
  }

  private SharedMemoryForgetKeyNotFoundOption NotFoundOption
  {
    get
    {
      return (SharedMemoryForgetKeyNotFoundOption)KeyNotFoundOptionBox.SelectedIndex;
    }
    set
    {
      KeyNotFoundOptionBox.SelectedIndex = (int)value;
    }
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
    System.Uri resourceLocater = new System.Uri("../Forget/ForgetControl.xaml", System.UriKind.Relative);
    System.Windows.Application.LoadComponent(this, resourceLocater);
  }
  
  [System.Diagnostics.DebuggerNonUserCode]
  [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
  internal System.Delegate CreateBindingDelegate(System.Type delegateType, string handler)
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
      keyProperty = (ParameterEditor2)target;
      break;
    case 2:
      KeyNotFoundOptionBox = (EnumComboBox2)target;
      break;
    default:
      this._contentLoaded = true;
      break;
    }
  }
}
