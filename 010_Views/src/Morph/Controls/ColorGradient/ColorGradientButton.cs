using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.CrossTables;
using Morph.Wpf.Common.Mappers;

namespace Morph.Controls.ColorGradient
{
    /// <summary>
    /// The button of a cross table metric (its Tag) that opens the background gradient dialog; it shows the metric's
    /// gradient from its start to its end colour, or nothing when the metric has none.
    /// </summary>
    internal sealed class ColorGradientButton : Button
    {
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TagProperty)
                Refresh();
        }

        /// <summary>Paints the button anew from the metric's gradient (after the dialog changed it).</summary>
        public void Refresh()
        {
            var gradient = (Tag as CrossTableMetric)?.BackgroundGradient;
            if (gradient?.StartColor == null || gradient.EndColor == null)
            {
                ClearValue(BackgroundProperty);
                return;
            }
            Background = new LinearGradientBrush(WpfColorGradientMapper.FromColorStruct(gradient.StartColor.Value),
                WpfColorGradientMapper.FromColorStruct(gradient.EndColor.Value), 0d);
        }
    }
}
