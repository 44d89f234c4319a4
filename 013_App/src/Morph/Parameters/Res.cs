using System.Windows.Media;
using Morph.CSContracts.Util;

namespace Morph.Parameters;

/// <summary>
/// The image resources of the parameter icons (the generated resource class ParameterComboBoxItem reads), each loaded
/// by its resource name; an image that the desktop does not hold loads as the blank placeholder (ImageLoader).
/// </summary>
internal static class Res
{
	internal static class Image
	{
		public static ImageSource Parameter_TextBox_16 => ImageLoader.GetImage(nameof(Parameter_TextBox_16));
		public static ImageSource Parameter_Date_16 => ImageLoader.GetImage(nameof(Parameter_Date_16));
		public static ImageSource Parameter_Wizard_16 => ImageLoader.GetImage(nameof(Parameter_Wizard_16));
		public static ImageSource Parameter_Folder_16 => ImageLoader.GetImage(nameof(Parameter_Folder_16));
		public static ImageSource Parameter_CheckBox_16 => ImageLoader.GetImage(nameof(Parameter_CheckBox_16));
		public static ImageSource Parameter_Dropdown_16 => ImageLoader.GetImage(nameof(Parameter_Dropdown_16));
		public static ImageSource Parameter_Multiple_Choice_16 => ImageLoader.GetImage(nameof(Parameter_Multiple_Choice_16));
		public static ImageSource Parameter_Upload_16 => ImageLoader.GetImage(nameof(Parameter_Upload_16));
		public static ImageSource Parameter_Column_Picker_16 => ImageLoader.GetImage(nameof(Parameter_Column_Picker_16));
	}
}
