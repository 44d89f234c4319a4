/// <summary>
/// The image of a command (moved out of ComboBoxCommand.cs, the text unchanged: the rest of CommandBase uses no WPF, so
/// the tests compile it without this part).
/// </summary>
internal abstract partial class CommandBase
{
    public System.Windows.Media.ImageSource Image { get; private set; }
}
