namespace Morph.Actions
{
	using System;
	using System.Linq;
	using System.Windows;

	using Morph.CSContracts;
	using Morph.CSContracts.Actions;
	using Morph.CSContracts.Parameters;
	using Morph.Wpf.Common.Utils;

	using Views;

	/// <summary>
	/// A control for the action CallWithAnotherTable.
	/// </summary>
	internal partial class CallWithAnotherTableActionControl : ActionEditorBase
	{
		#region Construction and Initialization
		/// <summary>
		/// Initializes a new instance of the CallWithAnotherTableActionControl class.
		/// </summary>
		public CallWithAnotherTableActionControl()
		{
			this.InitializeComponent();
		}
		#endregion

		#region Properties
		public CallWithAnotherTableAction CastedAction => (CallWithAnotherTableAction)this.Action;

		/// <summary>
		/// Gets or sets the callable unit definition.
		/// </summary>
		private CallableUnitDefinition CallableUnitDefinition
		{
			get
			{
				return this.ctlCallableUnitDefinition.CallableUnitDefinition;
			}

			set
			{
				this.ctlCallableUnitDefinition.CallableUnitDefinition = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the default name for the result table is used.
		/// </summary>
		private bool UseDefaultResultTable
		{
			get
			{
				// Entry 0 of the result list stands for the default result table name. Any other
				// entry names a table explicitly.
				return this.cboResultTable.GetSelectedIndex() == 0;
			}
		}

		/// <summary>
		/// Gets the name of the result table.
		/// </summary>
		private string ResultTableName
		{
			get
			{
				return this.cboResultTable.GetSelectedTableName();
			}
		}

		/// <summary>
		/// Gets the other table.
		/// </summary>
		private Table OtherTable
		{
			get
			{
				return this.cboOtherTable.GetSelectedTable();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a result dataset of a virtual processing unit is appended to the input dataset as some additional column(s).
		/// Only for call of a virtual processing unit.
		/// </summary>
		private bool AppendResultDatasetToInput
		{
			get
			{
				return this.chkAppendResultDatasetToInput.IsChecked.Value;
			}

			set
			{
				this.chkAppendResultDatasetToInput.IsChecked = value;
			}
		}

		/// <summary>
		/// Gets or sets the call parameters.
		/// </summary>
		private CallParameterCollection CallParameters
		{
			get
			{
				return this.ctlParameters.CallParameters;
			}

			set
			{
				this.ctlParameters.CallParameters = value;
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
			this.CallableUnitDefinition = this.CastedAction.CallableUnitDefinition.Clone();
			CallActionControl.InitializeResultTableComboBox(this.cboResultTable, this.ctlCallableUnitDefinition, this.CastedAction.UseDefaultResultTable, this.CastedAction.ResultTableName);

			// A stored name whose table object is not resolved is loaded by name instead of by
			// table object.
			if (!String.IsNullOrEmpty(this.CastedAction.OtherTableName) && this.CastedAction.OtherTable == null)
			{
				this.cboOtherTable.LoadTables(this.GetModule().Tables, this.CastedAction.OtherTableName, this.Action.Table, true, null);
			}
			else
			{
				this.cboOtherTable.LoadTables(this.GetModule().Tables, this.CastedAction.OtherTable, this.Action.Table, null);
			}

			// The parameter control gets a project or module only when the definition has resolved
			// one. An unresolved one leaves it unset, and PreValidate shows a warning instead.
			if (this.ctlCallableUnitDefinition.Type == CallableUnitType.Project && this.ctlCallableUnitDefinition.Project != null)
			{
				this.ctlParameters.SetProject(this.ctlCallableUnitDefinition.Project);
			}
			else if (this.ctlCallableUnitDefinition.Type == CallableUnitType.Module && this.ctlCallableUnitDefinition.Module != null)
			{
				this.ctlParameters.SetModule(this.ctlCallableUnitDefinition.Module);
			}

			this.AppendResultDatasetToInput = this.CastedAction.AppendResultDatasetToInput;
			
			this.CallParameters = this.CastedAction.CallParameters.Clone();

			// This runs last, because it reads the definition control and the parameter control
			// after both are filled.
			this.PreValidate();
		}

		/// <summary>
		/// Applies the changes done in this control back to the action.
		/// </summary>
		public override void Apply()
		{
			this.CastedAction.CallableUnitDefinition = this.CallableUnitDefinition;
			this.CastedAction.OtherTable = this.OtherTable;
			this.CastedAction.UseDefaultResultTable = this.UseDefaultResultTable;
			// The name is kept only for an explicit result table. With the default, it is stored
			// as null.
			this.CastedAction.ResultTableName = !this.CastedAction.UseDefaultResultTable ? this.ResultTableName: null;
			this.CastedAction.AppendResultDatasetToInput = this.AppendResultDatasetToInput;
			this.CastedAction.CallParameters = this.CallParameters;
		}

		/// <summary>
		/// Sets the available and not available properties in propertyChanges.
		/// </summary>
		/// <param name="propertyChanges">The instance where the property changes are to be returned.</param>
		public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
		{
			if (!this.CallableUnitDefinition.Equals(this.CastedAction.CallableUnitDefinition))
			{
				propertyChanges.AddItem("CallableUnitDefinition", this.CastedAction.CallableUnitDefinition, this.CallableUnitDefinition);
			}

			if (this.UseDefaultResultTable != this.CastedAction.UseDefaultResultTable)
			{
				propertyChanges.AddItem("UseDefaultResultTable", this.CastedAction.UseDefaultResultTable, this.UseDefaultResultTable);
			}

			// The name is compared only when it is stored, which matches Apply.
			if (!this.UseDefaultResultTable && this.ResultTableName != this.CastedAction.ResultTableName)
			{
				propertyChanges.AddItem("ResultTableName", this.CastedAction.ResultTableName, this.ResultTableName);
			}

			if (this.OtherTable != this.CastedAction.OtherTable)
			{
				propertyChanges.AddItem("OtherTable", this.CastedAction.OtherTable, this.OtherTable);
				// The name entry is added only when a table is selected. Clearing the table
				// records only OtherTable.
				if (this.OtherTable != null)
				{
					propertyChanges.AddItem("OtherTableName", this.CastedAction.OtherTableName, this.OtherTable.Name);
				}
			}

			if (this.AppendResultDatasetToInput != this.CastedAction.AppendResultDatasetToInput)
			{
				propertyChanges.AddItem("AppendResultDatasetToInput", this.CastedAction.AppendResultDatasetToInput, this.AppendResultDatasetToInput);
			}
			
			// The comparison is order sensitive, so reordering the parameters counts as a change.
			// Null parameters in the control are treated as unchanged.
			if (this.CallParameters != null && !this.CallParameters.SequenceEqual(this.CastedAction.CallParameters, new CallParameterComparer()))
			{
				propertyChanges.AddItem("CallParameters", this.CastedAction.CallParameters, this.CallParameters);
			}
		}

		/// <summary>
		/// Sets the initial focus to an appropriate control.
		/// </summary>
		public override void SetInitialFocus()
		{
			this.ctlCallableUnitDefinition.Focus();
		}
		#endregion

		#region Container access
		/// <summary>
		/// Gets or sets a reference to the ActionControl's base ActionBase instance inside the relevant Action.
		/// </summary>
		public override ActionBase Action
		{
			get
			{
				return base.Action;
			}
			set
			{
				base.Action = value;
				// The parameter control takes its metadata from the action's first input, or null
				// when the action is cleared.
				this.ctlParameters.MetaDataset = value?.FirstInput;
			}
		}

		/// <summary>
		/// Gets or sets a container that contains the ActionControl.
		/// </summary>
		public override ActionContainer Container
		{
			get
			{
				return base.Container;
			}
			set
			{
				base.Container = value;
				// This is forwarded after base.Container is set, so the children receive the new
				// container.
				this.ctlCallableUnitDefinition.Container = this.Container;
				this.ctlParameters.Container = this.Container;
			}
		}
		#endregion
		#endregion

		#region Private Methods
		private void PreValidate()
		{
			this.lblPrevalidation1.Text = string.Empty;

			// This is shown only when the module has exactly one table and no other table is named
			// yet.
			if (this.GetModule().Tables.Count == 1 && string.IsNullOrEmpty(this.CastedAction.OtherTableName))
			{
				this.lblPrevalidation1.Text = String.Format(this.Localize(ResourceStrings.GetString(548610642)), this.GetModule().TypeName);
			}

			WpfUtil.SetVisibility(!String.IsNullOrEmpty(this.lblPrevalidation1.Text), this.lblPrevalidation1);

			this.lblPrevalidation2.Text = String.Empty;

			if (this.ctlCallableUnitDefinition.Type == CallableUnitType.Project)
			{
				// This warns when a project file is named but no project could be resolved from
				// it. The Callback branch does the same for a module name.
				if (this.ctlCallableUnitDefinition.Project == null && !String.IsNullOrEmpty(this.CallableUnitDefinition.ProjectFileName.Value))
				{
					this.lblPrevalidation2.Text = this.Localize(ResourceStrings.GetString(548611279));
				}
			}
			else if (this.ctlCallableUnitDefinition.Type == CallableUnitType.Module)
			{
				if (this.ctlCallableUnitDefinition.Module == null && !String.IsNullOrEmpty(this.CallableUnitDefinition.ModuleName.Value))
				{
					this.lblPrevalidation2.Text = this.Localize(ResourceStrings.GetString(548611191));
				}
			}

			WpfUtil.SetVisibility(!String.IsNullOrEmpty(this.lblPrevalidation2.Text), this.lblPrevalidation2);

			this.ctlParameters.SetAvailabilityOfControls();

			// The warning tiles may have appeared or disappeared, so the container is resized.
			this.Container.Resize();
		}

		#region Events
		private void ctlCallableUnitDefinition_PropertyChanged(object sender, EventArgs e)
		{
			// With a resolved project, every change of the definition re-initializes the
			// parameters and the result list. For callbacks, this happens only when the module
			// differs from the one the parameter control already has.
			if (this.ctlCallableUnitDefinition.Type == CallableUnitType.Project && this.ctlCallableUnitDefinition.Project != null)
			{
				this.ctlParameters.SetProject(this.ctlCallableUnitDefinition.Project);
				this.ctlParameters.InitializeCallParameters();
				// The result list is rebuilt from the action's saved result table settings, not
				// from the current selection.
				CallActionControl.InitializeResultTableComboBox(this.cboResultTable, this.ctlCallableUnitDefinition, this.CastedAction.UseDefaultResultTable, this.CastedAction.ResultTableName);
			}
			else if (this.ctlCallableUnitDefinition.Type == CallableUnitType.Module && this.ctlCallableUnitDefinition.Module != null && this.ctlParameters.Module != this.ctlCallableUnitDefinition.Module)
			{
				this.ctlParameters.SetModule(this.ctlCallableUnitDefinition.Module);
				this.ctlParameters.InitializeCallParameters();
				CallActionControl.InitializeResultTableComboBox(this.cboResultTable, this.ctlCallableUnitDefinition, this.CastedAction.UseDefaultResultTable, this.CastedAction.ResultTableName);
			}

			this.PreValidate();
		}
		#endregion
		#endregion
	}
}
