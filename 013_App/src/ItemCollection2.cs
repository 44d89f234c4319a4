using System.Collections.Generic;
using System.Collections.ObjectModel;

internal sealed class ItemCollection2
    : ObservableCollection<NameValueSetting>
{
    public ItemCollection2() { }

    /// <summary>
    /// Copies the settings in order; a null sequence throws.
    /// </summary>
    public ItemCollection2(IEnumerable<NameValueSetting> Settings)
    {
        foreach (var setting in Settings)
        {
            Add(setting);
        }
    }
}
