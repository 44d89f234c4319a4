using Morph.CSContracts.Transformations;

namespace Editors
{
	/// <summary>
	/// Editor for the dataset name of a test transformation.
	/// </summary>
	public sealed partial class DatasetNameEditor : TransformationEditorBase
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DatasetNameEditor"/> class.
		/// </summary>
		public DatasetNameEditor()
		{
			InitializeComponent();
			// The six fixed dataset names are added in this order; the order is the order shown in
			// the list.
			DatasetCombo.Items.Add(ResourceStrings.Get(-272390966));
			DatasetCombo.Items.Add(ResourceStrings.Get(-272390917));
			DatasetCombo.Items.Add(ResourceStrings.Get(-272391023));
			DatasetCombo.Items.Add(ResourceStrings.Get(-272391038));
			DatasetCombo.Items.Add(ResourceStrings.Get(-272391002));
			DatasetCombo.Items.Add(ResourceStrings.Get(-272389294));
		}

		#endregion // Constructors

		#region Methods

		/// <summary>
		/// Gets the edited test transformation.
		/// </summary>
		public TestTransformation GetTestTransformation()
		{
			return (TestTransformation)GetTransformation();
		}

		/// <summary>
		/// Shows the properties of the transformation.
		/// </summary>
		public override void ShowPropertiesOverride()
		{
			SetDatasetName(GetTestTransformation().DatasetName);
		}

		/// <summary>
		/// Records the changed properties.
		/// </summary>
		public override void GetPropertyChangesOverride(DifferenceSink changes)
		{
			// A change is recorded only when the value differs, so an unchanged selection adds no
			// undo entry.
			if (GetDatasetName() != GetTestTransformation().DatasetName)
			{
				changes.AddProperty(ResourceStrings.Get(-272389302), GetTestTransformation().DatasetName, GetDatasetName());
			}
		}

		/// <summary>
		/// Applies the edited values to the transformation.
		/// </summary>
		public override void Apply()
		{
			GetTestTransformation().DatasetName = GetDatasetName();
		}

		/// <summary>
		/// Validates the editor.
		/// </summary>
		public override bool Validate()
		{
			if (!DatasetCombo.ValidateSelection(ResourceStrings.Get(-272389276), null))
			{
				return false;
			}
			return true;
		}

		private string GetDatasetName()
		{
			if (DatasetCombo.SelectedValue == null)
			{
				// With no selection the name is an empty string, never null.
				return string.Empty;
			}
			return DatasetCombo.SelectedValue.ToString();
		}

		private void SetDatasetName(string value)
		{
			// A value that matches none of the items leaves nothing selected.
			DatasetCombo.SelectedValue = value;
		}

		#endregion // Methods
	}
}
