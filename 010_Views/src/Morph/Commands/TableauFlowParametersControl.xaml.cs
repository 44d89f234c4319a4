/*
 * Edits the list of Tableau flow parameters passed to a flow, one row per item with a name combo
 * box and a value editor. SetParameters stores the flow parameters and builds a name-sorted
 * ParameterCollection from them, which supplies the name choices, the notes and the limit on added
 * rows. InitializeFlowParameters then fills Items with one row per flow parameter. Once the list
 * has generated its row containers, each row's name box is loaded and its value editor is set up
 * from the matching flow parameter. Every user edit raises PropertyChanged, and adding or removing
 * rows also asks Container to resize.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Actions;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Tableau.Models;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Commands;
using Views;

namespace Morph.Commands;

/// <summary>
/// Interaction logic for TableauFlowParametersControl.xaml
/// </summary>
internal partial class TableauFlowParametersControl : UserControl
{
	/// <summary>
	/// Text parameters built from _flowParameters in SetParameters; null until then.
	/// </summary>
	protected ParameterCollection _parameters;
	/// <summary>
	/// When null, SetUpValueControl keeps whatever value type a row already has instead of choosing
	/// one from a flow parameter.
	/// </summary>
	private FlowParameter[] _flowParameters;

	public TableauFlowParametersControl()
	{
		InitializeComponent();

		// Row controls can only be found once their containers exist, so they are wired from the
		// generator's status event and not from here.
		ctlParameters.ItemContainerGenerator.StatusChanged += ctlParameters_ItemContainerGenerator_StatusChanged;
		((INotifyCollectionChanged)ctlParameters.Items).CollectionChanged += ctlParameters_CollectionChanged;
	}

	public ActionContainer Container { get; set; }
	public MetaDataset MetaDataset { get; set; }

	private void ctlParameters_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
	{
		// Earlier statuses are ignored because FindItemControl needs the generated row containers.
		if (ctlParameters.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
		{
			foreach (CallParameterBase parameter in ctlParameters.Items)
			{
				MissableItemComboBox ctlName = WpfUtil.FindItemControl<MissableItemComboBox>(ctlParameters, parameter, "ctlName", true);
				// The row's current name is passed along with the known names of _parameters.
				ctlName.LoadItemsFromStrings(CallParametersControlBase.GetKnownParameterNames(_parameters, parameter.ParameterName), parameter.ParameterName, false);

				Views.ParameterEditor2 ctlValue = WpfUtil.FindItemControl<Views.ParameterEditor2>(ctlParameters, parameter, "ctlValue", true);
				SetUpValueControl(ctlValue, parameter.ParameterName);
			}
		}
	}

	private void ctlParameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		// Only adds and removes change the row count that the button state depends on.
		if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
		{
			SetAvailabilityOfControls();
		}
	}

	private void btnReorder_Click(object sender, RoutedEventArgs e)
	{
		// PropertyChanged is raised only when the dialog returns true.
		if (ListReorderDialog<TableauFlowParameter>.Show(Items, "ctlName", null, Localizer.Localize<CallParametersControlBase>(nameof(btnReorder_Click)), null, null, Window.GetWindow(this)))
		{
			OnPropertyChanged(EventArgs.Empty);
		}
	}

	private void btnAdd_Click(object sender, RoutedEventArgs e)
	{
		// A new row has no name yet and starts with a plain text value.
		TableauFlowParameter newItem = new(TypifiedTextType.Text);

		Items.Add(newItem);

		Container?.Resize();
		OnPropertyChanged(EventArgs.Empty);
	}

	private void btnRemove_Click(object sender, RoutedEventArgs e)
	{
		// The remove button's Tag holds the row item it belongs to.
		ImageButton btnRemove = (ImageButton)sender;

		Items.Remove((TableauFlowParameter)btnRemove.Tag);

		Container?.Resize();
		OnPropertyChanged(EventArgs.Empty);
	}

	private void cboParameterName_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		MissableItemComboBox cboParameterName = (MissableItemComboBox)sender;
		CallParameterBase param = (CallParameterBase)cboParameterName.Tag;

		// The value editor of the same row is looked up through the item in the combo box's Tag.
		Views.ParameterEditor2 ctlValue = WpfUtil.FindItemControl<Views.ParameterEditor2>(ctlParameters, param, "ctlValue", true);
		if (ctlValue != null)
		{
			ctlValue.ParameterName = cboParameterName.SelectedValue;

			if (_parameters != null)
			{
				// If the chosen name is a known parameter, its kind is applied to the editor
				// before the list or text option is chosen.
				ParameterBase? parameter = _parameters.FindByName(cboParameterName.SelectedValue);
				if (parameter != null)
				{
					ctlValue.SetParameterKind(Views.ParameterEditor2.GetParameterKind(parameter));
				}
			}

			SetUpValueControl(ctlValue, cboParameterName.SelectedValue);
		}

		ShowNote(cboParameterName);
		OnPropertyChanged(EventArgs.Empty);
	}

	private void ctlValue_TypeOrValueChanged(object sender, EventArgs e)
	{
		OnPropertyChanged(EventArgs.Empty);
	}

	/// <summary>
	/// Returns the name control of the first item with the given parameter name.
	/// </summary>
	/// <param name="parameterName"></param>
	/// <returns></returns>
	private Control FindFirstParameterNameControl(string parameterName)
	{
		// Only the first match is returned when several rows share a name.
		CallParameterBase? call = Items.FirstOrDefault(b => b.ParameterName == parameterName);
		if (call != null)
		{
			return WpfUtil.FindItemControl<MissableItemComboBox>(ctlParameters, call, "ctlName", false);
		}

		return null;
	}

	private void SetUpValueControl(Views.ParameterEditor2 ctlValue, string parameterName)
	{
		if (_flowParameters != null)
		{
			// SingleOrDefault throws if two flow parameters share the same name.
			FlowParameter matchingFlowParameter = _flowParameters.SingleOrDefault(b => b.Name == parameterName);
			if (matchingFlowParameter != null)
			{
				// A List domain offers the flow parameter's values, a Boolean offers True and
				// False, and anything else gets free text.
				if (matchingFlowParameter.DomainType == FlowParameterDomainType.List)
				{
					ctlValue.HideTextOption();
					ctlValue.ShowListOption();

					// The key combines the framework name, the dataset and the parameter name.
					ctlValue.ListOptionText = $"{Framework.Name}_{nameof(MetaDataset)}_{MetaDataset.Dataset}_{nameof(FlowParameter)}_{parameterName}";
					ctlValue.SetListValues(matchingFlowParameter.Values.ToList());

					// List the control switches from custom text to content menu. We change the value to the first content menu item. 
					if (ctlValue.TypifiedText.Type == TypifiedTextType.Text)
					{
						ctlValue.TypifiedText.Type = TypifiedTextType.ReadOnlyContentMenu;
						// The value becomes the first allowed value, or null when the list is
						// empty.
						ctlValue.TypifiedText.Value = !CollectionUtil.IsListNullOrEmpty(matchingFlowParameter.Values) ? matchingFlowParameter.Values[0] : null;
						ctlValue.ReloadValue();
					}
				}
				else if (matchingFlowParameter.Type == FlowParameterType.Boolean)
				{
					ctlValue.HideTextOption();
					ctlValue.ShowListOption();

					ctlValue.ListOptionText = $"{Framework.Name}_{nameof(MetaDataset)}_{MetaDataset.Dataset}_{nameof(FlowParameter)}_{parameterName}";
					ctlValue.SetListValues(new List<string> {"True", "False"});

					// List the control switches from custom text to content menu. We change the value to the first content menu item. 
					if (ctlValue.TypifiedText.Type == TypifiedTextType.Text)
					{
						ctlValue.TypifiedText.Type = TypifiedTextType.ReadOnlyContentMenu;
						// For example, a Boolean row that still holds plain text becomes a content
						// menu value of "True".
						ctlValue.TypifiedText.Value = "True";
						ctlValue.ReloadValue();
					}
				}
				else
				{
					ctlValue.HideListOption();
					ctlValue.ShowTextOption();

					// List control switches from content menu back to custom text. We again remove the content menu item.
					if (ctlValue.TypifiedText.Type == TypifiedTextType.ReadOnlyContentMenu)
					{
						ctlValue.TypifiedText.Type = TypifiedTextType.Text;
						ctlValue.TypifiedText.Value = string.Empty;
						ctlValue.ReloadValue();
					}
				}
			}
		}
		else
		{
			// Without flow parameters, a content-menu value gets a one-entry list holding its
			// current value so that it stays visible.
			if (ctlValue.TypifiedText.Type == TypifiedTextType.ReadOnlyContentMenu)
			{
				ctlValue.HideTextOption();
				ctlValue.ShowListOption();

				ctlValue.ListOptionText = $"{Framework.Name}_{nameof(MetaDataset)}_{MetaDataset.Dataset}_{nameof(FlowParameter)}_{parameterName}";
				ctlValue.SetListValues(new[] {ctlValue.TypifiedText.Value});
			}
			else
			{
				ctlValue.HideListOption();
				ctlValue.ShowTextOption();
			}
		}

		// Column names are loaded in every branch.
		ctlValue.LoadColumnNames(MetaDataset);
	}

	public void SetAvailabilityOfControls()
	{
		// Add needs fewer rows than non-calculated parameters: with 3 rows and 4 such parameters
		// it is still possible. It further needs MetaDataset.IsCalculated to return true.
		bool available = _parameters != null && (ctlParameters.Items.Count < _parameters.ExceptCalculated().Count);
		if (available)
		{
			available = MetaDataset.IsCalculated(MetaDataset);
		}
		btnAdd.IsEnabled = available;
		// Reordering needs at least two rows.
		btnReorder.IsEnabled = ctlParameters.Items.Count > 1;
	}

	private void ShowNote(MissableItemComboBox cboParameterName)
	{
		// With no parameters, the note is left unchanged.
		if (!CollectionUtil.IsListNullOrEmpty(_parameters))
		{
			CallParameterBase param = (CallParameterBase)cboParameterName.Tag;
			NoteLinkView ctlParameterAndNote = WpfUtil.FindItemControl<NoteLinkView>(ctlParameters, param, "PopupParameterAndNote", true);
			// Cleared first so that the note of a previously chosen name does not remain.
			ctlParameterAndNote.Note = string.Empty;
			ParameterBase parameter = _parameters.FindByName(param.ParameterName);
			if (parameter != null)
			{
				ctlParameterAndNote.Note = parameter.Note;
			}
			// An empty note hides the link, and Container is resized because the row height
			// changes.
			WpfUtil.SetVisibility(!string.IsNullOrEmpty(ctlParameterAndNote.Note), ctlParameterAndNote);
			Container?.Resize();
		}
	}

	public void SetParameters(FlowParameter[] flowParameters)
	{
		_flowParameters = flowParameters;

		// Each flow parameter becomes a text parameter with its value and its description as the
		// note. A null array makes the whole chain null, which yields an empty collection.
		_parameters = _flowParameters?.Select(b => new TextParameter(b.Name, b.Value) { Note = b.Description })
												  .OrderBy(b => b.Name).ToArray() is { } array
			? new ParameterCollection(array)
			: new ParameterCollection();

		// Refreshing regenerates the rows, so the status handler reloads names and editors against
		// the new parameters.
		WpfUtil.RefreshItemsControl(ctlParameters);
		SetAvailabilityOfControls();
	}

	/// <summary>
	/// Fills the items with all flow parameters, sorted by name. A flow parameter whose name matches a parameter 
	/// of the module refers to that parameter; a list parameter without such a match uses the list of values.
	/// </summary>
	public void InitializeFlowParameters()
	{
		// Existing rows are discarded, including any manual edits.
		Items.Clear();

		if (_flowParameters != null)
		{
			foreach (FlowParameter flowParameter in _flowParameters.OrderBy(b => b.Name))
			{
				TableauFlowParameter newItem = new(flowParameter.Name, new TypifiedText());
				Items.Add(newItem);

				// With no Container there is no match. A matching module parameter makes the value
				// refer to that parameter by name.
				ParameterBase? matchingParameter = Container?.Action.Module.Parameters.FindByName(flowParameter.Name);
				if (matchingParameter != null)
				{
					newItem.Value.Type = TypifiedTextType.ParameterName;
					newItem.Value.Value = matchingParameter.Name;
				}
				else
				{
					if (flowParameter.DomainType == FlowParameterDomainType.List)
					{
						// Gets the content-menu type without a value; other non-matching rows keep
						// a default TypifiedText.
						newItem.Value.Type = TypifiedTextType.ReadOnlyContentMenu;
					}
				}
			}
		}

		SetAvailabilityOfControls();
	}

	public TableauFlowParameterCollection Items
	{
		// Null until a collection is assigned.
		get => (TableauFlowParameterCollection)ctlParameters.ItemsSource;
		set
		{
			ctlParameters.ItemsSource = null; // forces the view to refresh
			ctlParameters.ItemsSource = value;
			SetAvailabilityOfControls();
		}
	}

	public event EventHandler PropertyChanged;

	/// <summary>
	/// Raised with EventArgs.Empty for any edit, without naming the property that changed.
	/// </summary>
	protected virtual void OnPropertyChanged(EventArgs e)
	{
		PropertyChanged?.Invoke(this, e);
	}
}
