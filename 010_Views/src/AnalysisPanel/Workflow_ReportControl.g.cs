#pragma warning disable 1591

namespace AnalysisPanel {
    using Morph;
    using Morph.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.PdfReporting;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    
    
    internal sealed partial class ReportTitleEditor : ReportObjectEditor {

        private ReportTitle _report;
        public ReportTitleEditor(ReportTitle report) {
            this.InitializeComponent();
            this.AlignmentComboBox.InitialiseFromObject(ResourceStrings.Get(-472154190), Global.GetReportImageSource(ResourceStrings.Get(-472373678)), new Double?(), new Double?(), false, System.Windows.Controls.Orientation.Vertical, TextAlignment.Left);
            this.AlignmentComboBox.InitialiseFromObject(ResourceStrings.Get(-472373639), Global.GetReportImageSource(ResourceStrings.Get(-472373652)), new Double?(), new Double?(), false, System.Windows.Controls.Orientation.Vertical, TextAlignment.Center);
            this.AlignmentComboBox.InitialiseFromObject(ResourceStrings.Get(-472154201), Global.GetReportImageSource(ResourceStrings.Get(-472373611)), new Double?(), new Double?(), false, System.Windows.Controls.Orientation.Vertical, TextAlignment.Right);
            this.fontSizeBox.InitialiseFromObject(ResourceStrings.Get(-472149817), Global.GetReportImageSource(ResourceStrings.Get(-472373629)), new Double?(), new Double?(), false, System.Windows.Controls.Orientation.Vertical, null);
            this.fontSizeBox.InitialiseFromObject(ResourceStrings.Get(-472149765), Global.GetReportImageSource(ResourceStrings.Get(-472373582)), new Double?(), new Double?(), false, System.Windows.Controls.Orientation.Vertical, null);
            this.fontSizeBox.InitialiseFromObject(ResourceStrings.Get(-472373540), Global.GetReportImageSource(ResourceStrings.Get(-472373552)), new Double?(), new Double?(), false, System.Windows.Controls.Orientation.Vertical, null);
            this.BgComboBox.InitialiseStandardColorList(ReportText.StandardColors);
            this.BgComboBox.InitialiseRecentColorList(Global.Configuration.CustomColors.Array);
            this._report = report;
        }
        
        public override string Title {
            get {
                return ResourceStrings.Get(-472238081);
            }
        }
        public override string MiniHelp {
            get {
                return ResourceStrings.Get(-472373393);
            }
        }
        public override ReportObject ReportObject {
            get {
                return this._report;
            }
        }
        public override void ShowPropertiesOverride() {
            this.SetExpression(this._report.Text.Clone());
            this.SetFontSize(this._report.FontSize);
            this.SetAlignment(this._report.Alignment);
            this.SetColor(this._report.Color);
        }
        /// <summary>
        /// Checks whether the content of the ExpressionTextBox has changed and if so
        /// updates the _report object and creates a reverse op.
        /// </summary>
        private void UpdateExpressionFromTextBox() {
            TypifiedExpression old = this._report.Text;
            TypifiedExpression newExpr = this.GetExpression();
            if (newExpr.Equals(old) == false) {
                this.CreateUndoNodeForSetAttribute(ResourceStrings.Get(-472234847), this._report.Text, this.GetExpression());
                this.SetExpression(this._report.Text.Clone());
            }
        }
        
        private void ExpressionTextBox_LostFocus(object sender, RoutedEventArgs e) {
            this.UpdateExpressionFromTextBox();
        }
        
        private void ExpressionTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            if ((e.Key == System.Windows.Input.Key.Return)) {
                this.UpdateExpressionFromTextBox();
                e.Handled = true;
            }
        }
        
        private void ExpressionTextBox_Changed(object sender, EventArgs e) {
            this.UpdateExpressionFromTextBox();
        }

        private void FontSizeComboBox_SelectedChanged(object sender, EventArgs e) {
            if (this.GetFontSize() != this._report.FontSize) {
                this.CreateUndoNodeForSetAttribute(ResourceStrings.Get(-472373473), this._report.FontSize, this.GetFontSize());
            }
        }
        
        private void AlignmentComboBox_SelectedChanged(object sender, EventArgs e) {
            if (this.GetAlignment() != this._report.Alignment) {
                this.CreateUndoNodeForSetAttribute(ResourceStrings.Get(-472373492), this._report.Alignment, this.GetAlignment());
            }
        }
        
        private void BgComboBox_SelectedChanged(object sender, EventArgs e) {
            if (this.GetColor() != this._report.Color) {
                this.CreateUndoNodeForSetAttribute(ResourceStrings.Get(-472373444), this._report.Color, this.GetColor());
            }
        }
        
        private TypifiedExpression GetExpression() {
            return this.ExpressionTextBox.TypifiedExpression;
        }
        
        private void SetExpression(TypifiedExpression e) {
            this.ExpressionTextBox.TypifiedExpression = e;
        }
        
        public Morph.CSContracts.FontSize GetFontSize() {
            return (Morph.CSContracts.FontSize)this.fontSizeBox.GetSelectedIndex();
        }
        
        public void SetFontSize(Morph.CSContracts.FontSize fontsize) {
            this.fontSizeBox.SetSelectedIndex((int)fontsize);
        }
        
        public System.Windows.Media.Color GetColor() {
            return this.BgComboBox.GetFromObject();
        }
        
        public void SetColor(System.Windows.Media.Color c) {
            this.BgComboBox.SetFromObject(c);
        }
        
        public System.Windows.TextAlignment GetAlignment() {
            return (System.Windows.TextAlignment)this.AlignmentComboBox.GetFromObject();
        }
        
        public void SetAlignment(System.Windows.TextAlignment a) {
            this.AlignmentComboBox.SetFromObject(a);
        }
    }
}

#pragma warning restore 1591
