using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Morph.Capabilities.UseDataConnector;
using Morph.CSContracts.Localization;

namespace Views
{
    /// <summary>
    /// The list of data connectors in the use-data-connector popup: one row per connector (its name and type), on the
    /// shared grid host, which raises the row action on a double click or Enter.
    /// </summary>
    internal sealed class UseDataConnectorListBoxControl : GridHost
    {
        public static readonly DependencyProperty ListBackgroundBrushProperty = DependencyProperty.Register(
            nameof(ListBackgroundBrush), typeof(Brush), typeof(UseDataConnectorListBoxControl),
            new PropertyMetadata(null, (d, e) => ((UseDataConnectorListBoxControl)d).Background = (Brush)e.NewValue));

        public static readonly DependencyProperty ListFontBrushProperty = DependencyProperty.Register(
            nameof(ListFontBrush), typeof(Brush), typeof(UseDataConnectorListBoxControl),
            new PropertyMetadata(null, (d, e) => ((UseDataConnectorListBoxControl)d).Foreground = (Brush)e.NewValue));

        private List<UseDataConnectorListItem> items = new List<UseDataConnectorListItem>();

        public UseDataConnectorListBoxControl()
        {
            AddColumn(nameof(UseDataConnectorListItem.Name), Localizer.Localize("Name"), 200);
            AddColumn(nameof(UseDataConnectorListItem.TypeName), Localizer.Localize("Type"), 150);
        }

        public Brush ListBackgroundBrush
        {
            get => (Brush)GetValue(ListBackgroundBrushProperty);
            set => SetValue(ListBackgroundBrushProperty, value);
        }

        public Brush ListFontBrush
        {
            get => (Brush)GetValue(ListFontBrushProperty);
            set => SetValue(ListFontBrushProperty, value);
        }

        /// <summary>The rows as shown (the popup filters before it sets them).</summary>
        public List<UseDataConnectorListItem> GetItems() => items;

        public void SetItems(List<UseDataConnectorListItem> value)
        {
            items = value ?? new List<UseDataConnectorListItem>();
            SetItemsSource(items);
        }
    }
}
