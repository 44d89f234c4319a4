using System.ComponentModel;
using System.Runtime.CompilerServices;

internal sealed partial class CommandViewModel
{
    private void NotifyPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Shows the command as it now stands (after an editor changed it in place): its name and image.
    /// </summary>
    public void UpdateData()
    {
        Name = Command.Name;
        Image = Command.Image;
    }
}
