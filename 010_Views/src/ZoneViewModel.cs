/*
 * Wraps a catalog metric zone and a display name for binding. Only setting Zone raises
 * PropertyChanged, so a bound view doesn't see DisplayName changes made after binding.
 */
using System.ComponentModel;
using Morph.CSContracts.Catalog;

internal sealed class ZoneViewModel : INotifyPropertyChanged
{
    private CatalogMetricZone _zone;
    private string _displayName = string.Empty;

    public ZoneViewModel()
    {
    }

    public string DisplayName
    {
        get => _displayName;
        set => _displayName = value;
    }

    public CatalogMetricZone Zone
    {
        get => _zone;
        set
        {
            _zone = value;
            // Raised on every assignment, even when the same zone is set again.
            OnPropertyChanged(ResourceStrings.ResolveString(548552120));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        PropertyChanged?.Invoke(this, e);
    }

    protected void OnPropertyChanged(string propertyName)
    {
        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }
}
