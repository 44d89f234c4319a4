/*
 * Modal dialog for editing a color gradient. ShowGradientDialog creates it, stores the gradient
 * and the optional min and max bounds, and shows it owned by the given window. On load the editor
 * receives the gradient and both bounds before LoadFromGradient runs. OK validates the editor and
 * saves into the same gradient object. Window placement is read from the given Location on
 * construction and saved on closing, and both steps are skipped when the Location is null.
 */
using System.ComponentModel;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Configuration;
using System.Windows;
using System.Windows.Controls;

namespace Views {
    internal sealed partial class ColorGradientDialog : DialogWindowBase {
        private ColorGradient colorGradient;
        private decimal? minValue;
        private decimal? maxValue;
        private readonly Location windowLocation;

        public ColorGradientDialog(Location b) {
            this.InitializeComponent();
            windowLocation = b;
            ReadLocation();
        }
        public ColorGradient GetColorGradient() {
            return colorGradient;
        }
        private void SetColorGradient(ColorGradient b) {
            colorGradient = b;
        }
        public decimal? GetMinValue() {
            return minValue;
        }
        private void SetMinValue(decimal? b) {
            minValue = b;
        }
        public decimal? GetMaxValue() {
            return maxValue;
        }
        private void SetMaxValue(decimal? b) {
            maxValue = b;
        }
        private void Window_Loaded(object b, RoutedEventArgs d) {
            gradientEditor.SetGradient(GetColorGradient());
            gradientEditor.SetLowerBoundCache(GetMinValue());
            gradientEditor.SetUpperBoundCache(GetMaxValue());
            // Runs after the gradient and both bounds are handed over, so the editor loads from
            // the values the caller passed.
            gradientEditor.LoadFromGradient();
        }
        protected override void OnClosing(CancelEventArgs b) {
            SaveLocation();
            base.OnClosing(b);
        }
        private void OkButton_Click(object b, RoutedEventArgs d) {
            if (!gradientEditor.Validate()) {
                // When validation fails, the dialog stays open and the gradient is not changed.
                return;
            }
            gradientEditor.SaveToGradient();
            base.DialogResult = true;
        }
        private void ReadLocation() {
            if (windowLocation != null) {
                ConfigurationUtil.ReadWindowLocation(this, windowLocation);
            }
        }
        private void SaveLocation() {
            if (windowLocation != null) {
                ConfigurationUtil.SaveWindowLocation(this, windowLocation);
            }
        }
        public static bool ShowGradientDialog(ColorGradient b, string d, decimal? e, decimal? r, Location s, Window t) {
            ColorGradientDialog x = new ColorGradientDialog(s);
            x.SetColorGradient(b);
            x.Title = d;
            x.SetMinValue(e);
            x.SetMaxValue(r);
            x.Owner = t;
            // Returns true only when OK passed validation. Any other close leaves DialogResult
            // null, which maps to false.
            return x.ShowDialog().GetValueOrDefault();
        }
    }
}
