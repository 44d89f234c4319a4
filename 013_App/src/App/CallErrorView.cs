/*
 * Shows one call error as a parameter list, explanatory texts and a location button, and turns a
 * click on that button into one of two outgoing events. doAction picks the route: a location
 * inside the project goes through OpenModule, any other location goes through OpenInSSMS.
 * OpenModule itself falls back to OpenInSSMS when the hosting window is the Launcher. Both routes
 * build their input from GetInputState. The SSMS route saves that input as a file in the staging
 * folder and raises compileInSSMSClicked with SQL text, while the module route raises
 * populateErrorTableClicked with the input state itself.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using InputState = Morph.CSContracts.InputState;
using Util = Morph.CSContracts.Util;

namespace App {
/// <summary>
/// Interaction logic for CallErrorView.xaml
/// </summary>
internal sealed partial class CallErrorView : UserControl {
    private readonly CallError callError;
    private readonly Project project;
    readonly string stagingFolder = string.Empty;
    /// <summary>
    /// Receives (project path, SQL text to append) when the SQL is to be opened in SSMS.
    /// </summary>
    private ObjectEventHandler<Tuple<string, string>> compileInSSMSClicked;
    /// <summary>
    /// Receives (module name, input state) when the host should fill the module's tables; the state
    /// in the tuple may be null.
    /// </summary>
    private ObjectEventHandler<Tuple<string, InputState.InputState>> populateErrorTableClicked;
    public CallErrorView() {
        InitializeComponent();
    }

    public CallErrorView(CallError e, Project project, string stagingFolder) : this() {
        this.callError = e;
        this.project = project;
        this.stagingFolder = stagingFolder;
        WpfUtil.SetVisibility(callError.HasParameters, new UIElement[] { MessageText, ParameterScroller });
        if (callError.HasParameters) {

            ParameterList.ItemsSource = callError.OverriddenParameters;
            // MessageText's existing text serves as a composite format string: its placeholder
            // receives the called project's file name, or the module name when the module is in
            // this project.
            if (!callError.CalledLocation.IsInProject(project))                {                
                var fname = Path.GetFileName(callError.CalledLocation.ProjectPath);
                MessageText.Text = string.Format(MessageText.Text, fname);
            } else {
                MessageText.Text = string.Format(MessageText.Text, callError.CalledLocation.ModuleName);
            }
        }

        // DefaultText appears only when some parameters fell back to defaults, and GetInputText
        // names them.
        WpfUtil.SetVisibility(Util.CollectionUtil.IsListNullOrEmpty(callError.DefaultParameters) == false, new UIElement[] { DefaultText });
        DefaultText.Text = GetInputText(callError.DefaultParameters);
        if (callError.CalledLocation != null) {
            // The caption matches the route doAction takes for the same location.
            LocationText.Text = callError.CalledLocation.IsInProject(project) ? "Go to Module" : "Open SQL in SSMS";
        }
    }


    /// <summary>
    /// Nothing happens when the error carries no called location.
    /// </summary>
    private void doAction(object sender, RoutedEventArgs e) {
        if (callError.CalledLocation != null) {
            if (callError.CalledLocation.IsInProject(project)) {
                OpenModule();
            } else {
                OpenInSSMS();
            }
        }
    }
    /// <summary>
    /// populate the table in ssms with the input so you can work on the module using its inputs
    /// </summary>
    private void OpenInSSMS() {
        try {
            string inputText = string.Empty;

            InputState.InputState inputState = this.GetInputState();
            if (inputState != null) {
                // A fresh GUID file name per click means earlier saved inputs are not overwritten.
                string inputFile = Path.Combine(this.stagingFolder, $"{Guid.NewGuid()}.morphinput");
                inputState.SaveFile(inputFile);
                // The exec line stays commented out in the appended SQL, and the path is wrapped
                // in single quotes when it contains a space. Without an input state the text stays
                // empty, but the event is still raised.
                inputText = "\n\n-- uncomment unless you are writing new code in the module\n--exec morph.PopSavedInputs " + Util.StringUtil.WrapIfContains(inputFile, " ", "'");
            }
            RaiseParameterChanged(callError.CalledLocation.ProjectPath, inputText);
        } catch (Exception ex) {
            MessageDisplay.Error("Problem opening module input and output staging table:  " + ex.Message, this);
        }        
    }

    /// <summary>
    /// Create an inputState from the current panel parameters and have the launcher populate the tables
    /// (which means it can have a grid editing experience)
    /// </summary>
    private void OpenModule() {
        // Outside the launcher, listeners receive the state so they can fill the tables; inside
        // the launcher, the SSMS route is used instead.
        if (GetWindowThatHostsErrorPanel() != LauncherPanel.Launcher) {
            RaiseInputStateRequested(callError.CalledLocation.ModuleName, GetInputState());
        } else {
            OpenInSSMS();
        }
    }

    /// <summary>
    /// come up with a valid inputState from the request (some of the parameters can have defaults on them so the caller
    /// might not have produced 
    /// </summary>
    /// <returns>null when there's no valid parameters to speak of (they must all be inputs, not defaults) or if this is a big table etc</returns>
    private InputState.InputState GetInputState() {
        if (callError.HasParameters) {
            var result = new InputState.InputState {
                ModuleName = callError.CalledLocation.ModuleName
            };
            // Only parameters with a ResultOverride are kept; e.g. three overridden parameters of
            // which one has an override give a state with one parameter.
            foreach (var p in callError.OverriddenParameters) {
                if (p.ResultOverride != FSharpOption<Cell>.None) {
                    result.Parameters.Add(new InputState.InputParameter(p.Name, p.ResultOverride.Value));
                }
            }
            
            // A state with no kept parameters is dropped, and because the navigable branch is
            // skipped, the method then returns null.
            if (!Util.CollectionUtil.IsListNullOrEmpty(result.Parameters)) {
                return result;
            }
        } else if (callError.Location is NavigableLocation) {
            string modName = string.Empty;
            string tableName = string.Empty;
            // -1 means no action position. Only an ActionLocation supplies a table name and
            // position; a ModuleLocation leaves them empty and -1.
            int actionPosition = -1;
            if (callError.Location is ModuleLocation moduleLocation) {
                modName = moduleLocation.ModuleName;
            } else if (callError.Location is ActionLocation actionLocation) {
                modName = actionLocation.ModuleName;
                tableName = actionLocation.TableName;
                actionPosition = actionLocation.Position;
            }
            if (string.IsNullOrEmpty(modName) == false) {
                return new InputState.InputState() {
                    ModuleName = modName,
                    TableName = tableName,
                    ActionPosition = actionPosition
                };
            }
        }
        // Reached for parameters without overrides, for locations of neither kind, and for a
        // navigable location with no module name.
        return null;
    }

    /// <summary>
    /// find the containing ErrorView
    /// </summary>
    /// <returns></returns>
    private ErrorView FindHostingErrorView() {
        return WpfUtil.FindParentByType<ErrorView>(this);
    }

    private LauncherPanel GetWindowThatHostsErrorPanel() {
        ErrorView errorView = FindHostingErrorView();
        // Without an ErrorView ancestor, the control is treated as living in the errors dialog.
        return errorView == null ? LauncherPanel.ErrorsDialog : errorView.GetWindowType();
    }


    /// <summary>
    /// Names at most two parameters through ContractsUtil.ParameterName; e.g. four parameters a, b,
    /// c, d give "a, b, and 2 others have not been set.", three give "one other", and null or empty
    /// gives an empty string.
    /// </summary>
    private string GetInputText(ParameterCollection parameters) {
        if (Util.CollectionUtil.IsListNullOrEmpty(parameters) == false ) {
            if (parameters.Count == 1) {
                return Util.ContractsUtil.ParameterName(parameters[0].Name) + " is not set.";
            } else if (parameters.Count == 2) {
                return Util.ContractsUtil.ParameterName(parameters[0].Name) + " and " + Util.ContractsUtil.ParameterName(parameters[1].Name) + " have not been set.";
            } else {
                string otherContent = parameters.Count-2 == 1 ? "one other" : $"{parameters.Count - 2} others";
                return Util.ContractsUtil.ParameterName(parameters[0].Name) + ", " + Util.ContractsUtil.ParameterName(parameters[1].Name) + ", and " + otherContent + " have not been set.";
            }            
        }
        return string.Empty;
    }

    /// <summary>
    /// The overloads differ only in the delegate's tuple type: (string, string) handlers go to the
    /// SSMS event, and (string, InputState) handlers go to the table-population event.
    /// </summary>
    public void AddInputStateHandler(ObjectEventHandler<Tuple<string, string>> handler) {
        compileInSSMSClicked += handler;
    }

    public void RemoveInputStateHandler(ObjectEventHandler<Tuple<string, string>> handler) {
        compileInSSMSClicked -= handler;
    }

    public void AddInputStateHandler(ObjectEventHandler<Tuple<string, InputState.InputState>> handler) {
        populateErrorTableClicked += handler;
    }

    public void RemoveInputStateHandler(ObjectEventHandler<Tuple<string, InputState.InputState>> handler) {
        populateErrorTableClicked -= handler;
    }

    /// <summary>
    /// Raises the SSMS event; with no listeners nothing happens.
    /// </summary>
    protected void RaiseParameterChanged(ObjectEventArgs<Tuple<string, string>> args) {
        compileInSSMSClicked?.Invoke(this, args);
    }

    protected void RaiseParameterChanged(string projectPath, string inputText) {
        RaiseParameterChanged(new ObjectEventArgs<Tuple<string, string>>(new Tuple<string, string>(projectPath, inputText)));
    }

    /// <summary>
    /// Raises the table-population event; the state in the tuple may be null.
    /// </summary>
    protected void RaiseInputStateRequested(ObjectEventArgs<Tuple<string, InputState.InputState>> args) {
        populateErrorTableClicked?.Invoke(this, args);
    }

    protected void RaiseInputStateRequested(string moduleName, InputState.InputState inputState) {
        RaiseInputStateRequested(new ObjectEventArgs<Tuple<string, InputState.InputState>>(new Tuple<string, InputState.InputState>(moduleName, inputState)));
    }
}
}
