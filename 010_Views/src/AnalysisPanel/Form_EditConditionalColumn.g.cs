#pragma warning disable 1591

namespace AnalysisPanel {
    using Morph;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.Controls;
    using Morph.CSContracts;
    using Morph.FSContracts;
    
    
    internal sealed partial class PositionDialog : DialogBase {

        private PositionSettings settings = new PositionSettings();

        public PositionDialog() {
            this.InitializeComponent();
            this.UpdateAnchorLabels();
        }

        public PositionSettings GetSettings() {
            return this.settings;
        }

        private void SetSettings(PositionSettings b) {
            this.settings = b;
        }
        
        private void Window_Loaded(object b, System.Windows.RoutedEventArgs d) {
            this.LoadSettings();
        }
        
        private void ModeChoice_SelectionChanged(object b, System.EventArgs d) {
            this.UpdateAnchorLabels();
        }

        private void OkButton_Click(object b, System.Windows.RoutedEventArgs d) {
            if (this.SaveSettings()) {
                this.DialogResult = true;
            }
        }

        private void LoadSettings() {
            this.SetCount(this.GetSettings().GetCount());
            this.SetMode(this.GetSettings().GetMode());
            this.SetAnchor(this.GetSettings().Position);
        }

        private bool SaveSettings() {
            if (!(countInput.ValidateValue(ResourceStrings.Get(-472202983), new System.Nullable<int>()))) {
                return false;
            }
            this.GetSettings().SetCount(this.GetCount());
            this.GetSettings().SetMode(this.GetMode());
            this.GetSettings().Position = this.GetAnchor();
            return true;
        }

        private void UpdateAnchorLabels() {
            if ((this.GetMode() == PositionSettings.OutputMode.Sorted)) {
                this.anchorChoice.SetItemText(0, ResourceStrings.Get(-472154230));
                this.anchorChoice.SetItemText(1, ResourceStrings.Get(-472154178));
            }
            else {
                this.anchorChoice.SetItemText(0, ResourceStrings.Get(-472154190));
                this.anchorChoice.SetItemText(1, ResourceStrings.Get(-472154201));
            }
        }

        private int GetCount() {
            return countInput.GetIntValue().Value;
        }

        private void SetCount(int b) {
            countInput.Value = ((decimal)(b));
        }

        private PositionSettings.OutputMode GetMode() {
            return ((PositionSettings.OutputMode)(modeChoice.GetSelectedIndex()));
        }

        private void SetMode(PositionSettings.OutputMode b) {
            modeChoice.SetSelectedIndex(((int)(b)));
        }

        private PositionSettings.PositionAnchor GetAnchor() {
            return ((PositionSettings.PositionAnchor)(anchorChoice.GetSelectedIndex()));
        }

        private void SetAnchor(PositionSettings.PositionAnchor b) {
            anchorChoice.SetSelectedIndex(((int)(b)));
        }
        
        public static PositionSettings Show(PositionSettings b, System.Windows.Window d) {
            PositionDialog t = new PositionDialog();
            t.SetSettings(b);
            t.Owner = d;
            PositionDialog e = t;
            if (e.ShowDialog().GetValueOrDefault()) {
                return e.GetSettings();
            }
            return null;
        }
    }
}

#pragma warning restore 1591
