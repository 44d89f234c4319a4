/*
 * Shows one call error and lets the user act on it. The constructor fills three areas. One lists
 * the parameter overrides, with a title naming the called module or project file. One holds a
 * sentence about the default parameters. The third is a link whose label depends on whether the
 * called location is inside the current project. Clicking the link either raises executeRequested
 * with a module name and input state, or writes the input state to a file in the temp folder and
 * raises fileActionRequested with a project path and argument string. Hosts subscribe through the
 * Add/Remove methods.
 */
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.IO;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.InputState;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Editors
{
    /// <summary>
    /// Interaction logic for CallErrorView.xaml
    /// </summary>
    internal sealed partial class CallErrorView : UserControl, IComponentConnector
    {
        #region Fields

        /// <summary>
        /// The error being shown, set by the three-argument constructor and read again by every
        /// click path and by CreateInputState.
        /// </summary>
        CallError callError;
        Project project;
        /// <summary>
        /// Folder that RequestFileAction combines with a new file name when it saves an input state
        /// file.
        /// </summary>
        string tempFolder = string.Empty;
        /// <summary>
        /// Payload is (project path, argument string); the argument string is empty when
        /// CreateInputState returned null.
        /// </summary>
        private event ObjectEventHandler<Tuple<string, string>> fileActionRequested;
        /// <summary>
        /// Payload is (module name, input state); the input state may be null.
        /// </summary>
        private event ObjectEventHandler<Tuple<string, InputState>> executeRequested;

        #endregion

        #region Constructors

        public CallErrorView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so InitializeComponent has created
        /// TitleText, ParameterList and the other named elements before they are used here; v is
        /// the temp folder.
        /// </summary>
        public CallErrorView(CallError e, Project s, string v) : this()
        {
            callError = e;
            project = s;
            tempFolder = v;

            // Show/Hide overridden parameter results area
            WpfUtil.SetVisibility(callError.HasParameters, TitleText, ParameterScroller);

            // Set up list of parameter overrides
            if (callError.HasParameters)
            {
                ParameterList.ItemsSource = callError.OverridenParameters;

                // Get name of data server action
                if (callError.CalledLocation.IsInProject(s))
                {
                    // The existing text of TitleText is the format template, and its placeholder
                    // receives the module name.
                    TitleText.Text = string.Format(TitleText.Text, callError.CalledLocation.ModuleName);
                }
                else
                {
                    // GetFileName keeps only the last path segment, so a project path of
                    // "a\b\Sales.prj" puts "Sales.prj" into the title.
                    var n = System.IO.Path.GetFileName(callError.CalledLocation.ProjectPath);
                    TitleText.Text = string.Format(TitleText.Text, n);
                }
            }

            // Show/Hide default parameter results area
            WpfUtil.SetVisibility(!CollectionUtil.IsListNullOrEmpty(callError.DefaultParameters), DefaultsText);

            // Populate default parameter results area
            DefaultsText.Text = DescribeDefaultParameters(callError.DefaultParameters);

            // When there is no called location, the link keeps its existing text, and
            // OnActionLinkClick ignores clicks.
            if (callError.CalledLocation != null)
            {
                // This is the same test OnActionLinkClick uses to pick its branch, so the label
                // always matches the action a click performs.
                if (callError.CalledLocation.IsInProject(project))
                {
                    ActionLink.Text = StringTable.bgw(1647213589);
                }
                else
                {
                    ActionLink.Text = StringTable.bgw(1647213627);
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Sends in-project locations to RequestExecute and all other locations to
        /// RequestFileAction.
        /// </summary>
        private void OnActionLinkClick(object sender, RoutedEventArgs e)
        {
            if (callError.CalledLocation != null)
            {
                if (callError.CalledLocation.IsInProject(project))
                {
                    RequestExecute();
                }
                else
                {
                    RequestFileAction();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Any exception from building or saving the file, or from a fileActionRequested
        /// subscriber, is caught and shown in a message box with its message appended. The event is
        /// still raised with an empty argument string when there is no input state.
        /// </summary>
        private void RequestFileAction()
        {
            // Non-project data server actions require temporary input state file
            try
            {
                string parameterString = string.Empty;

                // This is null when no override carries a result, or when the error location is
                // not a module or action location.
                var inputState = CreateInputState();
                if (inputState != null)
                {
                    // Create new temporary input state file name using Guid
                    var fileName = Path.Combine(tempFolder, string.Format(StringTable.bgw(1647213640), Guid.NewGuid()));

                    // Save parameters into temporary input state file
                    inputState.SaveFile(fileName);

                    // Build command line string including temporary input state file name
                    parameterString = StringTable.bgw(1647213651) + fileName.WrapIfContains(StringTable.bgw(1647306615), StringTable.bgw(1647252236));
                }

                // The target is the called project's path, not the current project's.
                OnFileActionRequested(callError.CalledLocation.ProjectPath, parameterString);
            }
            catch (System.Exception exc)
            {
                MessageBoxService.lro(StringTable.bgw(1647246878) + exc.Message, this);
            }
        }

        /// <summary>
        /// Reached only for in-project locations. Outside the launcher, the input state is passed
        /// in memory instead of through a file.
        /// </summary>
        private void RequestExecute()
        {
            // The launcher requires a temporary input state file
            if (GetPresentation() == ErrorPresentation.Launcher)
            {
                RequestFileAction();
            }
            else
            {
                // CreateInputState may return null here, and subscribers receive it unchanged.
                OnExecuteRequested(callError.CalledLocation.ModuleName, CreateInputState());
            }
        }

        /// <summary>
        /// Has two modes. When the error has parameters, it builds an input state for the called
        /// module from the overrides whose ResultOverride is set. For example, three overrides with
        /// one result give one InputParameter, and none give null. Otherwise it builds an input
        /// state from the error's own location.
        /// </summary>
        private InputState CreateInputState()
        {
            if (callError.HasParameters)
            {
                var inputState = new InputState { ModuleName = callError.CalledLocation.ModuleName };
                foreach (var p in callError.OverridenParameters)
                {
                    if (p.ResultOverride != null)
                    {
                        inputState.Parameters.Add(new InputParameter(p.Name, p.ResultOverride.Value));
                    }
                }

                if (!CollectionUtil.IsListNullOrEmpty(inputState.Parameters))
                {
                    return inputState;
                }
            }
            else
            {
                // Module and action locations are examined only when the location is a
                // NavigableLocation; any other location yields null.
                var nav = callError.Location as NavigableLocation;
                if (nav != null)
                {
                    var moduleName = string.Empty;
                    var modelObjectName = string.Empty;
                    // A value of -1 stands for no action position; it stays -1 for module
                    // locations.
                    var actionPosition = -1;

                    var ml = callError.Location as ModuleLocation;
                    if (ml != null)
                    {
                        moduleName = ml.ModuleName;
                    }
                    else
                    {
                        var al = callError.Location as ActionLocation;
                        if (al != null)
                        {
                            moduleName = al.ModuleName;
                            modelObjectName = al.ModelObjectName;
                            actionPosition = al.Position;
                        }
                    }

                    // An empty module name means no usable location was found, so the method falls
                    // through to null.
                    if (!string.IsNullOrEmpty(moduleName))
                    {
                        return new InputState { ModuleName = moduleName, ModelObjectName = modelObjectName, ActionPosition = actionPosition };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Searches this control's parents for an ErrorHostWindow; it returns null when the view
        /// has none.
        /// </summary>
        private ErrorHostWindow FindErrorHost()
        {
            return this.FindParentByType<ErrorHostWindow>();
        }

        /// <summary>
        /// Without a host window, the view is treated as shown in the errors dialog, so
        /// RequestExecute raises executeRequested directly.
        /// </summary>
        private ErrorPresentation GetPresentation()
        {
            var host = FindErrorHost();
            if (host != null)
            {
                return host.csl();
            }

            return ErrorPresentation.ErrorsDialog;
        }

        /// <summary>
        /// Picks a sentence shape by count. One name gets a suffix, and two names are joined. Three
        /// or more show the first two names plus a phrase for the rest. A null or empty collection
        /// gives an empty string, and the constructor hides DefaultsText in that case.
        /// </summary>
        private string DescribeDefaultParameters(ParameterCollection e)
        {
            if (!CollectionUtil.IsListNullOrEmpty(e))
            {
                if (e.Count == 1)
                {
                    return e[0].Name.ParameterName() + StringTable.bgw(1647213664);
                }
                else if (e.Count == 2)
                {
                    return e[0].Name.ParameterName() + StringTable.bgw(1647213716)
                    + e[1].Name.ParameterName() + StringTable.bgw(1647213728);
                }
                else
                {
                    // Counts the parameters beyond the first two. With 3 parameters the remainder
                    // is 1, which uses a fixed string. With 5 the remainder is 3, which is
                    // formatted into the plural template.
                    var et = e.Count - 2 == 1 ? StringTable.bgw(1647213814) : string.Format(StringTable.bgw(1647213800), e.Count - 2);
                    return e[0].Name.ParameterName() + StringTable.bgw(1647198432)
                    + e[1].Name.ParameterName() + StringTable.bgw(1647213855)
                    + et + StringTable.bgw(1647213728);
                }
            }

            return string.Empty;
        }

        #endregion

        #region Event Publishers
        /// <summary>
        /// Lock-free subscribe. It combines the handler with a snapshot of the delegate, and
        /// CompareExchange stores the result only if the field still equals that snapshot.
        /// Otherwise it retries with the newer value, so concurrent subscriptions are not lost.
        /// </summary>
        public void AddFileActionRequested(ObjectEventHandler<Tuple<string, string>> value)
        {
            ObjectEventHandler<Tuple<string, string>> eventHandler = fileActionRequested;
            ObjectEventHandler<Tuple<string, string>> value2;
            do
            {
                value2 = eventHandler;
                eventHandler = Interlocked.CompareExchange(ref this.fileActionRequested, value2 + value, value2);
            }
            while (eventHandler != value2);
        }

        /// <summary>
        /// Same retry loop as AddFileActionRequested, but it removes the handler; removing a
        /// handler that was never added leaves the list unchanged.
        /// </summary>
        public void RemoveFileActionRequested(ObjectEventHandler<Tuple<string, string>> value)
        {
            ObjectEventHandler<Tuple<string, string>> eventHandler = fileActionRequested;
            ObjectEventHandler<Tuple<string, string>> value2;
            do
            {
                value2 = eventHandler;
                eventHandler = Interlocked.CompareExchange(ref this.fileActionRequested, value2 - value, value2);
            }
            while (eventHandler != value2);
        }
        /// <summary>
        /// Same compare-and-swap loop as AddFileActionRequested, applied to executeRequested.
        /// </summary>
        public void AddExecuteRequested(ObjectEventHandler<Tuple<string, InputState>> value)
        {
            ObjectEventHandler<Tuple<string, InputState>> eventHandler = executeRequested;
            ObjectEventHandler<Tuple<string, InputState>> value2;
            do
            {
                value2 = eventHandler;
                eventHandler = Interlocked.CompareExchange(ref this.executeRequested, value2 + value, value2);
            }
            while (eventHandler != value2);
        }

        /// <summary>
        /// Same compare-and-swap removal as RemoveFileActionRequested, applied to executeRequested.
        /// </summary>
        public void RemoveExecuteRequested(ObjectEventHandler<Tuple<string, InputState>> value)
        {
            ObjectEventHandler<Tuple<string, InputState>> eventHandler = executeRequested;
            ObjectEventHandler<Tuple<string, InputState>> value2;
            do
            {
                value2 = eventHandler;
                eventHandler = Interlocked.CompareExchange(ref this.executeRequested, value2 - value, value2);
            }
            while (eventHandler != value2);
        }


        /// <summary>
        /// The null-conditional invoke does nothing when no handler is subscribed.
        /// </summary>
        protected void OnFileActionRequested(ObjectEventArgs<Tuple<string, string>> e)
        {
            fileActionRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Packs the path and arguments into the tuple payload that fileActionRequested subscribers
        /// receive.
        /// </summary>
        protected void OnFileActionRequested(string projectPath, string args)
        {
            OnFileActionRequested(new ObjectEventArgs<Tuple<string, string>>(new Tuple<string, string>(projectPath, args)));
        }

        protected void OnExecuteRequested(ObjectEventArgs<Tuple<string, InputState>> e)
        {
            executeRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Packs the module name and possibly null input state into the tuple payload for
        /// executeRequested.
        /// </summary>
        protected void OnExecuteRequested(string moduleName, InputState inputState)
        {
            OnExecuteRequested(new ObjectEventArgs<Tuple<string, InputState>>(new Tuple<string, InputState>(moduleName, inputState)));
        }


        #endregion
    }
}
