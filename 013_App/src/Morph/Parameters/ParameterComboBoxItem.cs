/*
 * Wraps a parameter for display in a combo box: the name, label and display value are read
 * straight from the parameter, and the icon comes from a lookup on its runtime type. IsMissing
 * affects only DisplayName.
 */
namespace Morph.Parameters;

using System.Windows.Media;

using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

internal class ParameterComboBoxItem(ParameterBase parameter) {
	public ParameterBase Parameter { get; private set; } = parameter;
	public bool IsMissing { get; set; }
	public string Name => Parameter.Name;
	public string Label => Parameter.Label;
	/// <summary>
	/// Recomputed on every read, not cached.
	/// </summary>
	public ImageSource? Image => GetParameterImage(Parameter);
	public string DisplayName => Name.FormatAsMissing(IsMissing);
	public string DisplayValue => Parameter.DisplayValue;

	#region ToString

	/// <summary>
	/// Returns the bare Name, without the missing-state formatting that DisplayName applies.
	/// </summary>
	public override string ToString() {
		return Name;
	}

	#endregion

	#region Static methods

	public static ImageSource? GetParameterImage(ParameterBase parameter) {
		var type = parameter.GetType();
		return GetParameterImage(type);
	}

	/// <summary>
	/// Matches exact types with ==, so a subclass of a listed type returns null just like any
	/// unlisted type; file and folder path parameters share one icon.
	/// </summary>
	public static ImageSource? GetParameterImage(Type type) {
		if (type == typeof(TextParameter))
			return Res.Image.Parameter_TextBox_16;

		if (type == typeof(DateParameter))
			return Res.Image.Parameter_Date_16;

		if (type == typeof(CalculatedParameter))
			return Res.Image.Parameter_Wizard_16;

		if (type == typeof(FilePathParameter) || type == typeof(FolderPathParameter))
			return Res.Image.Parameter_Folder_16;

		if (type == typeof(CheckBoxParameter))
			return Res.Image.Parameter_CheckBox_16;

		if (type == typeof(FixedListParameter))
			return Res.Image.Parameter_Dropdown_16;

		if (type == typeof(MultipleChoiceParameter))
			return Res.Image.Parameter_Multiple_Choice_16;

		if (type == typeof(FileUploadsParameter))
			return Res.Image.Parameter_Upload_16;

		if (type == typeof(ColumnSelectorParameter))
			return Res.Image.Parameter_Column_Picker_16;

		return null;
	}

	#endregion
}
