
namespace Views
{
    internal sealed partial class ColorGradientEditor : System.Windows.Controls.UserControl {
        private Morph.FSContracts.ColorGradient gradient;
        private bool isLoading;
        private System.Nullable<decimal> autoMinimum;
        private System.Nullable<decimal> autoMaximum;
        public ColorGradientEditor() {
            this.InitializeComponent();
            this.startColorPicker.SetPaletteSource(PaletteSource.GetDefault());
            this.endColorPicker.SetPaletteSource(PaletteSource.GetDefault());
        }

        public Morph.FSContracts.ColorGradient GetGradient() {
            return this.gradient;
        }

        public void SetGradient(Morph.FSContracts.ColorGradient value) {
            this.gradient = value;
        }

        /// <summary>
        /// The gradient must be set with SetGradient before this is called.
        /// </summary>
        public void LoadFromGradient() {
            this.isLoading = true;
            this.SetStartColor(this.GetGradient().StartColor);
            this.SetEndColor(this.GetGradient().EndColor);
            this.SetCenterValue(this.GetGradient().CenterValue);
            this.SetFixedMinValue(this.GetGradient().FixedMinValue);
            this.SetFixedMaxValue(this.GetGradient().FixedMaxValue);
            this.isLoading = false;
            this.RefreshView();
        }

        /// <summary>
        /// This check runs at commit time and is separate from the live message. Each enabled input
        /// must pass its own validation first. The min/max ordering is only checked here when both
        /// bounds are fixed. When it fails, focus moves to the minimum input and an error dialog is
        /// shown.
        /// </summary>
        public bool ValidateInput() {
            if (this.IsCenterEnabled() && !this.centerValueInput.Validate(ResourceStrings.GetString(-1197716633), null)) {
                return false;
            }
            if (this.IsMinFixed() && !this.minValueInput.Validate(ResourceStrings.GetString(-1197693090), null)) {
                return false;
            }
            if (this.IsMaxFixed() && !this.maxValueInput.Validate(ResourceStrings.GetString(-1197693134), null)) {
                return false;
            }
            if (this.IsMinFixed() && this.IsMaxFixed()) {
                // Because both bounds are fixed and their inputs passed validation, the effective
                // values come from the fixed inputs. Reading .Value assumes those inputs produced
                // a number.
                if (this.GetEffectiveMinimum().Value >= this.GetEffectiveMaximum().Value) {
                    this.minValueInput.Focus();
                    MessageDisplay.ShowError(ResourceStrings.GetString(-1197716642), this);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes every field back, including None for transparent colours, a disabled centre and
        /// automatic bounds. Call ValidateInput first.
        /// </summary>
        public void SaveToGradient() {
            this.GetGradient().StartColor = this.GetStartColor();
            this.GetGradient().EndColor = this.GetEndColor();
            this.GetGradient().CenterValue = this.GetCenterValue();
            this.GetGradient().FixedMinValue = this.GetFixedMinValue();
            this.GetGradient().FixedMaxValue = this.GetFixedMaxValue();
        }

        private Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.ColorStruct> GetStartColor() {
            if (!this.startTransparentRadio.IsChecked.Value) {
                return Morph.Wpf.Common.Mappers.WpfColorGradientMapper.ToColorStruct(this.startColorPicker.GetColor());
            }

            return Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.ColorStruct>.None;
        }

        private void SetStartColor(Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.ColorStruct> color) {
            if (!Morph.FSContracts.OptionExt.IsSome<Morph.FSContracts.ColorStruct>(color)) {
                this.startTransparentRadio.IsChecked = true;
                this.startColorPicker.SetColor(System.Windows.Media.Colors.Transparent);
                return;
            }

            this.startColorRadio.IsChecked = true;
            this.startColorPicker.SetColor(Morph.Wpf.Common.Mappers.WpfColorGradientMapper.FromColorStruct(color.Value));
        }

        private System.Windows.Media.Color GetStartDisplayColor() {
            if (!Morph.FSContracts.OptionExt.IsSome<Morph.FSContracts.ColorStruct>(this.GetStartColor())) {
                return System.Windows.Media.Colors.White;
            }

            return Morph.Wpf.Common.Mappers.WpfColorGradientMapper.FromColorStruct(this.GetStartColor().Value);
        }

        private bool IsStartColorSet() {
            return this.startColorRadio.IsChecked.Value;
        }

        private Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.ColorStruct> GetEndColor() {
            if (!this.endTransparentRadio.IsChecked.Value) {
                return Morph.Wpf.Common.Mappers.WpfColorGradientMapper.ToColorStruct(this.endColorPicker.GetColor());
            }

            return Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.ColorStruct>.None;
        }

        private void SetEndColor(Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.ColorStruct> color) {
            if (!Morph.FSContracts.OptionExt.IsSome<Morph.FSContracts.ColorStruct>(color)) {
                this.endTransparentRadio.IsChecked = true;
                this.endColorPicker.SetColor(System.Windows.Media.Colors.Transparent);
                return;
            }

            this.endColorRadio.IsChecked = true;
            this.endColorPicker.SetColor(Morph.Wpf.Common.Mappers.WpfColorGradientMapper.FromColorStruct(color.Value));
        }

        private System.Windows.Media.Color GetEndDisplayColor() {
            if (!Morph.FSContracts.OptionExt.IsSome<Morph.FSContracts.ColorStruct>(this.GetEndColor())) {
                return System.Windows.Media.Colors.White;
            }

            return Morph.Wpf.Common.Mappers.WpfColorGradientMapper.FromColorStruct(this.GetEndColor().Value);
        }

        private bool IsEndColorSet() {
            return this.endColorRadio.IsChecked.Value;
        }

        private Microsoft.FSharp.Core.FSharpOption<decimal> GetCenterValue() {
            if (this.centerEnabledCheck.IsChecked.Value) {
                var value = this.centerValueInput.Value;
                if (!value.HasValue) {
                    // An enabled centre with an empty input returns null. This is distinct from
                    // None, which is returned when the centre is disabled.
                    return null;
                }

                return value.Value;
            }

            return Microsoft.FSharp.Core.FSharpOption<decimal>.None;
        }

        private void SetCenterValue(Microsoft.FSharp.Core.FSharpOption<decimal> value) {
            if (!Morph.FSContracts.OptionExt.IsSome<decimal>(value)) {
                this.centerEnabledCheck.IsChecked = false;
                this.centerValueInput.Value = null;
                return;
            }

            this.centerEnabledCheck.IsChecked = true;
            this.centerValueInput.Value = value.Value;
        }

        private bool IsCenterEnabled() {
            return this.centerEnabledCheck.IsChecked.Value;
        }

        private void SetCenterEnabled(bool enabled) {
            this.centerEnabledCheck.IsChecked = enabled;
        }

        public System.Nullable<decimal> GetAutoMinimum() {
            return this.autoMinimum;
        }

        /// <summary>
        /// The auto value is kept for bound calculations and is also shown as text in the auto
        /// field.
        /// </summary>
        public void SetAutoMinimum(System.Nullable<decimal> value) {
            this.autoMinimum = value;
            this.autoMinValueText.Text = value.ToString();
        }

        private Microsoft.FSharp.Core.FSharpOption<decimal> GetFixedMinValue() {
            // Any mode index other than 0 is treated as fixed when reading the value, while
            // IsMinFixed tests for exactly 1.
            if (this.minMode.SelectedOptionIndex != 0) {
                var value = this.minValueInput.Value;
                if (!value.HasValue) {
                    return null;
                }

                return value.Value;
            }

            return Microsoft.FSharp.Core.FSharpOption<decimal>.None;
        }

        private void SetFixedMinValue(Microsoft.FSharp.Core.FSharpOption<decimal> value) {
            if (!Morph.FSContracts.OptionExt.IsSome<decimal>(value)) {
                this.minMode.SelectedOptionIndex = 0;
                this.minValueInput.Value = null;
                return;
            }

            this.minMode.SelectedOptionIndex = 1;
            this.minValueInput.Value = value.Value;
        }

        private bool IsMinFixed() {
            return this.minMode.SelectedOptionIndex == 1;
        }

        /// <summary>
        /// A fixed value that has been entered takes precedence. Otherwise the auto minimum is
        /// used, which may be null.
        /// </summary>
        private System.Nullable<decimal> GetEffectiveMinimum() {
            if (this.IsMinFixed() && Morph.FSContracts.OptionExt.IsSome<decimal>(this.GetFixedMinValue())) {
                return this.GetFixedMinValue().Value;
            }

            if (this.GetAutoMinimum().HasValue) {
                return this.GetAutoMinimum().Value;
            }

            return null;
        }

        public System.Nullable<decimal> GetAutoMaximum() {
            return this.autoMaximum;
        }

        public void SetAutoMaximum(System.Nullable<decimal> value) {
            this.autoMaximum = value;
            this.autoMaxValueText.Text = value.ToString();
        }

        private Microsoft.FSharp.Core.FSharpOption<decimal> GetFixedMaxValue() {
            if (this.maxMode.SelectedOptionIndex != 0) {
                var value = this.maxValueInput.Value;
                if (!value.HasValue) {
                    return null;
                }

                return value.Value;
            }

            return Microsoft.FSharp.Core.FSharpOption<decimal>.None;
        }

        private void SetFixedMaxValue(Microsoft.FSharp.Core.FSharpOption<decimal> value) {
            if (!Morph.FSContracts.OptionExt.IsSome<decimal>(value)) {
                this.maxMode.SelectedOptionIndex = 0;
                this.maxValueInput.Value = null;
                return;
            }

            this.maxMode.SelectedOptionIndex = 1;
            this.maxValueInput.Value = value.Value;
        }

        private bool IsMaxFixed() {
            return this.maxMode.SelectedOptionIndex == 1;
        }

        private System.Nullable<decimal> GetEffectiveMaximum() {
            if (this.IsMaxFixed() && Morph.FSContracts.OptionExt.IsSome<decimal>(this.GetFixedMaxValue())) {
                return this.GetFixedMaxValue().Value;
            }

            if (this.GetAutoMaximum().HasValue) {
                return this.GetAutoMaximum().Value;
            }

            return null;
        }

        /// <summary>
        /// Passing a null palette clears the custom colours on both pickers.
        /// </summary>
        public void SetColorPalette(Morph.CSContracts.Configuration.ColorPalette palette) {
            if (palette != null) {
                this.startColorPicker.SetCustomColors(palette.Array);
                this.endColorPicker.SetCustomColors(palette.Array);
                return;
            }

            this.startColorPicker.SetCustomColors(null);
            this.endColorPicker.SetCustomColors(null);
        }

        private void UpdateVisibility() {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.IsStartColorSet(), this.startColorPicker);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.IsEndColorSet(), this.endColorPicker);
            // The bar and the bounds row only appear when at least one side has a colour. The
            // centre controls need both sides to have a colour.
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.IsStartColorSet() || this.IsEndColorSet(), this.colorPanelBorder, this.colorPanelGrid);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.IsStartColorSet() && this.IsEndColorSet(), this.bothColorsPanel);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.IsCenterEnabled(), this.centerValueInput);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.IsMinFixed(), this.minValueInput);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!this.IsMinFixed(), this.autoMinValueText);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.IsMaxFixed(), this.maxValueInput);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!this.IsMaxFixed(), this.autoMaxValueText);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!this.IsValid(), this.validationMessage);
        }

        private void RedrawPreview() {
            this.previewBar.InvalidateVisual();
        }

        /// <summary>
        /// Returns true only when at least one colour is set, both effective bounds are known, min
        /// &lt; max, and any enabled centre value lies within the bounds. If both colours are
        /// transparent, it returns false but leaves the message empty, so IsValid() still reports
        /// true.
        /// </summary>
        private bool UpdateValidationMessage() {
            this.validationMessage.Text = string.Empty;
            if (!this.IsStartColorSet() && !this.IsEndColorSet()) {
                return false;
            }

            if (this.GetEffectiveMinimum().HasValue && this.GetEffectiveMaximum().HasValue) {
                if (this.GetEffectiveMinimum().Value >= this.GetEffectiveMaximum().Value) {
                    this.validationMessage.Text = ResourceStrings.GetString(-1197716642);
                    return false;
                }

                if (this.IsCenterEnabled() && Morph.FSContracts.OptionExt.IsSome<decimal>(this.GetCenterValue())) {
                    // The two flags passed to IsBetween decide whether each bound counts as inside
                    // the range. The same min < max rule is enforced separately above.
                    if (!Morph.CSContracts.Util.NumberUtil.IsBetween<decimal>(this.GetCenterValue().Value, this.GetEffectiveMinimum().Value, this.GetEffectiveMaximum().Value, false, true)) {
                        this.validationMessage.Text = ResourceStrings.GetString(-1197716504);
                        return false;
                    }
                }

                return true;
            }

            // Reached when either effective bound is missing, meaning the bound is automatic and
            // no auto value has been supplied.
            this.validationMessage.Text = ResourceStrings.GetString(-1197716719);
            return false;
        }

        /// <summary>
        /// Validity is read back from the message text, so it reflects the last
        /// UpdateValidationMessage call rather than the current inputs.
        /// </summary>
        private bool IsValid() {
            return string.IsNullOrEmpty(this.validationMessage.Text);
        }

        private void UpdateCenterMarker() {
            if (this.IsValid() && this.IsStartColorSet() && this.IsEndColorSet() && this.IsCenterEnabled() && Morph.FSContracts.OptionExt.IsSome<decimal>(this.GetCenterValue())) {
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, this.centerMarker);
                // Maps the centre value to a pixel offset on the bar. For example, with min 0, max
                // 200, centre 50 and a 400-pixel bar, the offset is 400 * 50 / 200 = 100. The
                // divisor can't be zero here because IsValid() only holds after
                // UpdateValidationMessage has confirmed min < max.
                var actualWidth = this.previewBar.ActualWidth * (double)((this.GetCenterValue().Value - this.GetEffectiveMinimum().Value) / (this.GetEffectiveMaximum().Value - this.GetEffectiveMinimum().Value));
                // Shifts the marker left by half its own width so that its tip sits over the
                // computed point rather than its left edge.
                this.centerMarker.Margin = new System.Windows.Thickness(actualWidth - this.centerMarker.ActualWidth / 2d, 0d, 0d, 0d);
                return;
            }

            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, this.centerMarker);
        }

        private void OnPreviewBarRender(object sender, Morph.CSContracts.ObjectEventArgs<System.Windows.Media.DrawingContext> e) {
            if (!this.IsStartColorSet() && !this.IsEndColorSet()) {
                return;
            }

            if (!this.IsValid()) {
                return;
            }

            // An unset side is passed as null so the renderer can treat that end as transparent.
            System.Windows.Media.Color? color = this.IsStartColorSet() ? new System.Windows.Media.Color?(this.GetStartDisplayColor()) : null;
            System.Windows.Media.Color? color2 = this.IsEndColorSet() ? new System.Windows.Media.Color?(this.GetEndDisplayColor()) : null;
            System.Nullable<decimal> value = (this.IsCenterEnabled() && Morph.FSContracts.OptionExt.IsSome<decimal>(this.GetCenterValue())) ? new System.Nullable<decimal>(this.GetCenterValue().Value) : null;
            // Reading .Value on both bounds relies on the IsValid() check above, since a valid
            // state implies both bounds are known.
            Morph.Wpf.Common.Utils.ColorGradientUtils.Render(e.Object, this.previewBar.ActualWidth, this.previewBar.ActualHeight, color, color2, this.GetEffectiveMinimum().Value, this.GetEffectiveMaximum().Value, value);
        }

        private void OnPreviewBarMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Any exception raised while turning the click into a centre value goes to the dialog
            // error handler and is not rethrown. If no handler is registered, the exception is
            // swallowed.
            try {
                if (this.IsStartColorSet() && this.IsEndColorSet()) {
                    if (this.GetEffectiveMaximum().HasValue) {
                        if (this.GetEffectiveMinimum().HasValue) {
                            // The min < max check guards the division in the next statement and
                            // keeps the resulting centre value inside the range.
                            if (this.GetEffectiveMinimum().Value < this.GetEffectiveMaximum().Value) {
                                this.SetCenterEnabled(true);
                                var position = e.GetPosition(this.previewBar);
                                // Inverse of the mapping in UpdateCenterMarker, rounded to a whole
                                // number. For example, a click at x = 100 on a 400-pixel bar with
                                // min 0 and max 200 gives 100 * (200 / 400) + 0 = 50.
                                this.SetCenterValue(Microsoft.FSharp.Core.FSharpOption<decimal>.Some(System.Math.Round((decimal)position.X * ((this.GetEffectiveMaximum().Value - this.GetEffectiveMinimum().Value) / (decimal)this.previewBar.ActualWidth) + this.GetEffectiveMinimum().Value)));
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex) {
                DialogWindowBase.GetErrorHandler()?.Invoke(ex, ResourceStrings.GetString(-1197716563), string.Empty);
            }
        }

        /// <summary>
        /// While isLoading is set, each control setter can fire change events that would refresh a
        /// half-loaded form. The flag makes those refreshes do nothing, and LoadFromGradient
        /// refreshes once at the end.
        /// </summary>
        private void RefreshView() {
            if (!this.isLoading) {
                // Order matters here. UpdateValidationMessage sets the message text that IsValid()
                // reads, so UpdateCenterMarker, the preview render and UpdateVisibility must all
                // run after it.
                this.UpdateValidationMessage();
                this.UpdateCenterMarker();
                this.RedrawPreview();
                this.UpdateVisibility();
            }
        }

        private void OnColorModeChecked(object sender, System.Windows.RoutedEventArgs e) {
            this.RefreshView();
        }

        private void OnStartColorChanged(object sender, System.EventArgs e) {
            this.RefreshView();
        }

        private void OnEndColorModeChecked(object sender, System.Windows.RoutedEventArgs e) {
            this.RefreshView();
        }

        private void OnEndColorChanged(object sender, System.EventArgs e) {
            this.RefreshView();
        }

        private void OnMaxModeChanged(object sender, System.EventArgs e) {
            // On switching to fixed, the input is pre-filled with the current auto value, so the
            // user starts from the bound that was in effect.
            if (this.IsMaxFixed()) {
                if (this.GetAutoMaximum().HasValue) {
                    this.SetFixedMaxValue(Microsoft.FSharp.Core.FSharpOption<decimal>.Some(this.GetAutoMaximum().Value));
                }
            }

            this.RefreshView();
        }

        private void OnMinModeChanged(object sender, System.EventArgs e) {
            if (this.IsMinFixed()) {
                if (this.GetAutoMinimum().HasValue) {
                    this.SetFixedMinValue(Microsoft.FSharp.Core.FSharpOption<decimal>.Some(this.GetAutoMinimum().Value));
                }
            }

            this.RefreshView();
        }

        private void OnCenterEnabledClick(object sender, System.Windows.RoutedEventArgs e) {
            this.RefreshView();
        }

        private void OnCenterValueTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            this.RefreshView();
        }

        private void OnMinValueTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            this.RefreshView();
        }

        private void OnMaxValueTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            this.RefreshView();
        }
    }
}
