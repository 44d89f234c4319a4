namespace Morph.Actions
{
	using System.Windows;

	using Morph.Controls;
	using Morph.CSContracts;
	using Morph.CSContracts.Actions;
	using Morph.CSContracts.Parameters;
	using Morph.Wpf.Common.Utils;

	using Views;

	/// <summary>
	/// A control for the action CallPython.
	/// </summary>
	internal partial class CallPythonActionControl : ActionEditorBase
	{
		#region Construction and Initialization
		/// <summary>
		/// Initializes a new instance of the CallPythonActionControl class.
		/// </summary>
		public CallPythonActionControl()
		{
			this.InitializeComponent();

			// Options are built from every CallPythonMode value, and Mode reads and writes them by
			// index, so the enum values must run 0, 1, 2… in the same order as the options.
			this.rsMode.SetEnumOptionsExcept<CallPythonMode>(null);
			this.ctlArguments.HideListOption();
		}

		private void control_Loaded(object sender, RoutedEventArgs e)
		{
			this.ctlScriptPath.ShowOpenButton(this.Localize(ResourceStrings.GetString(548616504)), this.GetProject(), this.GetModule(), this.GetFirstInput(), this.OpenScriptFileLocation);
		}
		#endregion

		#region Properties
		public CallPythonAction CastedAction => (CallPythonAction)this.Action;

		/// <summary>
		/// Gets or sets the TypifiedPath of the script.
		/// </summary>
		private TypifiedPath ScriptPath
		{
			get
			{
				return this.ctlScriptPath.TypifiedPath;
			}

			set
			{
				this.ctlScriptPath.SetTypifiedPathWithColumnNames(value, this.GetFirstInput());
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the input dataset is passed to the Python script as the stdin input.
		/// </summary>
		private bool PassInputDatasetToScript
		{
			get
			{
				// IsChecked.Value throws if the check box is in the indeterminate (null) state.
				return this.chkPassInputDatasetToScript.IsChecked.Value;
			}

			set
			{
				this.chkPassInputDatasetToScript.IsChecked = value;
			}
		}

		/// <summary>
		/// Gets or sets the mode how the call is performed.
		/// </summary>
		private CallPythonMode Mode
		{
			get
			{
				// The selected index is cast straight to the enum. An index with no matching
				// value, such as -1 for no selection, is not checked here.
				return (CallPythonMode)(this.rsMode.SelectedIndex);
			}

			set
			{
				this.rsMode.SelectedIndex = (int)value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the Python script is declared to have side effects.
		/// </summary>
		private bool HasSideEffects
		{
			get
			{
				return this.chkHasSideEffects.IsChecked.Value;
			}

			set
			{
				this.chkHasSideEffects.IsChecked = value;
			}
		}

		/// <summary>
		/// Gets or sets the kind of Python environment that is assumed for the Python script.
		/// </summary>
		private PythonEnvironmentType PythonEnvironmentType
		{
			get
			{
				if (this.rbPythonEnvironmentDefault.IsChecked.Value)
				{
					return PythonEnvironmentType.Default;
				}

				// Any state other than Default being checked reads as Venv, including when neither
				// button is checked.
				return PythonEnvironmentType.Venv;
			}

			set
			{
				// A value other than Default or Venv leaves both radio buttons as they were.
				if (value == PythonEnvironmentType.Default)
				{
					this.rbPythonEnvironmentDefault.IsChecked = true;
				}
				else if (value == PythonEnvironmentType.Venv)
				{
					this.rbPythonEnvironmentVenv.IsChecked = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the virtual environment path.
		/// </summary>
		private TypifiedPath VirtualEnvPath
		{
			get
			{
				return this.ctlVirtualEnvPath.TypifiedPath;
			}

			set
			{
				this.ctlVirtualEnvPath.SetTypifiedPathWithColumnNames(value, this.GetFirstInput());
			}
		}

		/// <summary>
		/// Gets or sets the working directory mode.
		/// </summary>
		private CallPythonWorkingDirectoryMode WorkingDirectoryMode
		{
			get
			{
				if (this.rbWorkingDirectoryCurrentProject.IsChecked.Value)
				{
					return CallPythonWorkingDirectoryMode.CurrentProject;
				}

				if (this.rbWorkingDirectoryPythonScript.IsChecked.Value)
				{
					return CallPythonWorkingDirectoryMode.PythonScript;
				}

				// Other is the fallback both when reading and when writing the mode.
				return CallPythonWorkingDirectoryMode.Other;
			}

			set
			{
				if (value == CallPythonWorkingDirectoryMode.CurrentProject)
				{
					this.rbWorkingDirectoryCurrentProject.IsChecked = true;
				}
				else if (value == CallPythonWorkingDirectoryMode.PythonScript)
				{
					this.rbWorkingDirectoryPythonScript.IsChecked = true;
				}
				else
				{
					this.rbWorkingDirectoryOther.IsChecked = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the working directory path.
		/// </summary>
		private TypifiedPath WorkingDirectory
		{
			get
			{
				return this.ctlWorkingDirectory.TypifiedPath;
			}

			set
			{
				this.ctlWorkingDirectory.SetTypifiedPathWithColumnNames(value, this.GetFirstInput());
			}
		}

		/// <summary>
		/// Gets or sets the arguments.
		/// </summary>
		private TypifiedText Arguments
		{
			get
			{
				return this.ctlArguments.TypifiedText;
			}

			set
			{
				this.ctlArguments.SetValueWithColumns(value, this.GetFirstInput());
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the stdout of the Python script are converted into status messages.
		/// </summary>
		private bool ConvertStdoutIntoStatusMessages
		{
			get
			{
				return this.chkConvertStdoutIntoStatusMessages.IsChecked.Value;
			}

			set
			{
				this.chkConvertStdoutIntoStatusMessages.IsChecked = value;
			}
		}
		#endregion

		#region Public Overwrites
		#region IActionControl members
		/// <summary>
		/// Takes the properties from the Action to the UI.
		/// </summary>
		public override void ShowPropertiesOverride()
		{
			// The controls get clones of the action's values. Apply later assigns the control's
			// current objects back to the action.
			this.ScriptPath = this.CastedAction.ScriptPath.Clone();
			this.PassInputDatasetToScript = this.CastedAction.PassInputDatasetToScript;

			this.Mode = this.CastedAction.Mode;

			this.HasSideEffects = this.CastedAction.HasSideEffects;

			this.PythonEnvironmentType = this.CastedAction.PythonEnvironmentType;

			this.VirtualEnvPath = this.CastedAction.VirtualEnvPath.Clone();

			this.WorkingDirectoryMode = this.CastedAction.WorkingDirectoryMode;

			this.WorkingDirectory = this.CastedAction.WorkingDirectory.Clone();

			this.Arguments = this.CastedAction.Arguments.Clone();
			
			this.ConvertStdoutIntoStatusMessages = this.CastedAction.ConvertStdoutIntoStatusMessages;

			// This call is needed because the radio handlers do nothing while initializing.
			this.SetAvailabilityOfControls();
		}

		/// <summary>
		/// Applies the changes done in this control back to the action.
		/// </summary>
		public override void Apply()
		{
			this.CastedAction.ScriptPath = this.ScriptPath;
			this.CastedAction.PassInputDatasetToScript = this.PassInputDatasetToScript;
			this.CastedAction.Mode = this.Mode;
			this.CastedAction.HasSideEffects = this.HasSideEffects;

			this.CastedAction.PythonEnvironmentType = this.PythonEnvironmentType;
			// Without a virtual environment, the path is stored as a fresh TypifiedPath(true)
			// rather than the hidden control's value. GetPropertyChangesOverride likewise compares
			// the path only for Venv.
			if (this.CastedAction.PythonEnvironmentType == PythonEnvironmentType.Venv)
			{
				this.CastedAction.VirtualEnvPath = this.VirtualEnvPath;
			}
			else
			{
				this.CastedAction.VirtualEnvPath = new TypifiedPath(true);
			}

			this.CastedAction.WorkingDirectoryMode = this.WorkingDirectoryMode;
			// Only the Other mode keeps a working directory path. The other modes store a fresh
			// TypifiedPath(true).
			if (this.CastedAction.WorkingDirectoryMode == CallPythonWorkingDirectoryMode.Other)
			{
				this.CastedAction.WorkingDirectory = this.WorkingDirectory;
			}
			else
			{
				this.CastedAction.WorkingDirectory = new TypifiedPath(true);
			}

			this.CastedAction.Arguments = this.Arguments;
			
			this.CastedAction.ConvertStdoutIntoStatusMessages = this.ConvertStdoutIntoStatusMessages;
		}

		/// <summary>
		/// Sets the available and not available properties in propertyChanges.
		/// </summary>
		/// <param name="propertyChanges">The instance where the property changes are to be returned.</param>
		public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
		{
			if (!this.ScriptPath.Equals(this.CastedAction.ScriptPath))
			{
				propertyChanges.AddItem(nameof(CallPythonAction.ScriptPath), this.CastedAction.ScriptPath, this.ScriptPath);
			}

			if (this.PassInputDatasetToScript != this.CastedAction.PassInputDatasetToScript)
			{
				propertyChanges.AddItem(nameof(CallPythonAction.PassInputDatasetToScript), this.CastedAction.PassInputDatasetToScript, this.PassInputDatasetToScript);
			}

			if (this.Mode != this.CastedAction.Mode)
			{
				propertyChanges.AddItem(nameof(CallPythonAction.Mode), this.CastedAction.Mode, this.Mode);
			}

			if (this.HasSideEffects != this.CastedAction.HasSideEffects)
			{
				propertyChanges.AddItem(nameof(CallPythonAction.HasSideEffects), this.CastedAction.HasSideEffects, this.HasSideEffects);
			}

			if (this.PythonEnvironmentType != this.CastedAction.PythonEnvironmentType)
			{
				propertyChanges.AddItem(nameof(CallPythonAction.PythonEnvironmentType), this.CastedAction.PythonEnvironmentType, this.PythonEnvironmentType);
			}

			// As in Apply, the path is compared only when it would be stored.
			if (this.PythonEnvironmentType == PythonEnvironmentType.Venv && !this.VirtualEnvPath.Equals(this.CastedAction.VirtualEnvPath))
			{
				propertyChanges.AddItem(nameof(CallPythonAction.VirtualEnvPath), this.CastedAction.VirtualEnvPath, this.VirtualEnvPath);
			}

			if (this.WorkingDirectoryMode != this.CastedAction.WorkingDirectoryMode)
			{
				propertyChanges.AddItem(nameof(CallPythonAction.WorkingDirectoryMode), this.CastedAction.WorkingDirectoryMode, this.WorkingDirectoryMode);
			}

			if (this.WorkingDirectoryMode == CallPythonWorkingDirectoryMode.Other && !this.WorkingDirectory.Equals(this.CastedAction.WorkingDirectory))
			{
				propertyChanges.AddItem(nameof(CallPythonAction.WorkingDirectory), this.CastedAction.WorkingDirectory, this.WorkingDirectory);
			}

			if (!this.Arguments.Equals(this.CastedAction.Arguments))
			{
				propertyChanges.AddItem(nameof(CallPythonAction.Arguments), this.CastedAction.Arguments, this.Arguments);
			}
			
			if (!this.ConvertStdoutIntoStatusMessages.Equals(this.CastedAction.ConvertStdoutIntoStatusMessages))
			{
				propertyChanges.AddItem(nameof(CallPythonAction.ConvertStdoutIntoStatusMessages), this.CastedAction.ConvertStdoutIntoStatusMessages, this.ConvertStdoutIntoStatusMessages);
			}
		}
		#endregion
		#endregion

		#region Private Methods
		#region Event Handlers
		private void SetAvailabilityOfControls()
		{
			WpfUtil.SetVisibility(this.PythonEnvironmentType == PythonEnvironmentType.Venv, this.ctlVirtualEnvPath);

			WpfUtil.SetVisibility(this.WorkingDirectoryMode == CallPythonWorkingDirectoryMode.Other, this.ctlWorkingDirectory);

			// Showing or hiding the path controls changes the height, so the container is resized.
			this.Container.Resize();
		}

		private void rbWorkingDirectory_Checked(object sender, RoutedEventArgs e)
		{
			// The Checked events also fire while ShowPropertiesOverride assigns the radio buttons.
			// They are skipped then, and visibility is worked out once at the end of that method.
			if (!this.isRefreshing)
			{
				this.SetAvailabilityOfControls();
			}
		}

		private void rbPythonEnvironment_Checked(object sender, RoutedEventArgs e)
		{
			if (!this.isRefreshing)
			{
				this.SetAvailabilityOfControls();
			}
		}
		
		private void OpenScriptFileLocation(Project proj, ParameterCollection parameters)
		{
			// The project and parameters passed in are ignored. The location opened is taken from
			// the path in the control.
			this.ctlScriptPath.OpenFileLocation();
		}
		#endregion
		#endregion
	}
}
