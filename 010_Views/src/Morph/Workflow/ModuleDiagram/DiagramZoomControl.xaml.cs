/*
 * Hosts a slider that picks the diagram's level of detail; each slider change refreshes the thumb
 * tooltip with the level's name and raises ZoomLevelChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Morph.Workflow.ModuleDiagram
{
    internal partial class DiagramZoomControl : UserControl
    {
        public DiagramZoomControl()
        {
            InitializeComponent();
        }

        public event EventHandler ZoomLevelChanged;
        protected virtual void OnZoomLevelChanged(EventArgs e)
        {
            if (ZoomLevelChanged != null)
                ZoomLevelChanged(this, e);
        }

        public DiagramDetail ZoomLevel
        {
            // The slider's double value is truncated to int before the enum cast, so a value of
            // 2.7 reads as detail level 2.
            get { return (DiagramDetail) (int) sldZoomLevel.Value; }
            set { sldZoomLevel.Value = (int) value; }
        }

        private void sldZoomLevel_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            sldZoomLevel.SetThumbToolTip(ZoomLevel.ToString());
            OnZoomLevelChanged(e);
        }
    }
}
