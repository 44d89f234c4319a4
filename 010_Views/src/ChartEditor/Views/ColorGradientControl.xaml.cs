/*
 * Edits a color gradient's start and end colors, optional center value and optional fixed minimum
 * and maximum, and draws a live preview of the result. A caller hands in a gradient with
 * SetGradient, copies it into the controls with LoadFromGradient, checks input with Validate and
 * writes the controls back with ApplyToGradient. The controls themselves hold the edit state:
 * private properties read and write radio buttons, toggles, mode selectors and number boxes,
 * mapping unset values to F# None. Every change handler funnels into Update, which recomputes the
 * error text, places the center marker, redraws the preview and toggles visibility. The values
 * given through SetMinDisplayValue and SetMaxDisplayValue serve as min and max whenever no fixed
 * value is chosen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.FSharp.Core;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
namespace ChartEditor.Views
{
    /// <summary>
    /// Interaction logic for ColorGradientControl.xaml
    /// </summary>
    #pragma warning disable CA1812
    internal sealed partial class ColorGradientEditor : UserControl
    {
        /// <summary>
        /// Gradient being edited, read and written in place; SetGradient must come before
        /// LoadFromGradient or ApplyToGradient, or those calls dereference null.
        /// </summary>
        private ColorGradient mColorGradient;
        /// <summary>
        /// True only while LoadFromGradient sets the controls; Update does nothing while it is set,
        /// so change events raised by each setter do not validate or redraw a half-loaded state.
        /// </summary>
        private bool mLoaded;
        /// <summary>
        /// Minimum and maximum supplied from outside through SetMinDisplayValue and
        /// SetMaxDisplayValue; the OrDefault properties fall back to them whenever the matching
        /// mode selector is not on a fixed value.
        /// </summary>
        private decimal? mFixedMin;
        private decimal? mFixedMax;

        public ColorGradientEditor()
        {
            InitializeComponent();

            // Both pickers get the same chart palette and the same extra colors from
            // configuration.
            startColorPicker.Init(Global.ChartColors);
            startColorPicker.MoreColors = Global.Configuration.CustomColors.MoreColors;

            endColorPicker.Init(Global.ChartColors);
            endColorPicker.MoreColors = Global.Configuration.CustomColors.MoreColors;
        }

        public ColorGradient GetGradient()
        {
            return mColorGradient;
        }

        public void SetGradient(ColorGradient colorGradient)
        {
            mColorGradient = colorGradient;
        }

        /// <summary>
        /// Sets every control from the gradient with Update suppressed, then runs a single Update
        /// once mLoaded is cleared, so validation and the preview see the fully loaded state.
        /// </summary>
        public void LoadFromGradient()
        {
            mLoaded = true;

            StartColor = GetGradient().StartColor;
            EndColor = GetGradient().EndColor;

            CenterEnabled = GetGradient().CenterValue;
            FixedMinEnabled = GetGradient().FixedMinValue;
            FixedMaxEnabled = GetGradient().FixedMaxValue;

            mLoaded = false;

            Update();
        }
        
        /// <summary>
        /// Checks each enabled number box with ValidateValue, stopping at the first failure, then
        /// requires min below max when both are fixed: fixed min 10 and max 10 fails, moves focus
        /// to the min box and shows the must-be-bigger message. Whether the center lies inside the
        /// range is not checked here; only ValidateCenter reports that.
        /// </summary>
        public bool Validate()
        {
            if (CenterIsChecked)
            {
                if (!centerValueBox.ValidateValue(ResourceStrings.Get(-251497647), null))
                {
                    return false;
                }
            }
            if (FixedMinIsChecked)
            {
                if (!fixedMinBox.ValidateValue(ResourceStrings.Get(-251507901), null))
                {
                    return false;
                }
            }
            if (FixedMaxIsChecked)
            {
                if (!fixedMaxBox.ValidateValue(ResourceStrings.Get(-251507881), null))
                {
                    return false;
                }
            }

            if (FixedMinIsChecked && FixedMaxIsChecked)
            {
                if (FixedMinEnabledOrDefault.Value >= FixedMaxEnabledOrDefault.Value)
                {
                    fixedMinBox.Focus();
                    UiHelper.ShowMustBeBiggerThan(Translations.Translator.DefaultValueTranslations.FixedMaximum, this);

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies the controls back into the gradient; a transparent color, an unchecked center,
        /// and a min or max in the non-fixed mode or with an empty box are all stored as None.
        /// </summary>
        public void ApplyToGradient()
        {
            GetGradient().StartColor = StartColor;
            GetGradient().EndColor = EndColor;
            GetGradient().CenterValue = CenterEnabled;
            GetGradient().FixedMinValue = FixedMinEnabled;
            GetGradient().FixedMaxValue = FixedMaxEnabled;
        }

        /// <summary>
        /// None when the transparent radio is chosen, otherwise the picker color converted to a
        /// ColorStruct; the setter selects the matching radio and, for None, resets the picker to
        /// transparent.
        /// </summary>
        private FSharpOption<ColorStruct> StartColor
        {
            get
            {
                if (startTransparentRadio.IsChecked.Value)
                {
                    return FSharpOption<ColorStruct>.None;
                }
                else
                {
                    return ColorGradientHelper.ToColorStruct(startColorPicker.SelectedColor);
                }
            }
            set
            {
                if (!OptionExt.IsSome(value))
                {
                    startTransparentRadio.IsChecked = true;
                    startColorPicker.SelectedColor = Colors.Transparent;
                }
                else
                {
                    startColorRadio.IsChecked = true;
                    startColorPicker.SelectedColor = ColorGradientHelper.FromColorStruct(value.Value);
                }
            }
        }

        /// <summary>
        /// Color used for drawing: the chosen start color, or white when StartColor is None.
        /// </summary>
        private Color StartColorOrTransparent
        {
            get
            {
                if (OptionExt.IsSome(StartColor))
                {
                    return ColorGradientHelper.FromColorStruct(StartColor.Value);
                }
                else
                {
                    return Colors.White;
                }
            }
        }

        private bool UseCustomStartColor => startColorRadio.IsChecked.Value;

        /// <summary>
        /// Mirrors StartColor for the end radios and picker.
        /// </summary>
        private FSharpOption<ColorStruct> EndColor
        {
            get
            {
                if (endTransparentRadio.IsChecked.Value)
                {
                    return FSharpOption<ColorStruct>.None;
                }
                else
                {
                    return ColorGradientHelper.ToColorStruct(endColorPicker.SelectedColor);
                }
            }
            set
            {
                if (!OptionExt.IsSome(value))
                {
                    endTransparentRadio.IsChecked = true;
                    endColorPicker.SelectedColor = Colors.Transparent;
                }
                else
                {
                    endColorRadio.IsChecked = true;
                    endColorPicker.SelectedColor = ColorGradientHelper.FromColorStruct(value.Value);
                }
            }
        }

        /// <summary>
        /// Mirrors StartColorOrTransparent for the end color, also falling back to white.
        /// </summary>
        private Color EndColorOrTransparent
        {
            get
            {
                if (OptionExt.IsSome(EndColor))
                {
                    return ColorGradientHelper.FromColorStruct(EndColor.Value);
                }
                else
                {
                    return Colors.White;
                }
            }
        }

        private bool UseCustomEndColor => endColorRadio.IsChecked.Value;

        /// <summary>
        /// Some only when the toggle is on and the box holds a number, the decimal being wrapped by
        /// the option type's implicit conversion; a checked toggle with an empty box reads as None.
        /// Setting None unchecks the toggle and empties the box.
        /// </summary>
        private FSharpOption<decimal> CenterEnabled
        {
            get
            {
                if (centerEnabledToggle.IsChecked.Value)
                {
                    if (centerValueBox.Value.HasValue)
                    {
                        return centerValueBox.Value.Value;
                    }
                }

                return FSharpOption<decimal>.None;
            }
            set
            {
                if (!OptionExt.IsSome(value))
                {
                    centerEnabledToggle.IsChecked = false;
                    centerValueBox.Value = null;
                }
                else
                {
                    centerEnabledToggle.IsChecked = true;
                    centerValueBox.Value = value.Value;
                }
            }
        }

        private bool CenterIsChecked => centerEnabledToggle.IsChecked.Value;

        public decimal? GetMinDisplayValue()
        {
            return mFixedMin;
        }

        /// <summary>
        /// Stores the external minimum and shows it in minDisplayBox; a null value shows as an
        /// empty string, since Nullable ToString returns empty when there is no value.
        /// </summary>
        public void SetMinDisplayValue(decimal? value)
        {
            mFixedMin = value;
            minDisplayBox.Text = value.ToString();
        }

        /// <summary>
        /// Selector index 0 means no fixed minimum and gives None; index 1 gives the box value, or
        /// None when the box is empty. The setter picks the index from whether the option is Some.
        /// </summary>
        private FSharpOption<decimal> FixedMinEnabled
        {
            get
            {
                if (minModeSelector.SelectedIndex == 0) return FSharpOption<decimal>.None;

                var value = fixedMinBox.Value;
                if (!value.HasValue) return FSharpOption<decimal>.None;

                return value.Value;
            }
            set
            {
                if (!OptionExt.IsSome(value))
                {
                    minModeSelector.SelectedIndex = 0;
                    fixedMinBox.Value = null;
                }
                else
                {
                    minModeSelector.SelectedIndex = 1;
                    fixedMinBox.Value = value.Value;
                }
            }
        }

        /// <summary>
        /// Effective minimum: the fixed box value when index 1 is chosen and the box is filled,
        /// otherwise the display value, otherwise null. With index 0 and SetMinDisplayValue(10) it
        /// returns 10 even if fixedMinBox still holds 5.
        /// </summary>
        private decimal? FixedMinEnabledOrDefault
        {
            get
            {
                if (FixedMinIsChecked)
                {
                    if (OptionExt.IsSome(FixedMinEnabled))
                    {
                        return FixedMinEnabled.Value;
                    }
                }

                if (GetMinDisplayValue().HasValue)
                {
                    return GetMinDisplayValue().Value;
                }
                else
                {
                    return null;
                }
            }
        }

        private bool FixedMinIsChecked => minModeSelector.SelectedIndex == 1;

        public decimal? GetMaxDisplayValue()
        {
            return mFixedMax;
        }

        /// <summary>
        /// Mirrors SetMinDisplayValue for the maximum and maxDisplayBox.
        /// </summary>
        public void SetMaxDisplayValue(decimal? value)
        {
            mFixedMax = value;
            maxDisplayBox.Text = value.ToString();
        }

        /// <summary>
        /// Mirrors FixedMinEnabled using maxModeSelector and fixedMaxBox.
        /// </summary>
        private FSharpOption<decimal> FixedMaxEnabled
        {
            get
            {
                if (maxModeSelector.SelectedIndex == 0) return FSharpOption<decimal>.None;

                var value = fixedMaxBox.Value;
                if (!value.HasValue) return FSharpOption<decimal>.None;

                return value.Value;
            }
            set
            {
                if (!OptionExt.IsSome(value))
                {
                    maxModeSelector.SelectedIndex = 0;
                    fixedMaxBox.Value = null;
                }
                else
                {
                    maxModeSelector.SelectedIndex = 1;
                    fixedMaxBox.Value = value.Value;
                }
            }
        }

        /// <summary>
        /// Mirrors FixedMinEnabledOrDefault for the maximum, falling back to the value from
        /// SetMaxDisplayValue.
        /// </summary>
        private decimal? FixedMaxEnabledOrDefault
        {
            get
            {
                if (FixedMaxIsChecked)
                {
                    if (OptionExt.IsSome(FixedMaxEnabled))
                    {
                        return FixedMaxEnabled.Value;
                    }
                }

                if (GetMaxDisplayValue().HasValue)
                {
                    return GetMaxDisplayValue().Value;
                }
                else
                {
                    return null;
                }
            }
        }

        private bool FixedMaxIsChecked => maxModeSelector.SelectedIndex == 1;

        /// <summary>
        /// The steps depend on their order: ValidateCenter writes errorText first, and
        /// HighlightGradientRange and UpdateVisibility then read it through IsValidAlldefaults, so
        /// validating later would make them act on the previous error.
        /// </summary>
        private void Update()
        {
            if (mLoaded == false)
            {
                ValidateCenter();
                this.HighlightGradientRange();
                InvalidateCenterWidth();
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Pickers show only with their color radio; the preview shows when at least one side uses
        /// a color and the color row only when both do. Each of min and max shows its editable box
        /// in fixed mode and its display box otherwise, and the error text shows only when it is
        /// not empty.
        /// </summary>
        private void UpdateVisibility()
        {
            WpfUtil.SetVisibility(UseCustomStartColor, startColorPicker);
            WpfUtil.SetVisibility(UseCustomEndColor, endColorPicker);

            WpfUtil.SetVisibility(UseCustomStartColor || UseCustomEndColor, previewBorder, previewGrid);

            WpfUtil.SetVisibility(UseCustomStartColor && UseCustomEndColor, colorRowPanel);

            WpfUtil.SetVisibility(CenterIsChecked, centerValueBox);

            WpfUtil.SetVisibility(FixedMinIsChecked, fixedMinBox);
            WpfUtil.SetVisibility(!FixedMinIsChecked, minDisplayBox);

            WpfUtil.SetVisibility(FixedMaxIsChecked, fixedMaxBox);
            WpfUtil.SetVisibility(!FixedMaxIsChecked, maxDisplayBox);

            WpfUtil.SetVisibility(!IsValidAlldefaults(), errorText);
        }

        private void InvalidateCenterWidth()
        {
            gradientPreview.InvalidateVisual();
        }

        /// <summary>
        /// Sets errorText and returns false at the first failed rule: with no colors there is
        /// nothing to check and the text stays empty; min and max must both resolve, min must be
        /// below max, and a checked, filled center must pass NumberUtil.IsBetween against them.
        /// Update ignores the return value and relies on errorText alone.
        /// </summary>
        private bool ValidateCenter()
        {
            errorText.Text = string.Empty;

            if (!UseCustomStartColor && !UseCustomEndColor)
            {
                return false;
            }

            if (!FixedMinEnabledOrDefault.HasValue || !FixedMaxEnabledOrDefault.HasValue)
            {
                errorText.Text = "Please set all of min, center and max values";

                return false;
            }

            if (FixedMinEnabledOrDefault.Value >= FixedMaxEnabledOrDefault.Value)
            {
                errorText.Text = Translations.Translator.DefaultValueTranslations.FixedMaximum;

                return false;
            }
            if (CenterIsChecked && OptionExt.IsSome(CenterEnabled))
            {                
                if (NumberUtil.IsBetween(CenterEnabled.Value, FixedMinEnabledOrDefault.Value, FixedMaxEnabledOrDefault.Value, false, true)==false)
                {
                    errorText.Text = "Center must be within the min and max";

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when ValidateCenter left no message, which includes the case where neither side
        /// uses a color.
        /// </summary>
        private bool IsValidAlldefaults()
        {
            return string.IsNullOrEmpty(this.errorText.Text);
        }

        /// <summary>
        /// The marker is placed only when validation passed with both colors and a center, so min
        /// was below max and the divisor is positive. The left margin is the center's fraction of
        /// the range times the preview width, minus half the marker width to center it: width 200,
        /// min 0, max 100, center 25 gives 50, and a 10-wide marker gets margin 45.
        /// </summary>
        private void HighlightGradientRange()
        {
            if (IsValidAlldefaults() && UseCustomStartColor && UseCustomEndColor && CenterIsChecked && OptionExt.IsSome(CenterEnabled))
            {
                WpfUtil.SetVisibility(true, centerMarker);
                var centerMargin = gradientPreview.ActualWidth * (double)((CenterEnabled.Value - FixedMinEnabledOrDefault.Value) / (FixedMaxEnabledOrDefault.Value - FixedMinEnabledOrDefault.Value));
                centerMarker.Margin = new Thickness(centerMargin - (centerMarker.ActualWidth / 2), 0, 0, 0);
            }
            else
            {
                WpfUtil.SetVisibility(false, centerMarker);
            }
        }

        /// <summary>
        /// Draw handler for the preview; it skips drawing when no side uses a color or an error is
        /// shown. A transparent side is passed as a null color and an unset center as null, and the
        /// min and max passed are the effective ones.
        /// </summary>
        private void mGradientColor1_RenderLinearGradient(object sender, ObjectEventArgs<DrawingContext> e)
        {
            if (!UseCustomStartColor && !UseCustomEndColor)
            {
                return;
            }
            if (!IsValidAlldefaults())
            {
                return;
            }

            var startColor = UseCustomStartColor ? StartColorOrTransparent : default(Color?);
            var endColor = UseCustomEndColor ? EndColorOrTransparent : default(Color?);
            var centerInput = (CenterIsChecked && OptionExt.IsSome(CenterEnabled)) ? CenterEnabled.Value : default(decimal?);

            ColorGradientHelper.Render(e.Object, gradientPreview.ActualWidth, gradientPreview.ActualHeight, startColor, endColor, FixedMinEnabledOrDefault.Value, FixedMaxEnabledOrDefault.Value, centerInput);
        }

        /// <summary>
        /// This and every handler below only call Update, so any control change re-validates and
        /// refreshes the preview.
        /// </summary>
        private void Update(object sender, RoutedEventArgs e)
        {
            Update();
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            Update();
        }

        private void UpdateCheck(object sender, RoutedEventArgs e)
        {
            Update();
        }

        private void mCenterNumberBox_OnIsCheckedChanged(object sender, EventArgs e)
        {
            Update();
        }

        private void mFixedMinNumberBox_IsCheckedChanged(object sender, EventArgs e)
        {
            Update();
        }

        private void mFixedMaxNumberBox_IsCheckedChanged(object sender, EventArgs e)
        {
            Update();
        }

        private void mColorGradientControl_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            Update();
        }

        private void OnCenterTextChanged(object sender, TextChangedEventArgs e)
        {
            Update();
        }

        private void OnFixedMinTextChanged(object sender, TextChangedEventArgs e)
        {
            Update();
        }

        private void OnFixedMaxTextChanged(object sender, TextChangedEventArgs e)
        {
            Update();
        }
    }
}
