/// <summary>
/// Editor contract exposing a readable and writable table font size.
/// </summary>
interface IActionEditor
{
	FontSizeSetting TableFontSize { get; set; }
}
