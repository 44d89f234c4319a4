/// <summary>
/// The image of a command, apart from the rest of CommandBase, which uses no WPF, so that the tests compile it without
/// this part.
/// </summary>
internal abstract partial class CommandBase
{
    public System.Windows.Media.ImageSource Image { get; private set; }
}
