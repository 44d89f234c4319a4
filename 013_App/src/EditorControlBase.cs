/*
 * Base for editor user controls. The constructor passes the runtime event, the launcher panel, the
 * project and the control name to InitializeControl, and subclasses supply their icon through
 * GetIcon. Its fields hold handlers for events that carry an action, a module, a string pair, or a
 * string with an input state.
 */
using App.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using System;
using System.Windows.Controls;

internal abstract partial class EditorControlBase
    : UserControl
{
    protected abstract System.Windows.Media.ImageSource GetIcon();

    private RuntimeEvent _runTimeEvent;
    private LauncherPanel _inputStates;
    protected Project _project;

    private ObjectEventHandler<ActionBase> EventHandler;
    private ObjectEventHandler<Module> EventHandlerModule;
    private ObjectEventHandler<Tuple<string, string>> EventHandler_Path;
    private ObjectEventHandler<Tuple<string, Morph.CSContracts.InputState.InputState>> EventHandler_InputDialog;

    protected string Caption = string.Empty;

    public EditorControlBase(
        RuntimeEvent R, 
        LauncherPanel I, 
        Project P, 
        string UserControlName
        ) : base()
        => InitializeControl(R, I, P, UserControlName);
}
