/*
 * Edits a ColorGradient held by reference. The owner calls SetGradient, then LoadFromGradient to
 * copy the start and end colors, center value and fixed minimum and maximum into the controls. It
 * later calls SaveToGradient to write the control state back into that same object. The lower and
 * upper bound caches are set from outside and supply the minimum and maximum whenever that side is
 * not fixed, so the effective range can mix typed and supplied values. Every control handler
 * funnels into Refresh, which recomputes the range error, places the center marker, invalidates
 * the preview and updates which controls are visible. The isLoading flag turns those refreshes off
 * while LoadFromGradient sets several controls in a row, and one Refresh runs at the end.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Microsoft.FSharp.Core;

namespace Views
{
    internal sealed partial class ColorGradientEditor : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The gradient being edited. LoadFromGradient and SaveToGradient read and write this same
        /// instance through GetGradient, so SetGradient has to be called before either.
        /// </summary>
        private Morph.FSContracts.ColorGradient gradient;

        /// <summary>
        /// True only while LoadFromGradient runs. While it is set, Refresh does nothing, so
        /// controls that are only partly loaded are never range-checked or drawn.
        /// </summary>
        private bool isLoading = false;

        /// <summary>
        /// Minimum supplied from outside, used whenever the minimum is not fixed. Null means no
        /// bound is known, and then CheckRange reports the range as undefined as long as a color is
        /// chosen.
        /// </summary>
        private decimal? lowerBoundCache = null;

        /// <summary>
        /// Maximum supplied from outside, used whenever the maximum is not fixed. It behaves like
        /// lowerBoundCache.
        /// </summary>
        private decimal? upperBoundCache = null;

        public ColorGradientEditor()
        {
            this.InitializeComponent();
            this.StartColorPicker.SetPalette(SeriesColorAssigner.GetPaletteColors());
            this.EndColorPicker.SetPalette(SeriesColorAssigner.GetPaletteColors());
        }

        public Morph.FSContracts.ColorGradient GetGradient()
        {
            return this.gradient;
        }

        public void SetGradient(Morph.FSContracts.ColorGradient value)
        {
            this.gradient = value;
        }

        /// <summary>
        /// Pushes the gradient's values into the controls. Setting a control may raise its change
        /// handler, which calls Refresh, but isLoading makes those calls do nothing. The single
        /// Refresh at the end runs only once every value is in place.
        /// </summary>
        public void LoadFromGradient()
        {
            this.isLoading = true;
            this.SetStartColor(this.GetGradient().StartColor);
            this.SetEndColor(this.GetGradient().EndColor);
            this.SetCenterValue(this.GetGradient().CenterValue);
            this.SetFixedMinValue(this.GetGradient().FixedMinValue);
            this.SetFixedMaxValue(this.GetGradient().FixedMaxValue);
            this.isLoading = false;
            this.Refresh();
        }

        /// <summary>
        /// Checks each numeric input only when its field is in use, and stops at the first failure.
        /// When both ends are fixed it also rejects a minimum that is not below the maximum, such
        /// as 10 and 10, by focusing the minimum input and showing an error. Unlike CheckRange, it
        /// does not test the center value against the range.
        /// </summary>
        public bool Validate()
        {
            if ((this.IsCenterValueEnabled() && (this.CenterValueInput.Validate("Color Gradient Value Field", null) == false)))
            {
                return false;
            }
            if ((this.IsFixedMin() && (this.MinValueInput.Validate("Color Gradient Low Value Field", null) == false)))
            {
                return false;
            }
            if ((this.IsFixedMax() && (this.MaxValueInput.Validate("Color Gradient High Value Field", null) == false)))
            {
                return false;
            }
            if ((this.IsFixedMin() && this.IsFixedMax()))
            {
                if ((this.GetEffectiveMin().Value >= this.GetEffectiveMax().Value))
                {
                    this.MinValueInput.Focus();
                    MessageDialogs.ShowError("The minimum value must be less than the maximum value", this);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the control state into the gradient object and does not call Validate itself.
        /// </summary>
        public void SaveToGradient()
        {
            this.GetGradient().StartColor = this.GetStartColor();
            this.GetGradient().EndColor = this.GetEndColor();
            this.GetGradient().CenterValue = this.GetCenterValue();
            this.GetGradient().FixedMinValue = this.GetFixedMinValue();
            this.GetGradient().FixedMaxValue = this.GetFixedMaxValue();
        }

        /// <summary>
        /// Any state other than the None radio being checked gives Some, holding the picker's color
        /// converted through WpfColorGradientMapper.
        /// </summary>
        private Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.ColorStruct> GetStartColor()
        {
            if (((bool)(this.StartNoneRadio.IsChecked)) == false)
            {
                return Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.ColorStruct>.Some(Morph.Wpf.Common.Mappers.WpfColorGradientMapper.ToColorStruct(this.StartColorPicker.GetSelectedColor()));
            }
            return Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.ColorStruct>.None;
        }

        /// <summary>
        /// None checks the None radio and resets the picker to Transparent. Some checks the color
        /// radio and shows the converted color.
        /// </summary>
        private void SetStartColor(Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.ColorStruct> color)
        {
            if ((Morph.FSContracts.OptionExt.IsSome(color) == false))
            {
                this.StartNoneRadio.IsChecked = true;
                this.StartColorPicker.SetSelectedColor(Colors.Transparent);
            }
            else
            {
                this.StartColorRadio.IsChecked = true;
                this.StartColorPicker.SetSelectedColor(Morph.Wpf.Common.Mappers.WpfColorGradientMapper.FromColorStruct(color.Value));
            }
        }

        /// <summary>
        /// Color passed to the preview: the start color, or White when no start color is selected.
        /// </summary>
        private System.Windows.Media.Color GetStartDisplayColor()
        {
            if ((Morph.FSContracts.OptionExt.IsSome(this.GetStartColor()) == false))
            {
                return Colors.White;
            }
            else
            {
                return Morph.Wpf.Common.Mappers.WpfColorGradientMapper.FromColorStruct(this.GetStartColor().Value);
            }
        }

        private bool HasStartColor()
        {
            return ((bool)(this.StartColorRadio.IsChecked));
        }

        private Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.ColorStruct> GetEndColor()
        {
            if (((bool)(this.EndNoneRadio.IsChecked)) == false)
            {
                return Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.ColorStruct>.Some(Morph.Wpf.Common.Mappers.WpfColorGradientMapper.ToColorStruct(this.EndColorPicker.GetSelectedColor()));
            }
            return Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.ColorStruct>.None;
        }

        /// <summary>
        /// Same as SetStartColor, for the end radios and picker.
        /// </summary>
        private void SetEndColor(Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.ColorStruct> color)
        {
            if ((Morph.FSContracts.OptionExt.IsSome(color) == false))
            {
                this.EndNoneRadio.IsChecked = true;
                this.EndColorPicker.SetSelectedColor(Colors.Transparent);
            }
            else
            {
                this.EndColorRadio.IsChecked = true;
                this.EndColorPicker.SetSelectedColor(Morph.Wpf.Common.Mappers.WpfColorGradientMapper.FromColorStruct(color.Value));
            }
        }

        private System.Windows.Media.Color GetEndDisplayColor()
        {
            if ((Morph.FSContracts.OptionExt.IsSome(this.GetEndColor()) == false))
            {
                return Colors.White;
            }
            else
            {
                return Morph.Wpf.Common.Mappers.WpfColorGradientMapper.FromColorStruct(this.GetEndColor().Value);
            }
        }

        private bool HasEndColor()
        {
            return ((bool)(this.EndColorRadio.IsChecked));
        }

        /// <summary>
        /// Returns None when the toggle is off. When the toggle is on but the input is empty it
        /// returns null, which is how F# represents None at runtime, so an empty field reads the
        /// same as a switched-off one.
        /// </summary>
        private Microsoft.FSharp.Core.FSharpOption<decimal> GetCenterValue()
        {
            if (((bool)(this.CenterValueToggle.IsChecked)))
            {
                decimal? value = this.CenterValueInput.Value;
                if ((value == null))
                {
                    return null;
                }
                return Microsoft.FSharp.Core.FSharpOption<decimal>.Some(value.GetValueOrDefault());
            }
            return Microsoft.FSharp.Core.FSharpOption<decimal>.None;
        }

        private void SetCenterValue(Microsoft.FSharp.Core.FSharpOption<decimal> value)
        {
            if ((Morph.FSContracts.OptionExt.IsSome(value) == false))
            {
                this.CenterValueToggle.IsChecked = false;
                this.CenterValueInput.Value = null;
            }
            else
            {
                this.CenterValueToggle.IsChecked = true;
                this.CenterValueInput.Value = value.Value;
            }
        }

        private bool IsCenterValueEnabled()
        {
            return ((bool)(this.CenterValueToggle.IsChecked));
        }

        private void SetCenterValueEnabled(bool enabled)
        {
            this.CenterValueToggle.IsChecked = enabled;
        }

        public decimal? GetLowerBoundCache()
        {
            return this.lowerBoundCache;
        }

        /// <summary>
        /// Stores the supplied bound and shows it in MinValueDisplay. A null bound shows as empty
        /// text, because ToString on an empty nullable returns an empty string.
        /// </summary>
        public void SetLowerBoundCache(decimal? value)
        {
            this.lowerBoundCache = value;
            this.MinValueDisplay.Text = value.ToString();
        }

        /// <summary>
        /// Reads the typed minimum whenever the boundary option index is not 0. An empty input
        /// gives null, the F# None, as in GetCenterValue.
        /// </summary>
        private Microsoft.FSharp.Core.FSharpOption<decimal> GetFixedMinValue()
        {
            if ((this.MinBoundaryFlag.SelectedOptionIndex != 0))
            {
                decimal? value = this.MinValueInput.Value;
                if ((value == null))
                {
                    return null;
                }
                return Microsoft.FSharp.Core.FSharpOption<decimal>.Some(value.GetValueOrDefault());
            }
            return Microsoft.FSharp.Core.FSharpOption<decimal>.None;
        }

        /// <summary>
        /// None selects option 0 and clears the input. Some selects option 1 and fills the input
        /// with the value.
        /// </summary>
        private void SetFixedMinValue(Microsoft.FSharp.Core.FSharpOption<decimal> value)
        {
            if ((Morph.FSContracts.OptionExt.IsSome(value) == false))
            {
                this.MinBoundaryFlag.SelectedOptionIndex = 0;
                this.MinValueInput.Value = null;
            }
            else
            {
                this.MinBoundaryFlag.SelectedOptionIndex = 1;
                this.MinValueInput.Value = value.Value;
            }
        }

        private bool IsFixedMin()
        {
            return (this.MinBoundaryFlag.SelectedOptionIndex == 1);
        }

        /// <summary>
        /// Uses the fixed minimum when that option is selected and a value has been typed, and
        /// otherwise falls back to the lower bound cache, which may be null. For example, fixed off
        /// with a cache of 5 gives 5, and fixed on with 3 typed gives 3 whatever the cache holds.
        /// </summary>
        private decimal? GetEffectiveMin()
        {
            if (this.IsFixedMin() && (Morph.FSContracts.OptionExt.IsSome(this.GetFixedMinValue())))
            {
                return this.GetFixedMinValue().Value;
            }
            else
            {
                decimal? lowerBound = this.GetLowerBoundCache();
                if ((lowerBound == null))
                {
                    return null;
                }
                return this.GetLowerBoundCache().Value;
            }
        }

        public decimal? GetUpperBoundCache()
        {
            return this.upperBoundCache;
        }

        public void SetUpperBoundCache(decimal? value)
        {
            this.upperBoundCache = value;
            this.MaxValueDisplay.Text = value.ToString();
        }

        private Microsoft.FSharp.Core.FSharpOption<decimal> GetFixedMaxValue()
        {
            if ((this.MaxBoundaryFlag.SelectedOptionIndex != 0))
            {
                decimal? value = this.MaxValueInput.Value;
                if ((value == null))
                {
                    return null;
                }
                return Microsoft.FSharp.Core.FSharpOption<decimal>.Some(value.GetValueOrDefault());
            }
            return Microsoft.FSharp.Core.FSharpOption<decimal>.None;
        }

        private void SetFixedMaxValue(Microsoft.FSharp.Core.FSharpOption<decimal> value)
        {
            if ((Morph.FSContracts.OptionExt.IsSome(value) == false))
            {
                this.MaxBoundaryFlag.SelectedOptionIndex = 0;
                this.MaxValueInput.Value = null;
            }
            else
            {
                this.MaxBoundaryFlag.SelectedOptionIndex = 1;
                this.MaxValueInput.Value = value.Value;
            }
        }

        private bool IsFixedMax()
        {
            return (this.MaxBoundaryFlag.SelectedOptionIndex == 1);
        }

        /// <summary>
        /// Same as GetEffectiveMin, for the maximum and the upper bound cache.
        /// </summary>
        private decimal? GetEffectiveMax()
        {
            if (this.IsFixedMax() && (Morph.FSContracts.OptionExt.IsSome(this.GetFixedMaxValue())))
            {
                return this.GetFixedMaxValue().Value;
            }
            else
            {
                decimal? upperBound = this.GetUpperBoundCache();
                if ((upperBound == null))
                {
                    return null;
                }
                return this.GetUpperBoundCache().Value;
            }
        }

        /// <summary>
        /// Each picker shows only when its color radio is checked. The preview shows when at least
        /// one color is chosen, and ColorPickerStack only when both are. Each boundary shows either
        /// its input, when fixed, or the cached value display, when not fixed. The ErrorText
        /// visibility depends on CheckRange having already run in Refresh.
        /// </summary>
        private void UpdateVisibility()
        {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.HasStartColor(), new System.Windows.UIElement[] {
            this.StartColorPicker});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.HasEndColor(), new System.Windows.UIElement[] {
            this.EndColorPicker});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility((this.HasStartColor() || this.HasEndColor()), new System.Windows.UIElement[] {
            this.PreviewBorder,
            this.PreviewGrid});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility((this.HasStartColor() && this.HasEndColor()), new System.Windows.UIElement[] {
            this.ColorPickerStack});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.IsCenterValueEnabled(), new System.Windows.UIElement[] {
            this.CenterValueInput});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.IsFixedMin(), new System.Windows.UIElement[] {
            this.MinValueInput});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility((this.IsFixedMin() == false), new System.Windows.UIElement[] {
            this.MinValueDisplay});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.IsFixedMax(), new System.Windows.UIElement[] {
            this.MaxValueInput});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility((this.IsFixedMax() == false), new System.Windows.UIElement[] {
            this.MaxValueDisplay});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility((this.IsRangeValid() == false), new System.Windows.UIElement[] {
            this.ErrorText});
        }

        private void RedrawPreview()
        {
            this.GradientPreview.InvalidateVisual();
        }

        /// <summary>
        /// Sets ErrorText to the first rule that fails and returns false, or leaves it cleared and
        /// returns true. With no color chosen at all it returns false but leaves ErrorText empty,
        /// so IsRangeValid still reports true. For example, a minimum of 10 and a maximum of 10
        /// stop at the second check with the minimum/maximum message.
        /// </summary>
        private bool CheckRange()
        {
            this.ErrorText.Text = string.Empty;
            if ((this.HasStartColor() == false) && (this.HasEndColor() == false))
            {
                return false;
            }
            if ((this.GetEffectiveMin().HasValue == false) || (this.GetEffectiveMax().HasValue == false))
            {
                this.ErrorText.Text = "The minimum and maximum value must both be defined within this section";
                return false;
            }
            if ((this.GetEffectiveMin().Value >= this.GetEffectiveMax().Value))
            {
                this.ErrorText.Text = "The minimum value must be less than the maximum value";
                return false;
            }
            if ((this.IsCenterValueEnabled() && Morph.FSContracts.OptionExt.IsSome(this.GetCenterValue())))
            {
                if ((Morph.CSContracts.Util.NumberUtil.IsBetween(this.GetCenterValue().Value, this.GetEffectiveMin().Value, this.GetEffectiveMax().Value, false, true) == false))
                {
                    this.ErrorText.Text = "The value specified for the center must lie in between the minimum and maximum values";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the result of the last CheckRange from ErrorText: empty text means the range is
        /// valid.
        /// </summary>
        private bool IsRangeValid()
        {
            return string.IsNullOrEmpty(this.ErrorText.Text);
        }

        /// <summary>
        /// Shows the marker only when the range is valid, both colors are set and a center value is
        /// present. Refresh runs CheckRange just before this, so a valid range with both colors
        /// means min &lt; max and the divisor is not zero. The left margin centers the marker on
        /// its proportional x position: width 200, min 0, max 100 and center 25 give 50, and a
        /// marker 10 wide gets a margin of 45.
        /// </summary>
        private void UpdateCenterMarker()
        {
            if (((this.IsRangeValid() && this.HasStartColor() && this.HasEndColor() && this.IsCenterValueEnabled()) && Morph.FSContracts.OptionExt.IsSome(this.GetCenterValue())))
            {
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, new System.Windows.UIElement[] {
                this.CenterMarker});
                double position = (this.GradientPreview.ActualWidth * ((double)((this.GetCenterValue().Value - this.GetEffectiveMin().Value) / (this.GetEffectiveMax().Value - this.GetEffectiveMin().Value))));
                this.CenterMarker.Margin = new System.Windows.Thickness(position - (this.CenterMarker.ActualWidth / 2d), 0d, 0d, 0d);
            }
            else
            {
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, new System.Windows.UIElement[] {
                this.CenterMarker});
            }
        }

        /// <summary>
        /// Draws the preview with ColorGradientUtils.Render from the current state. It skips
        /// drawing when no color is chosen or the last CheckRange failed. Past those checks, the
        /// last CheckRange found both effective bounds defined, which the .Value reads below depend
        /// on. A missing color or center is passed as null.
        /// </summary>
        private void OnPreviewRender(object sender, Morph.CSContracts.ObjectEventArgs<System.Windows.Media.DrawingContext> e)
        {
            if (((this.HasStartColor() == false) && (this.HasEndColor() == false)))
            {
                return ;
            }
            if ((this.IsRangeValid() == false))
            {
                return ;
            }
            System.Windows.Media.Color? startColor;
            if ((this.HasStartColor() == false))
            {
                startColor = null;
            }
            else
            {
                startColor = this.GetStartDisplayColor();
            }
            System.Windows.Media.Color? endColor;
            if ((this.HasEndColor() == false))
            {
                endColor = null;
            }
            else
            {
                endColor = this.GetEndDisplayColor();
            }
            decimal? centerValue;
            if (((this.IsCenterValueEnabled() && Morph.FSContracts.OptionExt.IsSome(this.GetCenterValue())) == false))
            {
                centerValue = null;
            }
            else
            {
                centerValue = this.GetCenterValue().Value;
            }
            System.Windows.Media.DrawingContext drawingContext = e.Object;
            double width = this.GradientPreview.ActualWidth;
            double height = this.GradientPreview.ActualHeight;
            decimal minValue = this.GetEffectiveMin().Value;
            decimal maxValue = this.GetEffectiveMax().Value;
            Morph.Wpf.Common.Utils.ColorGradientUtils.Render(drawingContext, width, height, startColor, endColor, minValue, maxValue, centerValue);
        }

        /// <summary>
        /// Clicking the preview sets the center value from the click's x position, but only when
        /// both colors are set and min &lt; max. The value is x * (max - min) / width + min,
        /// rounded to a whole number with Math.Round's default to-even rule. For example, x 50 on a
        /// preview 200 wide with range 0 to 100 gives 25. Any exception, such as a decimal division
        /// by zero when the width is 0, goes to the error reporter if one exists.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if ((this.HasStartColor() && this.HasEndColor() && this.GetEffectiveMax().HasValue && this.GetEffectiveMin().HasValue && (this.GetEffectiveMin().Value < this.GetEffectiveMax().Value)))
                {
                    this.SetCenterValueEnabled(true);
                    System.Windows.Point position = e.GetPosition(this.GradientPreview);
                    this.SetCenterValue(Microsoft.FSharp.Core.FSharpOption<decimal>.Some(Math.Round((((decimal)position.X) * ((this.GetEffectiveMax().Value - this.GetEffectiveMin().Value) / ((decimal)this.GradientPreview.ActualWidth))) + this.GetEffectiveMin().Value)));
                }
            }
            catch (System.Exception ex)
            {
                DialogWindowBase.GetErrorReporter()?.Invoke(ex, "Left Mouse Down On Diagram", "");
            }
        }

        /// <summary>
        /// The order matters. CheckRange has to update ErrorText first, because UpdateCenterMarker
        /// and UpdateVisibility both read it through IsRangeValid.
        /// </summary>
        private void Refresh()
        {
            if (this.isLoading == false)
            {
                this.CheckRange();
                this.UpdateCenterMarker();
                this.RedrawPreview();
                this.UpdateVisibility();
            }
        }

        /// <summary>
        /// This handler and the ones below only re-run Refresh, so they do nothing while
        /// LoadFromGradient is running.
        /// </summary>
        private void OnColorModeChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Refresh();
        }

        private void OnStartColorChanged(object sender, System.EventArgs e)
        {
            this.Refresh();
        }

        private void OnEndColorChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Refresh();
        }

        private void OnEndColorChanged(object sender, System.EventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        /// When switched to the fixed option, fills the maximum input with the cached upper bound,
        /// replacing anything typed before, so the fixed value starts at the supplied maximum. With
        /// no cached bound the input keeps what it had.
        /// </summary>
        private void OnMaxBoundaryChanged(object sender, System.EventArgs e)
        {
            if (this.IsFixedMax())
            {
                decimal? upperBound = this.GetUpperBoundCache();
                if ((upperBound != null))
                {
                    this.SetFixedMaxValue(Microsoft.FSharp.Core.FSharpOption<decimal>.Some(upperBound.Value));
                }
            }
            this.Refresh();
        }

        /// <summary>
        /// Same as OnMaxBoundaryChanged, for the minimum and the lower bound cache.
        /// </summary>
        private void OnMinBoundaryChanged(object sender, System.EventArgs e)
        {
            if (this.IsFixedMin())
            {
                decimal? lowerBound = this.GetLowerBoundCache();
                if ((lowerBound != null))
                {
                    this.SetFixedMinValue(Microsoft.FSharp.Core.FSharpOption<decimal>.Some(lowerBound.Value));
                }
            }
            this.Refresh();
        }

        private void OnCenterValueToggled(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Refresh();
        }

        private void OnCenterValueTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.Refresh();
        }

        private void OnMinValueTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.Refresh();
        }

        private void OnMaxValueTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.Refresh();
        }
    }
}
