/*
 * Edits a list of MetricThresholdDefinition objects in a resizable dialog. Its location and size
 * are restored from, and saved to, the CatalogConfiguration.FormatSpecifierWindow entry.
 * SetThresholds hands the list to ThresholdsPanel and keeps a cloned snapshot. On Ok the panel
 * validates, and the result is true only when the panel's thresholds differ from that snapshot.
 * EditThresholds replaces the caller's list through its ref parameter only on a true result.
 */
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Editors
{
    internal sealed partial class MetricThresholdsDialog
    {
        /// <summary>
        /// The thresholds as they were when SetThresholds ran, stored as clones so the comparison
        /// on Ok works against its own copies.
        /// </summary>
        private List<MetricThresholdDefinition> _thresholdDefinitionForOriginalObject = new List<MetricThresholdDefinition>();
        //---------------------------------------------------------------------------------------------
        public MetricThresholdsDialog()
        {
            this.InitializeComponent();

            // Runs after InitializeComponent, so the saved location and size are applied to a
            // fully built window.
            this.ReadSettings();
        }
        //---------------------------------------------------------------------------------------------
        void OnSpecifierToolWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
        }
        //---------------------------------------------------------------------------------------------
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Manual sizing lets a restored or user-set size stand instead of fitting the content;
            // the grip allows resizing.
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Manual;
        }
        //---------------------------------------------------------------------------------------------
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Saves on every close, whether through Ok or any other way.
            this.SaveSettings();

            base.OnClosing(e);
        }
        //---------------------------------------------------------------------------------------------
        void OnOkButton_Clicked(object sender, RoutedEventArgs e)
        {
            // Validate(null) gates closing: invalid input leaves DialogResult unset and the dialog
            // stays open.
            if (this.ThresholdsPanel.Validate(null))
            {
                // SequenceEqual compares item by item, in order, using
                // MetricThresholdDefinitionComparer. Unchanged thresholds give false, which still
                // closes the dialog, and the caller's list is left as it was. The same items in a
                // different order count as a change.
                DialogResult = !this._thresholdDefinitionForOriginalObject.SequenceEqual(this.GetThresholds(), new MetricThresholdDefinitionComparer());
            }
        }
        //---------------------------------------------------------------------------------------------
        public List<MetricThresholdDefinition> GetThresholds()
        {
            return this.ThresholdsPanel.GetThresholds();
        }
        //---------------------------------------------------------------------------------------------
        public void SetThresholds(List<MetricThresholdDefinition> thresholdDefinition)
        {
            // A null input is shown as an empty list and snapshotted as empty. Adding nothing and
            // pressing Ok therefore reports no change, and the ref argument stays null.
            this.ThresholdsPanel.SetThresholds(thresholdDefinition ?? new List<MetricThresholdDefinition>());
            this._thresholdDefinitionForOriginalObject = thresholdDefinition == null ?
                new List<MetricThresholdDefinition>() :
                new List<MetricThresholdDefinition>(thresholdDefinition.Select((d) => d.Clone()));
        }
        //---------------------------------------------------------------------------------------------
        private void ReadSettings()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, Morph.Global.Configuration.CatalogConfiguration.FormatSpecifierWindow);
        }
        //---------------------------------------------------------------------------------------------
        private void SaveSettings()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, Morph.Global.Configuration.CatalogConfiguration.FormatSpecifierWindow);
        }
        //---------------------------------------------------------------------------------------------
        public static bool EditThresholds(ref List<MetricThresholdDefinition> thresholdDefinition, Window owner)
        {
            var dialog = new MetricThresholdsDialog();
            {
                dialog.SetThresholds(thresholdDefinition);
                dialog.Owner = owner;
            }

            var dialogResults = dialog.ShowDialog();

            // HasValue guards the nullable result. Only true replaces the ref argument with the
            // panel's current list.
            if (dialogResults.HasValue && dialogResults.Value)
            {
                thresholdDefinition = dialog.GetThresholds();
                return true;
            }

            return false;
        }
        //---------------------------------------------------------------------------------------------
    }
}
