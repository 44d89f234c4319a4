/*
 * Wraps a slider whose value is the diagram zoom level. Moving the slider updates the slider's
 * value text and raises ZoomLevelChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Morph.ModuleDiagram
{
    internal partial class DiagramZoomControl : UserControl
    {
        public DiagramZoomControl()
        {
            InitializeComponent();
        }

        public event EventHandler ZoomLevelChanged;

        private void sldZoomLevel_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            sldZoomLevel.SetValueText(ZoomLevel.ToString());
            OnZoomLevelChanged(e);
        }

        public ZoomLevel ZoomLevel
        {
            // Fractional slider values are truncated by the int cast, so 2.7 reads as the
            // ZoomLevel member with value 2.
            get { return (ZoomLevel)(int)sldZoomLevel.Value; }
            set { sldZoomLevel.Value = (int)value; }
        }

        protected virtual void OnZoomLevelChanged(EventArgs e)
        {
            ZoomLevelChanged?.Invoke(this, e);
        }
    }
}
