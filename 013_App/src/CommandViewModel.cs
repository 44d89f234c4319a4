/*
 * Wraps a command for binding. Command, Name and Image have private setters that store the value
 * and then raise PropertyChanged, so a bound view refreshes. Only the constructor sets Command,
 * and Name starts empty.
 */
using System.ComponentModel;
using System.Windows.Media;

internal sealed partial class CommandViewModel
    : INotifyPropertyChanged
{
    public CommandViewModel(CommandBase Command)
        => this.Command = Command;

    public CommandBase Command
    {
        get;
        private set
        {
            field = value;
            NotifyPropertyChanged();
        }
    }

    public string Name
    {
        get;
        private set
        {
            field = value;
            NotifyPropertyChanged(nameof(Name));
        }
    } = string.Empty;

    /// <summary>
    /// Image has no initializer, so it stays null until it is set.
    /// </summary>
    public ImageSource Image
    {
        get;
        private set
        {
            field = value;
            NotifyPropertyChanged(nameof(Image));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}
