/*
 * A WPF control that lists call parameters, each a name with a typed value, and edits them against
 * the parameter definitions of a project's start module or of a module. A list bound through Items
 * becomes one row per call parameter. Once the row containers exist, each name box gets the known
 * parameter names, and each value editor is set up according to AllowColumns and AllowFirstValue.
 * Subclasses implement adding, removing and reordering rows, and user edits raise PropertyChanged.
 * Validate checks every row before the caller accepts the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.Util;
using Views;

namespace Morph.Actions
{
	internal abstract partial class CallParametersControlBase
	{
		/// <summary>
		/// Stays null until SetProject or SetModule supplies definitions; while null, name boxes
		/// offer only each row's own name and Add is disabled.
		/// </summary>
		protected ParameterCollection _parameters;
		private bool _allowColumns;
		private bool _allowFirstValue;
		/// <summary>
		/// Rebuilt on each Items assignment: one pair per definition that has a row with the same
		/// name, in definition order, pairing it with that row's value.
		/// </summary>
		protected List<Tuple<ParameterBase, TypifiedText>> _prevCallParameters = new();

		public CallParametersControlBase()
		{
			this.InitializeComponent();
			// The setter calls the abstract SetAssignText, so the subclass override runs inside
			// this base constructor, before the derived constructor body.
			this.AllowColumns = false;
			// Row controls can only be found once the generator has built the containers, so rows
			// are configured from this event and not when Items is assigned.
			ctlParameters.ItemContainerGenerator.StatusChanged += this.ctlParameters_ItemContainerGenerator_StatusChanged;
			(ctlParameters.Items as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged += this.ctlParameters_CollectionChanged;
		}

		public ActionContainer Container { get; set; }

		public MetaDataset MetaDataset { get; set; }

		public Project Project { get; private set; }

		public Module Module { get; private set; }

		private void ctlParameters_ItemContainerGenerator_StatusChanged(object sender, System.EventArgs e)
		{
			// The event also fires for other generator states; only ContainersGenerated guarantees
			// the row templates exist.
			if (ctlParameters.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				foreach (CallParameterBase parameter in ctlParameters.Items)
				{
					MissableItemComboBox pns = WpfUtil.FindItemControl<MissableItemComboBox>(ctlParameters, parameter, "pnsParameterName", true);
					// With no definitions and a row named "X", the box lists only "X"; otherwise
					// it lists every non-calculated definition name, with the row's name selected.
					pns.LoadItemsFromStrings(CallParametersControlBase.GetKnownParameterNames(_parameters, parameter.ParameterName), parameter.ParameterName, false);

					Views.ParameterEditor2 ctl = WpfUtil.FindItemControl<Views.ParameterEditor2>(ctlParameters, parameter, "ctlValue", true);
					ctl.SetFilePath(Container != null ? Container.GetProjectFilePath() : string.Empty);
					if (_allowColumns)
					{
						ctl.ListOptionText = WpfUtil.UseColumnAssignText;
						// The row's current value is passed along with the dataset, so MetaDataset
						// must be set whenever AllowColumns is true.
						ctl.SetListValues(MetaDataset.GetKnownColumnNames(MetaDataset, parameter.Value.Value));
					}
					else
					{
						ctl.HideListOption();
					}

					if (_allowFirstValue)
					{
						ctl.LoadColumnNames(MetaDataset);
					}
					else
					{
						ctl.HideFilterOption();
					}
				}
			}
		}

		private void ctlParameters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Only Add and Remove are handled here; replacing ItemsSource is covered by the Items
			// setter, which calls SetAvailabilityOfControls itself.
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ||
				e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
			{
				this.SetAvailabilityOfControls();
			}
		}

		private void btnReorder_Click(object sender, RoutedEventArgs e)
		{
			// PropertyChanged is raised only when the subclass reports that the order changed.
			if (this.Reorder())
			{
				this.OnPropertyChanged(System.EventArgs.Empty);
			}
		}

		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			this.AddItem();
			// Adding a row changes the content height, so the hosting container is asked to
			// resize.
			this.Container?.Resize();
			this.OnPropertyChanged(System.EventArgs.Empty);
		}

		private void btnRemove_Click(object sender, RoutedEventArgs e)
		{
			// Each remove button's Tag holds the call parameter of its row.
			ImageButton btn = (ImageButton)sender;
			this.RemoveItem((CallParameterBase)btn.Tag);
			this.Container?.Resize();
			this.OnPropertyChanged(System.EventArgs.Empty);
		}

		private void cboParameterName_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			MissableItemComboBox cbo = (MissableItemComboBox)sender;
			CallParameterBase cp = (CallParameterBase)cbo.Tag;
			Views.ParameterEditor2 ctlValue = WpfUtil.FindItemControl<Views.ParameterEditor2>(ctlParameters, cp, "ctlValue", true);
			if (ctlValue != null)
			{
				ctlValue.ParameterName = cbo.SelectedValue;
				if (_parameters != null)
				{
					ParameterBase parameter = _parameters.FindByName(cbo.SelectedValue);
					if (parameter != null)
					{
						// The editor kind comes from the definition; only the Custom kind also
						// goes through ConfigureCustomHelper, which does nothing unless
						// overridden.
						var type = GetHelperTypeForParameter(parameter);
						ctlValue.SetParameterKind(type);
						if (type == HelperKind.Custom)
						{
							ConfigureCustomHelper(ctlValue, parameter);
						}
					}
				}
			}

			// The note refresh and notification run even when no editor was found or the name
			// matches no definition.
			this.ShowNote(cbo);

			this.OnPropertyChanged(System.EventArgs.Empty);
		}

		private void ctlValue_TypeOrValueChanged(object sender, System.EventArgs e)
		{
			OnPropertyChanged(System.EventArgs.Empty);
		}

		private Control FindFirstParameterNameControl(string parameterName)
		{
			// Returns the first row with the name; uniqueness validation uses it to focus a
			// duplicate.
			CallParameterBase call = this.Items.FirstOrDefault(i => i.ParameterName == parameterName);
			if (call != null)
			{
				return WpfUtil.FindItemControl<MissableItemComboBox>(ctlParameters, call, "pnsParameterName", false);
			}
			return null;
		}


		#region Protected Methods
		protected abstract CallParameterBase AddItem();

		protected abstract void RemoveItem(CallParameterBase item);

		protected abstract bool Reorder();

		protected virtual HelperKind GetHelperTypeForParameter(ParameterBase parameter)
		{
			return Views.ParameterEditor2.GetParameterKind(parameter);
		}

		protected virtual void ConfigureCustomHelper(Views.ParameterEditor2 ctlValue, ParameterBase parameter)
		{
		}

		protected abstract void SetAssignText();

		protected abstract string ValidationParameterMessage { get; }
		#endregion

		#region Public Methods

		public void SetAvailabilityOfControls()
		{
			// Example: with three non-calculated definitions, three rows disable Add and two rows
			// enable it. Reorder needs at least two rows.
			bool allowAdd = _parameters != null && ctlParameters.Items.Count < _parameters.ExceptCalculated().Count;
			this.btnAdd.IsEnabled = allowAdd;
			this.btnReorder.IsEnabled = ctlParameters.Items.Count > 1;
		}

		public void SetProject(Project project)
		{
			Project = project;
			tbParameter.Text = Localizer.Localize("No file selected");
			if (Project != null)
			{
				tbParameter.Text = string.Format(Localizer.Localize("Parameters for file {0}"), Project.FileName);
			}
			// A null project clears the definitions; refreshing the items control regenerates rows
			// so the name boxes reload.
			_parameters = Project?.StartModule.Parameters;
			WpfUtil.RefreshItemsControl(ctlParameters);
			this.SetAvailabilityOfControls();
		}

		public void SetModule(Module module)
		{
			Module = module;
			tbParameter.Text = Localizer.Localize("No file selected");
			if (Module != null)
			{
				tbParameter.Text = string.Format(Localizer.Localize("Parameters for file {0}"), Module.Name);
			}
			_parameters = Module?.Parameters;
			WpfUtil.RefreshItemsControl(ctlParameters);
			this.SetAvailabilityOfControls();
		}

		public void SetValueHeaderText(string text)
		{
			tbValue.Text = text;
		}
		#endregion

		#region Private Methods

		private void SavePrevCallParameters()
		{
			// Cleared first so entries from an earlier list never survive.
			_prevCallParameters = [];
			if (_parameters != null && Items != null)
			{
				foreach (var design in _parameters)
				{
					// Rows whose names match no definition are left out; if names repeat, only the
					// first matching row is recorded.
					CallParameterBase cp = Items.FirstOrDefault(cp => cp.ParameterName == design.Name);
					if (cp != null)
					{
						_prevCallParameters.Add(new Tuple<ParameterBase, TypifiedText>(design, cp.Value));
					}
				}
			}
		}


		private void ShowNote(MissableItemComboBox cboParameterName)
		{
			// With no definitions loaded, the existing note is left untouched.
			if (!CollectionUtil.IsListNullOrEmpty(_parameters))
			{
				CallParameterBase param = (CallParameterBase)cboParameterName.Tag;
				NoteLinkView tbNote = WpfUtil.FindItemControl<NoteLinkView>(ctlParameters, param, "tbNote", true);
				tbNote.Note = string.Empty;
				ParameterBase parameter = _parameters.FindByName(param.ParameterName);
				if (parameter != null)
				{
					tbNote.Note = parameter.Note;
				}
				// The note is hidden when empty, and the container resizes because the row height
				// changes.
				WpfUtil.SetVisibility(!string.IsNullOrEmpty(tbNote.Note), tbNote);
				Container?.Resize();
			}
		}


		#endregion

		#region Public Methods


		/// <summary>
		/// The result is false in the following error scenarios:
		/// - parameter name is empty
		/// - value is empty
		/// - more than 1 call parameter uses the same name
		/// </summary>
		/// <returns></returns>
		public bool Validate()
		{
			// All parameter names need to be nonempty
			foreach (CallParameterBase call in this.Items)
			{
				// Rows are checked in order; the first failing row gets focus, an error is shown,
				// and checking stops.
				if (string.IsNullOrWhiteSpace(call.ParameterName))
				{
					ControlsUtil.FocusItemControl(ctlParameters, call, "pnsParameterName");
					MessageDialogs.ShowError(Localizer.Localize(ValidationParameterMessage), this);
					return false;
				}

				// Only Text and Expression values must be non-blank; values of any other type pass
				// even when empty. A blank Text value gets the list-or-text message, and a blank
				// Expression gets the calculation message.
				if (HelperUtil.IsOneOf(call.Value.Type, TypifiedTextType.Text, TypifiedTextType.Expression) && string.IsNullOrWhiteSpace(call.Value.Value))
				{
					ControlsUtil.FocusItemControl(ctlParameters, call, "ctlValue");
					MessageDialogs.ShowError(
						HelperUtil.IsOneOf(call.Value.Type, TypifiedTextType.Text, TypifiedTextType.None) ?
							Localizer.Localize("Please provide a text value or select a value from the list") :
							Localizer.Localize("Please enter a calculation above it"), this);
					return false;
				}
			}

			// All call parameters should have unique parameter names
			if (!ValidationHelper.ValidateUnique(this.Items.Select(cp => cp.ParameterName).ToList(), this.FindFirstParameterNameControl,
				Localizer.Localize("There are two parameters with name {0}, please change one of them"),
				Localizer.Localize("Duplicate call parameter name {0} found"), null))
			{
				return false;
			}
			return true;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the source of all CallParameters
		/// </summary>
		public IEnumerable<CallParameterBase> Items
		{
			get => (IEnumerable<CallParameterBase>)ctlParameters.ItemsSource;
			set
			{
				// Clearing first forces a full rebind even when the same collection instance is
				// assigned again.
				ctlParameters.ItemsSource = null;
				ctlParameters.ItemsSource = value;
				// The snapshot is taken after binding so it reflects the new rows.
				this.SavePrevCallParameters();
				this.SetAvailabilityOfControls();
			}
		}
		/// <summary>
		/// If true, users will be allowed to select a column to pass to the selected parameter.
		/// </summary>
		public bool AllowColumns
		{
			get => _allowColumns;
			set
			{
				_allowColumns = value;
				// The flag is stored before SetAssignText runs, so the override sees the new
				// value; rows that already exist are reconfigured only when containers are
				// generated again.
				this.SetAssignText();
			}
		}

		public bool AllowFirstValue
		{
			get => _allowFirstValue;
			set
			{
				_allowFirstValue = value;
				this.SetAssignText();
			}
		}
		#endregion

		#region Events

		public event System.EventHandler PropertyChanged;

		#endregion

		#region Event Handlers

		protected virtual void OnPropertyChanged(System.EventArgs e)
		{
			PropertyChanged?.Invoke(this, e);
		}

		public static IEnumerable<string> GetKnownParameterNames(ParameterCollection parameters, string knownParameterName)
		{
			if (parameters == null)
			{
				// A single-item list keeps the row's current name selectable when no definitions
				// are loaded.
				return new SingleItemList<string>(knownParameterName);
			}
			else
			{
				return parameters.ExceptCalculated().Names;
			}
		}
		#endregion
	}
}
