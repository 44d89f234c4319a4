/*
 * Edits the settings of a hierarchy path action. ShowPropertiesOverride copies the action's values
 * into two key-column combos, a pair of path-type radio buttons, a labels-column combo and a
 * reverse checkbox. GetPropertyChangesOverride compares each control with the action and records
 * every difference as old and new values. Apply writes the control values back to the action. The
 * labels column is shown, compared and written only while the label path type is selected. The
 * radio buttons' Checked handlers redo control visibility unless isRefreshing is set.
 */
using System.Windows;

using Morph.CSContracts;
using Morph.CSContracts.Actions;

using Morph.Wpf.Common.Utils;

using Views;

namespace Morph.Actions
{
	/// <summary>
	/// Interaction logic for HierarchyPathActionControl.xaml
	/// </summary>
	internal partial class HierarchyPathActionControl : ActionEditorBase
	{
		public HierarchyPathActionControl()
		{
			InitializeComponent();
		}

	
		/// <summary>
		/// The cast throws if Action is not a HierarchyPathAction.
		/// </summary>
		public HierarchyPathAction CastedAction => (HierarchyPathAction)this.Action;


		public override void ShowPropertiesOverride()
		{
			if (this.Action.IsFirstInputCalculated == false)
			{
				// The note is appended to any existing prevalidation text, so the label becomes
				// visible once SetAvailabilityOfControls runs.
				this.lblPrevalidation.Text += Localize("  Note, that the composition of named columns will be available only after first record is received.");
			}

			cboPrimaryKeyColumnName.LoadItemsFromStrings(GetKnownColumns(this.CastedAction.PrimaryKeyColumnName), this.CastedAction.PrimaryKeyColumnName, false);

			cboParentKeyColumnName.LoadItemsFromStrings(GetKnownColumns(this.CastedAction.ParentKeyColumnName), this.CastedAction.ParentKeyColumnName, false);

			// Setting this checks a radio button, which can raise the Checked handlers below.
			this.PathType = this.CastedAction.PathType;
			
			cboLabelsColumnName.LoadItemsFromStrings(GetKnownColumns(this.CastedAction.LabelsColumnName), this.CastedAction.LabelsColumnName, false);

			this.ReversePaths = this.CastedAction.ReversePaths;

			// Runs after PathType and the prevalidation text are set, because visibility depends
			// on both.
			this.SetAvailabilityOfControls();
			
			Container.Resize();
			
		}
		public override void SetInitialFocus()
		{
			this.cboPrimaryKeyColumnName.Focus();
		}

		public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
		{
			if (this.PrimaryKeyColumnName != this.CastedAction.PrimaryKeyColumnName)
			{
				propertyChanges.AddItem("PrimaryKeyColumnName", this.CastedAction.PrimaryKeyColumnName, this.PrimaryKeyColumnName);
			}
			if (this.ParentKeyColumnName != this.CastedAction.ParentKeyColumnName)
			{
				propertyChanges.AddItem("ParentKeyColumnName", this.CastedAction.ParentKeyColumnName, this.ParentKeyColumnName);
			}
			if (this.PathType != this.CastedAction.PathType)
			{
				propertyChanges.AddItem("PathType", this.CastedAction.PathType, this.PathType);
			}
			// While key paths are selected the labels combo is hidden, so its value is not
			// reported as a change.
			if (this.PathType == HierarchyPathType.Labels && this.LabelsColumnName != this.CastedAction.LabelsColumnName)
			{
				propertyChanges.AddItem("LabelsColumnName", this.CastedAction.LabelsColumnName, this.LabelsColumnName);
			}
			if (this.ReversePaths != this.CastedAction.ReversePaths)
			{
				propertyChanges.AddItem("ReversePaths", this.CastedAction.ReversePaths, this.ReversePaths);
			}

		}

		public override void Apply()
		{
			this.CastedAction.PrimaryKeyColumnName = this.PrimaryKeyColumnName;
			this.CastedAction.ParentKeyColumnName = this.ParentKeyColumnName;
			this.CastedAction.PathType = this.PathType;
			// When key paths are chosen, the action's stored LabelsColumnName is left unchanged.
			if (this.PathType == HierarchyPathType.Labels)
			{
				this.CastedAction.LabelsColumnName = this.LabelsColumnName;
			}
			this.CastedAction.ReversePaths = this.ReversePaths;
		}

		private void SetAvailabilityOfControls()
		{
			WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblPrevalidation.Text), new UIElement[] {this.lblPrevalidation});

			WpfUtil.SetVisibility(this.PathType == HierarchyPathType.Labels, new UIElement[] {this.cboLabelsColumnName});
		}

		private string PrimaryKeyColumnName => this.cboPrimaryKeyColumnName.SelectedValue;

		private string ParentKeyColumnName => this.cboParentKeyColumnName.SelectedValue;
		
		private HierarchyPathType PathType
		{
			// Key paths are the fallback: any state other than a checked label button, including
			// an unset one, reads as PrimaryKeys. IsChecked.Value throws if the button is indeterminate.
			get => (this.rbLabels.IsChecked.Value) ? HierarchyPathType.Labels : HierarchyPathType.PrimaryKeys;
			set
			{
				// Only the matching button is set to checked, and this setter never clears the
				// other one.
				if (value == HierarchyPathType.Labels)
					this.rbLabels.IsChecked = true;
				else
					this.rbKeys.IsChecked = true;
			}
		}

		private string LabelsColumnName => this.cboLabelsColumnName.SelectedValue;

		public bool ReversePaths
		{
			// IsChecked.Value throws if the checkbox is indeterminate.
			get => chkReversePaths.IsChecked.Value;
			set => chkReversePaths.IsChecked = value;
		}

		private void rbLabels_Checked(object sender, RoutedEventArgs e)
		{
			// While isRefreshing is set, visibility is not recomputed on a radio button change.
			if (!isRefreshing)
			{
				this.SetAvailabilityOfControls();
			}
		}

		private void rbKeys_Checked(object sender, RoutedEventArgs e)
		{
			if (!isRefreshing)
			{
				this.SetAvailabilityOfControls();
			}
		}
	}
}
