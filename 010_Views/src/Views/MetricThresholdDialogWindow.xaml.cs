using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Catalog.Results;
using Morph.Wpf.Common.Utils;
using System.Windows.Documents;
using Morph.CSContracts.Catalog;


namespace Views
{
    /// <summary>
    /// Interaction logic for MetricThresholdDialog.xaml
    /// </summary>
    internal sealed partial class MetricThresholdDialog : DialogWindowBase
    {
        private List<MetricThresholdDefinition> originalThresholds = [ ];

        public MetricThresholdDialog()
        {
            InitializeComponent();
            
            // The location is restored in the constructor, before the window is shown.
            RestoreWindowLocation();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            
            // The size is made manual after initialization so a restored size is not overridden by
            // sizing to content.
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Saving happens on every close path, including Cancel and the window close button.
            SaveWindowLocation();
            
            base.OnClosing(e);
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // On failed validation DialogResult stays unset and the dialog stays open.
            if (ThresholdsEditor.ValidateThresholds(null))
            {
                // DialogResult is true only when the thresholds changed, so pressing OK without an
                // edit acts like Cancel.
                DialogResult = !originalThresholds.SequenceEqual(GetThresholds(), new MetricThresholdDefinitionComparer());
            }
        }

        public List<MetricThresholdDefinition> GetThresholds()
        {
            return ThresholdsEditor.GetThresholds();
        }

        public void SetThresholds(List<MetricThresholdDefinition>? thresholds)
        {
            ThresholdsEditor.SetThresholds(thresholds ?? new List<MetricThresholdDefinition>());
            
            //deep copy the thresholds
            originalThresholds = thresholds != null ? thresholds.Select(threshold => threshold.Clone()).ToList() : [ ];
        }

        /// <summary>
        /// Moves and resizes this window to its latest saved location.
        /// </summary>
        private void RestoreWindowLocation()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, Morph.Global.Configuration.CatalogConfiguration.GetMetricThresholdDialogSettings());
        }

        /// <summary>
        /// Remembers the window size and location for the next time the user launches the app.
        /// </summary>
        private void SaveWindowLocation()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, Morph.Global.Configuration.CatalogConfiguration.GetMetricThresholdDialogSettings());
        }

        /// <summary>
        /// Shows a dialog to the user and return true if they press OK.
        /// </summary>
        /// <param name="metricThresholdList">List of defined thresholds</param>
        /// <param name="parentWindow">Owner of the dialog.</param>
        /// <returns>true if the user clicked OK.</returns>
        public static bool EditThresholds(ref List<MetricThresholdDefinition> metricThresholdList, Window parentWindow)
        {
            var dialog = new MetricThresholdDialog();
            dialog.SetThresholds(metricThresholdList);
            dialog.Owner = parentWindow;

            // ShowDialog returns null or false on cancel; only an explicit true replaces the
            // caller's list.
            if (dialog.ShowDialog() == true)
            {
                //user pressed OK
                metricThresholdList = dialog.GetThresholds();
                return true;
            }
            //user pressed Cancel (or closed the window without using the buttons)
            return false;
        }
    }
}
