using System;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The table font size picker of the workflow toolbar: one item per <see cref="FontSizeSetting"/> level; a
    /// change of the selected level is passed on to the handlers added through AddChangedHandler.
    /// </summary>
    internal class FontSizeSelector : ComboBox
    {
        private EventHandler _changed;

        public FontSizeSelector()
        {
            ItemsSource = Enum.GetValues(typeof(FontSizeSetting));
            SelectedItem = default(FontSizeSetting);
            SelectionChanged += (_, _) => _changed?.Invoke(this, EventArgs.Empty);
        }

        public FontSizeSetting GetLevel()
        {
            return SelectedItem is FontSizeSetting level ? level : default;
        }

        public void SetLevel(FontSizeSetting level)
        {
            SelectedItem = level;
        }

        public void AddChangedHandler(EventHandler handler)
        {
            _changed += handler;
        }

        public void RemoveChangedHandler(EventHandler handler)
        {
            _changed -= handler;
        }
    }
}
