using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Collections.ObjectModel;

internal sealed class JobParameterList
    : ObservableCollection<NameValueSetting>
{
    public JobParameterList() { }

    /// <summary>
    /// Copies the settings in order; a null sequence throws.
    /// </summary>
    public JobParameterList(IEnumerable<NameValueSetting> Settings)
    {
        foreach (var setting in Settings)
        {
            Add(setting);
        }
    }

    /// <summary>
    /// Replaces the settings with those of the element's children, each read as a setting of the given type.
    /// </summary>
    public void Read(XElement element, Type settingType)
    {
        Clear();
        foreach (var child in element.Elements())
        {
            var setting = (NameValueSetting)Activator.CreateInstance(settingType);
            setting.Read(child);
            Add(setting);
        }
    }

    /// <summary>
    /// A copy whose settings are copies too (each read from what it saves, into a setting of its own type), so
    /// values filled into the copy leave these as they are.
    /// </summary>
    public JobParameterList Copy()
    {
        return new JobParameterList(this.Select(setting =>
        {
            var copy = (NameValueSetting)Activator.CreateInstance(setting.GetType());
            copy.Read(setting.Save("Parameter"));
            return copy;
        }));
    }

    public XElement Save(string elementName) => new XElement(elementName, this.Select(setting => setting.Save("Parameter")));
}
