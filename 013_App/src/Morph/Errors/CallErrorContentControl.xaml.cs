/*
 * Shows the details of a CallError and lets the user jump to the called code. The constructor
 * fills the parameter list and labels the open button. The click handler then opens either a
 * module or a project, depending on whether the called location belongs to the current project.
 * Neither path opens anything itself: each ends in an event, either OpenModuleRequest (module name
 * plus InputState) or OpenProjectInNewInstanceRequest (project path plus argument string).
 * CreateInputState packs parameters with a result override into an InputState, and for a project
 * that state is written to a file under TempPath whose path goes into the arguments.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.InputState;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;


namespace Morph.Errors
{
    /// <summary>
    /// Компонент для отображения содержимого ошибки CallerError.
    /// </summary>
    internal partial class CallErrorContentControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Both fields are read again on every click, so the module-or-project decision is
        /// re-evaluated against the project given at construction.
        /// </summary>
        private CallError _error;
        private CSContracts.Project _proj;

        #endregion // Fields

        #region Constructors

        public CallErrorContentControl()
        {
            InitializeComponent();
        }

        public CallErrorContentControl(CallError error, Project proj) : this()
        {
            _error = error;
            _proj = proj;
            // The parameter caption and list are shown only when the error has parameters.
            // tbParameters.Text comes from the markup as a format string whose {0} is filled once
            // below: with the module name when the location is inside the project, otherwise with
            // the called project's file name, e.g. a ProjectPath of C:\Work\Calc.proj gives
            // Calc.proj.
            WpfUtil.SetVisibility(_error.HasParameters, tbParameters, scrlParameters);
            if (_error.HasParameters)
            {
                ctlParameters.ItemsSource = _error.Parameters;

                if (_error.CalledLocation.IsInProject(proj))
                {
                    tbParameters.Text = string.Format(tbParameters.Text, _error.CalledLocation.ModuleName);
                }
                else
                {
                    string calledModulePath = Path.GetFileName(_error.CalledLocation.ProjectPath);
                    tbParameters.Text = string.Format(tbParameters.Text, calledModulePath);
                }
            }

            // The caption follows the same IsInProject test that btnOpen_Click uses, so the label
            // matches the action taken.
            if (_error.CalledLocation != null)
            {
                if (_error.CalledLocation.IsInProject(_proj))
                    btnOpen.Text = "Open module";
                else
                    btnOpen.Text = "Open project";
            }
        }

        #endregion // Constructors

        #region Event Handlers

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            if (_error.CalledLocation != null)
            {
                if (_error.CalledLocation.IsInProject(_proj))
                    OpenModule();
                else
                    OpenProject();
            }
        }

        #endregion // Event Handlers

        #region Event Sourcing

        public event CSContracts.ObjectEventHandler<Tuple<string, string>> OpenProjectInNewInstanceRequest;

        public event CSContracts.ObjectEventHandler<Tuple<string, InputState>> OpenModuleRequest;

        protected virtual void OnOpenProjectInNewInstanceRequest(ObjectEventArgs<Tuple<string, string>> e)
        {
            if (OpenProjectInNewInstanceRequest != null)
                OpenProjectInNewInstanceRequest(this, e);
        }

        protected virtual void OnOpenProjectInNewInstanceRequest(string projectPath, string args)
        {
            OnOpenProjectInNewInstanceRequest(new ObjectEventArgs<Tuple<string, string>>(new Tuple<string, string>(projectPath, args)));
        }

        protected virtual void OnOpenModuleRequest(ObjectEventArgs<Tuple<string, InputState>> e)
        {
            if (OpenModuleRequest != null)
                OpenModuleRequest(this, e);
        }

        protected virtual void OnOpenModuleRequest(string moduleName, InputState inputState)
        {
            OnOpenModuleRequest(new ObjectEventArgs<Tuple<string, InputState>>(new Tuple<string, InputState>(moduleName, inputState)));
        }

        #endregion // Event Sourcing

        #region Overridables

        private void OpenProject()
        {
            // Подготавливаем параметры с входным состоянием
            string args = string.Empty;
            // CreateInputState returns null when no parameter has a result override; args then
            // stays empty and the new instance gets only the project path.
            InputState inputState = CreateInputState();
            if (inputState != null)
            {
                // A new Guid makes each file name distinct. The generated name itself contains a
                // space after 'InputState', which is why the path goes through WrapIfContains with
                // a space and a double quote before being appended to /inputstate:. With TempPath
                // left empty, Path.Combine yields just the file name, a path relative to the
                // current directory.
                string tempFile = Path.Combine(TempPath, string.Format("InputState {0}", Guid.NewGuid()));
                inputState.SaveFile(tempFile);
                args = "/inputstate:" + StringUtil.WrapIfContains(tempFile, " ", "\"");
            }

            // Делаем запрос на открытие другого проекта с задачей уровня хоста
            OnOpenProjectInNewInstanceRequest(_error.CalledLocation.ProjectPath, args);
        }

        private void OpenModule()
        {
            // Событие запрашивается только в нестандартном режиме, в стандартном открывается новый экземпляр MorphLauncher
            if (ErrorControlMode != ErrorControlMode.Launcher)
                OnOpenModuleRequest(_error.CalledLocation.ModuleName, CreateInputState());
            else
                OpenProject();
        }

        #endregion // Overridables

        #region Properties

        public string TempPath { get; set; } = string.Empty;

        private InputState CreateInputState()
        {
            if (_error.HasParameters)
            {
                // Only parameters whose ResultOverride is not None are copied. An InputState left
                // with no parameters is discarded and null returned, the same as when the error
                // has no parameters at all.
                InputState inputState = new InputState { ModuleName = _error.CalledLocation.ModuleName };
                foreach (var item in _error.Parameters)
                {
                    // Пустые параметры тоже передаем во входном состоянии - явно заданное их пустое значение
                    // можно отличить от ситуации, когда параметр не указан совсем
                    if (item.ResultOverride != Microsoft.FSharp.Core.FSharpOption<FSContracts.Cell>.None)
                        inputState.Parameters.Add(new InputParameter(item.Name, item.ResultOverride.Value));
                }
                if (!inputState.Parameters.IsListNullOrEmpty())
                    return inputState;
            }
            return null;
        }

        private ErrorControl ErrorControl
        {
            // Walks up from this control to the nearest ErrorControl on every access, so the
            // result reflects where the control currently sits in the tree.
            get { return this.FindParentByType<ErrorControl>(); }
        }

        private ErrorControlMode ErrorControlMode
        {
            get
            {
                ErrorControl errorControl = ErrorControl;
                if (errorControl != null)
                    return errorControl.Mode;
                return ErrorControlMode.ErrorsDialog;
            }
        }

        #endregion // Properties
    }
}
