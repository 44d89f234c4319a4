/*
 * Wraps a catalog item command for data binding, copying its name and action icon into properties
 * that raise change notifications. The command is set only by the constructor, and setting it
 * refreshes both values at once. Refresh can be called again later to pick up changes to the
 * command's name or action.
 */
using Morph.CSContracts.Catalog.Commands;
using System.ComponentModel;
using System.Windows.Media;

internal sealed class CatalogItemCommandViewModel : INotifyPropertyChanged
{
    private CatalogItemCommandBase? _command;
    private ImageSource? _image;
    private string _name = string.Empty;

    public CatalogItemCommandViewModel(CatalogItemCommandBase command)
    {
        Command = command;
    }

    public void Refresh()
    {
        // A null command clears both properties, so bound views show nothing rather than stale
        // values.
        if (Command != null)
        {
            Name = Command.Name;
            Image = IconLibrary.GetActionImage(Command.Action);
            return;
        }

        Name = string.Empty;
        Image = null;
    }

    public CatalogItemCommandBase? Command
    {
        get
        {
            return _command;
        }
        private set
        {
            _command = value;
            // Each assignment refreshes, so Name and Image both raise PropertyChanged even when
            // their values are unchanged.
            Refresh();
        }
    }

    public string Name
    {
        get
        {
            return _name;
        }
        private set
        {
            // Notifies on every set without comparing to the old value.
            _name = value;
            OnPropertyChanged(ResourceStrings.ResolveString(548613903));
        }
    }

    public ImageSource? Image
    {
        get
        {
            return _image;
        }
        private set
        {
            _image = value;
            OnPropertyChanged(ResourceStrings.ResolveString(548656417));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        PropertyChanged?.Invoke(this, e);
    }

    private void OnPropertyChanged(string propertyName)
    {
        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }
}
