/*
 * Modal dialog that edits a TenTenDataFormat in place. SetFormat stores the object, and the Loaded
 * handler copies its values into the controls. OK copies them back through SaveToFormat before
 * closing with a true result; closing any other way leaves the object untouched. A toggle switches
 * between a custom format string and a standard type, width and decimal count, each shown in its
 * own grid.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Editors {
    sealed partial class TenTenFormatDialog : DialogWindow {
        /// <summary>
        /// Format being edited; while it is null, loading and saving do nothing.
        /// </summary>
        TenTenDataFormat data;

        public TenTenFormatDialog() {
            InitializeComponent();
            formatCombo.EnableGrouping("!!Format");
            formatCombo.SelectedValuePath = "Value";
            formatCombo.ItemsSource = TenTenDataInfo.Formats;
            decimalsCombo.ItemsSource = new[]
            { String.Empty, "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
            Loaded += window_Loaded;
        }

        public TenTenDataFormat GetFormat() {
            return data;
        }

        public void SetFormat(TenTenDataFormat value) {
            data = value;
        }


        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);

            // Fix the size and style

            SizeToContent = SizeToContent.Manual;
            // FindResource throws if the brush key cannot be resolved.
            Background = (Brush)FindResource("windowBackground");
        }

        void window_Loaded(object sender, EventArgs e) {
            formatToggle.Focus();
            LoadFromFormat();
        }

        /// <summary>
        /// Fills every control from the format, then refreshes the example panel and which grid is
        /// visible to match.
        /// </summary>
        public void LoadFromFormat() {
            if (GetFormat() != null) {
                SetCustomFormatSelected(GetFormat().IsCustomFormat);
                SetCustomFormatText(GetFormat().CustomFormat);
                SetSelectedType(GetFormat().Type);
                Width = GetFormat().Width;
                SetDecimals(GetFormat().Decimals);
                setInfo();
                setUIState();
            }
        }

        /// <summary>
        /// Only the active mode is written: a custom format keeps Type, Width and Decimals as they
        /// were, and a standard one keeps CustomFormat.
        /// </summary>
        public void SaveToFormat() {
            if (GetFormat() != null) {
                GetFormat().IsCustomFormat = IsCustomFormatSelected();
                if (GetFormat().IsCustomFormat) {
                    GetFormat().CustomFormat = GetCustomFormatText();
                }
                else {
                    GetFormat().Type = GetSelectedType();
                    GetFormat().Width = Width;
                    GetFormat().Decimals = GetDecimals();
                }
            }
        }

        void setUIState() {
            WpfUtil.SetVisibility(IsCustomFormatSelected(), customGrid);
            WpfUtil.SetVisibility(!IsCustomFormatSelected(), standardGrid);
        }

        void setInfo() {
            var format = formatCombo.SelectedItem as TenTenDataFormatInfo;
            WpfUtil.SetVisibility(format != null, infoBorder);
            if (format != null) {
                exampleText.Text = format.ExampleValue;
                displayText.Text = format.DisplayedValue;
            }
        }

        void formatToggle_SelectionChanged(object sender, ConnectorErrorEventArgs e) {
            setUIState();
        }

        void formatCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            setInfo();
        }

        void btnOK_Click(object sender, RoutedEventArgs e) {
            SaveToFormat();
            DialogResult = true;
        }

        public bool IsCustomFormatSelected() {
            // Index 1 is the custom format and index 0 the standard one.
            return formatToggle.SelectedIndex == 1;
        }

        public void SetCustomFormatSelected(bool isCustom) {
            formatToggle.SelectedIndex = isCustom ? 1 : 0;
        }

        public string GetCustomFormatText() {
            return customFormatBox.Text.Trim();
        }

        public void SetCustomFormatText(string format) {
            customFormatBox.Text = format;
        }

        public string GetSelectedType() {
            return formatCombo.SelectedValue == null ? string.Empty : formatCombo.SelectedValue.ToString();
        }

        public void SetSelectedType(string type) {
            formatCombo.SelectedValue = type;
        }

        /// <summary>
        /// Shares its name with the window's own Width, so inside this class Width reads and writes
        /// the width box, not the window size; an empty box gives null.
        /// </summary>
        public int? Width {
            get {
                return widthBox.ToIntOrNull();
            }
            set {
                widthBox.Value = value.HasValue ? (decimal)value : null;
            }
        }

        /// <summary>
        /// Decimals (nullable - null is Auto)
        /// </summary>
        public int? GetDecimals() {
            // Index 0 is the blank entry meaning Auto, and index n+1 holds n decimals, so 2 maps
            // to index 3.
            return decimalsCombo.SelectedIndex == 0 ? null : decimalsCombo.SelectedIndex - 1;
        }

        public void SetDecimals(int? decimals) {
            decimalsCombo.SelectedIndex = decimals.HasValue ? decimals.Value + 1 : 0;
        }

        public static bool ShowFormatDialog(TenTenDataFormat data) {
            var dlg = new TenTenFormatDialog();
            dlg.SetFormat(data);
            // ShowDialog returns a value once the window closes, true only after OK, so a cancel
            // gives false.
            return dlg.ShowDialog().Value;
        }
    }
}
