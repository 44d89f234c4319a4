/*
 * Builds lists of colors that fade linearly between a gradient's colors and white, and paints such
 * a list as a strip of one-pixel vertical lines. The ColorGradient overload of Calculate checks
 * the value range and passes the colors to an overload that splits the steps at the center. That
 * overload relies on the private interpolator and Calc for each channel, and Render calls it with
 * one step per pixel of width.
 */
namespace Morph.Wpf.Common.Utils
{
    using Morph.CSContracts;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using Morph.Wpf.Common.Mappers;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    public static class ColorGradientUtils
    {
        public static Color GetStartColor(this ColorGradient colorGradient)
        {
            return !OptionExt.IsSome(colorGradient.StartColor) ? Colors.White : WpfColorGradientMapper.FromColorStruct(colorGradient.StartColor.Value);
        }

        public static Color GetEndColor(this ColorGradient colorGradient)
        {
            return !OptionExt.IsSome(colorGradient.EndColor) ? Colors.White : WpfColorGradientMapper.FromColorStruct(colorGradient.EndColor.Value);
        }

        /// <summary>
        /// For 2 or more steps the list holds exactly steps colors, beginning and ending on the
        /// given colors, with each channel moving by its difference divided by steps − 1. For
        /// example, red from 0 to 255 over 4 steps gives 0, 85, 170, 255. With fewer steps the list
        /// still holds the two end colors.
        /// </summary>
        private static List<Color> Calculate(Color startColor, Color endColor, int steps)
        {
            List<Color> res = new List<Color>();

            double aDif = endColor.A - startColor.A;
            double rDif = endColor.R - startColor.R;
            double gDif = endColor.G - startColor.G;
            double bDif = endColor.B - startColor.B;

            int aSteps = steps - 1;

            double aInc = aDif / aSteps;
            double rInc = rDif / aSteps;
            double gInc = gDif / aSteps;
            double bInc = bDif / aSteps;

            res.Add(startColor);

            for (int i = 1; i < aSteps; i++)
            {
                res.Add(Color.FromArgb(Calc(startColor.A, aInc, i), Calc(startColor.R, rInc, i), Calc(startColor.G, gInc, i), Calc(startColor.B, bInc, i)));
            }

            res.Add(endColor);

            return res;
        }

        /// <summary>
        /// If Center value given then star color fills startcolor to center,
        /// end color fills center to endcolor.
        /// Star color fills startcolor to end, end color fills full start to end
        /// </summary>
        public static List<Color> Calculate(ColorGradient colorGradient, decimal? autoMinValue, decimal? autoMaxValue, int steps, out decimal? minValue, out decimal? maxValue)
        {
            // An empty gradient sets both outputs to null. The later null returns leave the
            // resolved minimum and maximum in the outputs.
            if (colorGradient == null || colorGradient.IsEmpty())
            {
                minValue = null;
                maxValue = null;
                return null;
            }

            minValue = colorGradient.GetMinValue(autoMinValue);
            maxValue = colorGradient.GetMaxValue(autoMaxValue);
            decimal? centerValue = colorGradient.GetCenterValue();

            if (minValue == null || maxValue == null)
            {
                return null;
            }

            // The minimum must be below the maximum, and any center must pass IsBetween with these
            // flags; otherwise the result is null.
            if (minValue.Value >= maxValue.Value)
            {
                return null;
            }

            if (centerValue != null && !centerValue.Value.IsBetween(minValue.Value, maxValue.Value, false, true))
            {
                return null;
            }

            // A missing color stays null here rather than becoming white, which selects a
            // single-color branch in the next overload.
            Color? startColor = !OptionExt.IsSome(colorGradient.StartColor) ? null : colorGradient.GetStartColor();
            Color? endColor = !OptionExt.IsSome(colorGradient.EndColor) ? null : colorGradient.GetEndColor();

            return Calculate(startColor, endColor, minValue.Value, maxValue.Value, centerValue, steps);
        }

        public static List<Color> Calculate(Color? startColor, Color? endColor, decimal minValue, decimal maxValue, decimal? centerValue, int steps)
        {

            List<Color> res = null;

            if(startColor != null && endColor != null)
            {
                Color ss = startColor.Value;

                // Eğer center value verilmişse startcolor centervalue'ya kadar,
                // endcolor'da center value'dan endvalue'ya dolar
                int ssSteps;
                Color sc = Colors.White;
                Color ec = Colors.White;
                Color es = endColor.Value;

                // The start part gets a share of steps in proportion to where the center lies. For
                // example, 100 steps over 0 to 10 with center 2.5 gives (int)(100 × 2.5 / 10) = 25
                // start steps and 75 end steps. Without a center, steps are halved and rounded
                // down.
                if(centerValue != null)
                {
                    ssSteps = (int)(steps * (centerValue.Value - minValue) / (maxValue - minValue));
                }
                else
                {
                    ssSteps = steps / 2;
                }

                int esSteps = steps - ssSteps;

                 // The start color fades to white, one extra white entry follows, then white fades
                 // to the end color. When both parts have 2 or more steps, the list holds steps +
                 // 1 colors.
                 res = Calculate(ss, sc, ssSteps);
                res.Add(Colors.White);
                res.AddRange(Calculate(ec, es, esSteps));
            }
            else if (startColor != null)
            {
                // With only one color, it fades to or from white across all steps; with neither
                // color, res stays null.
                res = Calculate(startColor.Value, Colors.White, steps);
            }
            else if (endColor != null)
            {
                res = Calculate(Colors.White, endColor.Value, steps);
            }

            return res;
        }

        public static void Render(DrawingContext dc, double w, double h, Color? startColor, Color? endColor, decimal minValue, decimal maxValue, decimal? centerValue)
        {
            if (startColor == null && endColor == null) return;

            // The width is truncated to whole pixels for the step count, and color i is drawn at x
            // = i from y = −1 down to h, so the list's length decides how many columns are
            // painted.
            List<Color> lst = Calculate(startColor, endColor, minValue, maxValue, centerValue, (int)w);

            if (!CollectionUtil.IsListNullOrEmpty(lst))
            {
                for (int i = 0; i <= lst.Count - 1; i++)
                {
                    Pen p = new Pen(new SolidColorBrush(lst[i]), 1);
                    dc.DrawLine(p, new Point(i, -1), new Point(i, h));
                }
            }
        }

        /// <summary>
        /// Adds i increments to the start channel and rounds half to even before the byte cast, so
        /// 127.5 becomes 128 and 0.5 becomes 0.
        /// </summary>
        internal static byte Calc(int startColorCode, double multiplier, int i)
        {
            return (byte)Math.Round((startColorCode + (multiplier * i)), MidpointRounding.ToEven);
        }
    }
}
