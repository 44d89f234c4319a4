/*
 * Edits a JobBase in a modal dialog. ShowJobDialog creates the dialog with the job, and
 * window_Loaded copies the job's values into the controls through ShowProperties. OK runs Validate
 * and then Apply to write the values back before closing with a true result. Changing the project
 * path reloads the project file into _project, which feeds the parameters control and the
 * result-table combo box. SetAvailabilityOfControls recomputes which controls are enabled and
 * visible whenever the disabled switch, the result-table check box or the edited parameter
 * collection changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Scheduler;
using CollectionUtil = Morph.CSContracts.Util.CollectionUtil;

namespace Morph.Launcher.Jobs
{
	internal partial class JobDialog : Dialog
	{
		#region Variables

		/// <summary>
		/// Project read from the current path, or null when the path is empty, the file is missing
		/// or reading it throws. The parameters control, the result-table combo box and the
		/// parameter visibility all read it.
		/// </summary>
		private Project _project;

		/// <summary>
		/// Placeholder shown as the first combo entry. Selecting it stores an empty result table
		/// name on the job (see ResultTableName).
		/// </summary>
		private const string DefaultResultTableName = "<Default>";

		#endregion


		#region Public Properties

		public JobBase Job { get; set; }

		#endregion

		#region Constructors

		public JobDialog()
		{
			InitializeComponent();

			Loaded += window_Loaded;
		}

		#endregion

		#region Dialog Overrides

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			// Lets the user resize the window freely instead of fitting it to its content.
			SizeToContent = SizeToContent.Manual;
			ResizeMode = ResizeMode.CanResizeWithGrip;
		}

		#endregion

		#region Event Handling

		#region Dialog

		private void window_Loaded(object sender, EventArgs e)
		{
			WpfUtil.RemoveWindowMinimizeButton(this);
			WpfUtil.RemoveWindowMaximizeButton(this);

			// This runs on Loaded rather than in the constructor, because ShowJobDialog sets Job
			// through an object initializer, which only takes effect after the constructor
			// returns.
			ShowProperties();

			Activate();
		}

		#endregion
		#region Settings

		private void ftbProject_TextChanged(object sender, TextChangedEventArgs e)
		{
			ChangeProject();
		}
		private void ftbProject_FileNameChanged(object sender, EventArgs e)
		{
			ChangeProject();
		}

		private void btnOpen_Click(object sender, RoutedEventArgs e)
		{
			OpenProject();
		}

		private void tsDisabled_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetAvailabilityOfControls();
		}

		private void chkShowResultTable_CheckedUnchecked(object sender, RoutedEventArgs e)
		{
			SetAvailabilityOfControls();
		}

		#endregion

		#region Parameters

		private void jobParameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			SetAvailabilityOfControls();
		}

		#endregion

		#region Dialog Buttons

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// If any check fails, the dialog stays open and Job is left unchanged.
			if (!Validate()) return;

			Apply();

			DialogResult = true;
		}

		#endregion

		#endregion

		#region Methods

		#region Private

		private void ChangeProject()
		{
			SetOpenButtonAvailability();

			LoadProject(ProjectPath);
			ctlParameters.SetProject(_project);
			InitializeResultTableComboBox();

			SetAvailabilityOfControls();
		}

		/// <summary>
		/// Any exception while reading leaves _project null instead of propagating, so a partly
		/// typed or unreadable path simply shows no project.
		/// </summary>
		private void LoadProject(string filePath)
		{
			if (!string.IsNullOrEmpty(filePath))
			{
				try
				{
					if (File.Exists(filePath))
					{
						_project = new Project();
						_project.ReadFile(filePath);
					}
					else
					{
						_project = null;
					}
				}
				catch (Exception)
				{
					_project = null;
				}
			}
			else
			{
				_project = null;
			}
		}

		/// <summary>
		/// The list starts with the placeholder, followed by the default module's tables. Example:
		/// with ShowResultTable checked and ResultTableName empty, "&lt;Default&gt;" is selected.
		/// With it unchecked, the placeholder is selected whatever name is stored. Without a
		/// project the combo is cleared, including the placeholder.
		/// </summary>
		private void InitializeResultTableComboBox()
		{
			var defaultResultTable = new Table(DefaultResultTableName);

			var tables = new List<Table>{defaultResultTable};

			if (_project != null)
			{
				tables.AddRange(_project.DefaultModule.Tables);
				
				var tableNames = tables.Select(obj => obj.Name).ToList();

				if (Job.ShowResultTable)
				{
					string selectedTableName = string.IsNullOrEmpty(Job.ResultTableName)
						? DefaultResultTableName
						: Job.ResultTableName;

					cboResultTable.Initialize(tableNames, selectedTableName);
				}
				else
				{
					cboResultTable.Initialize(tableNames, defaultResultTable.Name);
				}
			}
			else
			{
				cboResultTable.Clear();
			}
		}

		private void OpenProject()
		{
			try
			{
				string filePath = ftbProject.FileName;

				// This is thrown into the catch below, so a missing file produces the same error
				// box as a failed open.
				if (!File.Exists(filePath)) throw new Exception("Could not find the file '" + filePath + "'.");

				Global.OpenFileInDesktopApp(filePath, null);
			}
			catch (Exception ex)
			{
				MessageBoxHelper.ErrorMessageBox("Cannot open file. An error has occured:\r\n" + ex.Message);
			}
		}

		private void SetAvailabilityOfControls()
		{
			bool active = !IsDisabled;

			WpfUtil.EnableControls(active, ftbProject, txtNote, chkShowResultTable, ctlParameters, ctlSchedule);
			WpfUtil.EnableControls(active && ShowResultTable, cboResultTable);

			SetOpenButtonAvailability();

			// Visibility depends on the project's declared parameters, while enabling the prompt
			// check box depends on the job parameter list held by ctlParameters.
			bool hasParameters = _project != null && _project.DefaultModule.Parameters.Count > 0;

			WpfUtil.SetVisibility(!hasParameters, tbNoParameters);
			WpfUtil.SetVisibility(hasParameters, chkPromptParameters, ctlParameters, tbParameters);
			WpfUtil.EnableControls(active && !CollectionUtil.IsListNullOrEmpty(ctlParameters.JobParameters), chkPromptParameters);
		}

		private void SetOpenButtonAvailability()
		{
			btnOpen.IsEnabled = !IsDisabled && !string.IsNullOrEmpty(ftbProject.FileName);
		}

		private void ShowProperties()
		{
			IsDisabled = Job.IsDisabled;

			ProjectPath = Job.ProjectPath;
			Note = Job.Note;
			ShowResultTable = Job.ShowResultTable;
			CloseOnSuccess = Job.CloseOnSuccess;
			PromptParameters = Job.PromptParameters;

			ctlSchedule.Job = Job;
			ctlSchedule.ShowProperties();

			LoadProject(ProjectPath);
			ctlParameters.SetProject(_project);
			InitializeResultTableComboBox();
			
			// The job's parameters are edited as a clone, and the job only receives the edited
			// collection in Apply.
			ctlParameters.JobParameters = Job.Parameters.Clone();
			ctlParameters.JobParameters.CollectionChanged += jobParameters_CollectionChanged; // Not added in prev. method to prevent sudden call while initializing the parameter control

			ctlTags.Job = Job;
			ctlTags.ShowProperties();

			SetAvailabilityOfControls();
		}

		/// <summary>
		/// Checks run in the order settings, result table, parameters, scheduling, and stop at the
		/// first failure. Each check gets a callback that switches to the tab holding the invalid
		/// input.
		/// </summary>
		public bool Validate()
		{
			if (!ftbProject.Validate(true, ShowSettingsTab)) return false;

			if (ShowResultTable && !cboResultTable.ValidateRequired("Result table", null)) return false;

			if (!ctlParameters.Validate(ShowParametersTab)) return false;

			if (!ctlSchedule.Validate(ShowSchedulingTab)) return false;

			return true;
		}

		private void Apply()
		{
			Job.ProjectPath = ProjectPath;
			Job.Note = Note;
			Job.ShowResultTable = ShowResultTable;
			Job.ResultTableName = ResultTableName;
			Job.CloseOnSuccess = CloseOnSuccess;
			Job.PromptParameters = PromptParameters;
			// The handler is detached before the collection is handed to the job, so the job's
			// collection no longer calls back into this dialog.
			ctlParameters.JobParameters.CollectionChanged -= jobParameters_CollectionChanged;
			Job.Parameters = ctlParameters.JobParameters;

			ctlSchedule.Apply();
			ctlTags.Apply();

			// Enable or Disable is called last, after the settings, schedule and tags have been
			// applied.
			if (IsDisabled) Job.Disable();
			else Job.Enable();
		}

		private void ShowSettingsTab()
		{
			tabControl.SelectedItem = tbiSettings;
		}

		private void ShowParametersTab()
		{
			tabControl.SelectedItem = tbiParameters;
		}

		private void ShowSchedulingTab()
		{
			tabControl.SelectedItem = tbiScheduling;
		}

		#endregion

		#endregion

		#region Properties

		private bool IsDisabled
		{
			// Switch index 1 means disabled and index 0 means enabled.
			get { return tsDisabled.SelectedIndex == 1; }
			set { tsDisabled.SelectedIndex = value ? 1 : 0; }
		}

		private string ProjectPath
		{
			get { return ftbProject.FileName; }
			set { ftbProject.FileName = value; }
		}

		private string Note
		{
			get { return txtNote.Text; }
			set { txtNote.Text = value; }
		}

		private bool ShowResultTable
		{
			get { return chkShowResultTable.IsChecked.Value; }
			set { chkShowResultTable.IsChecked = value; }
		}

		private string ResultTableName
		{
			get
			{
				// Index 0 is the placeholder and maps to an empty string.
				// InitializeResultTableComboBox maps an empty name back to the placeholder.
				return cboResultTable.SelectedIndex == 0 ? string.Empty : cboResultTable.SelectedValue;
			}
		}

		private bool CloseOnSuccess
		{
			get { return chkCloseOnSuccess.IsChecked.Value; }
			set { chkCloseOnSuccess.IsChecked = value; }
		}

		private bool PromptParameters
		{
			get { return chkPromptParameters.IsChecked.Value; }
			set { chkPromptParameters.IsChecked = value; }
		}

		#endregion

		#region Static Public Methods

		public static bool ShowJobDialog(JobBase job)
		{
			// ShowDialog returns false or null when the dialog is not confirmed, so only an
			// explicit true counts as accepted.
			bool? result = new JobDialog { Job = job }.ShowDialog();

			return result == true;
		}

		#endregion
	}
}
