/*
 * Static helpers for WPF code. Drag-threshold checks compare two points against the system drag
 * distances. Template application walks the visual tree and replaces control templates, with
 * exclusions by name or by type. The class also focuses a control inside an item container, shifts
 * rectangles by half a pixel for crisp lines, reads clipboard or drag data with every exception
 * turned into default(T), and abbreviates multi-line tooltip text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Morph.Util
{
    public static class ControlsUtil
    {
        /// <summary>
        /// These are the per-line character limit and line count that GetMultilineToolTip applies.
        /// </summary>
        public const int MaxToolTipChars = 150;
        public const int MaxToolTipLines = 3;

        /// <summary>
        /// Generally, use this with a base point, and a second point captured on MouseMove.
        /// </summary>
        public static bool IsBigMouseMove(Point pt1, Point pt2, double? dx = null, double? dy = null)
        {
            if (dx == null)
                dx = SystemParameters.MinimumHorizontalDragDistance;

            if (dy == null)
                dy = SystemParameters.MinimumVerticalDragDistance;

            // The comparison is inclusive on either axis. With a horizontal threshold of 4, a move
            // from (0,0) to (4,1) counts as big.
            if (Math.Abs(pt2.X - pt1.X) >= dx || Math.Abs(pt2.Y - pt1.Y) >= dy)
                return true;

            return false;
        }

        /// <summary>
        /// The resource lookup starts at el and repeats for each matching control that is not
        /// excluded by Name.
        /// </summary>
        public static void ApplyTemplate<T>(FrameworkElement el, string templateName, params string[] exceptNames) where T : Control
        {
            foreach (var typeControl in el.FindVisualChildren<T>())
            {
                if (!exceptNames.Contains(typeControl.Name))
                    typeControl.Template = (ControlTemplate)el.FindResource(templateName);
            }
        }

        public static void ApplyTemplateExceptTypes<T>(FrameworkElement el, string templateName, params Type[] exceptTypes) where T : Control
        {
            foreach (var typeControl in el.FindVisualChildren<T>())
            {
                if (!exceptTypes.Contains(typeControl.GetType()))
                    typeControl.Template = (ControlTemplate)el.FindResource(templateName);
            }
        }

        // used after validation functions detect a problem
        public static void FocusItemControl(ItemsControl ctlItems, object item, string controlName)
        {
            // If no control is found the call does nothing. Focus is invoked by method name on
            // whatever object comes back.
            var ctl = ctlItems.FindItemControl(item, controlName, false);
            ctl?.InvokeInstanceMethod(nameof(Control.Focus));
        }

        public static void FocusItemControl(ItemsControl ctlItems, int index, string controlName)
        {
            var ctl = ctlItems.FindItemControl(index, controlName, false);
            ctl?.InvokeInstanceMethod(nameof(Control.Focus));
        }

        /// <summary>
        /// https://stackoverflow.com/questions/2179432/wpf-canvas-onrender-one-pixel-line-issue
        /// </summary>
        static public Rect AdjustRectForWpfDrawing(Rect rect)
        {
            // Only X and Y are shifted; width and height keep their values.
            return new Rect(AddHalfIfWhole(rect.X), AddHalfIfWhole(rect.Y), rect.Width, rect.Height);
        }

        static public double AddHalfIfWhole(double value)
        {
            // A whole coordinate such as 10 becomes 10.5, placing a one-pixel line on a pixel
            // center; 10.25 is returned unchanged.
            if (value.IsWholeNumber())
                return value+0.5;

            return value;
        }

        public static T SafeGetFromDataObject<T>(IDataObject data)
        {
            try
            {
                // A failure in GetDataPresent, GetData or the cast is caught, so a bad format or
                // type also yields default(T).
                return data.GetDataPresent(typeof(T)) ? (T) data.GetData(typeof(T)) : default(T);
            }
            catch
            {
                return default(T);
            }
        }

        public static T SafeGetFromDataObject<T>(IDataObject data, string format)
        {
            try
            {
                return data.GetDataPresent(format) ? (T) data.GetData(format) : default(T);
            }
            catch
            {
                return default(T);
            }
        }

        public static string GetMultilineToolTip(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // The chain of IndexOf calls only decides whether any line break exists. A null,
                // empty or single-line value returns string.Empty.
                var index = value.IndexOf("\r\n");
                if (index == -1)
                    index = value.IndexOf('\n');

                if (index == -1)
                    index = value.IndexOf('\v');

                if (index == -1)
                    index = value.IndexOf('\f');

                if (index == -1)
                    index = value.IndexOf('\r');

                if (index > -1)
                {
                    // "\r\n" comes first so a CRLF splits once instead of leaving an empty line.
                    // For "a\nb\nc\nd", only a, b and c are kept.
                    var lines = value.Split(new[] { "\r\n", "\n", "\v", "\f", "\r" }, StringSplitOptions.None).Take(MaxToolTipLines).ToArray();
                    for (var i = 0; i < lines.Length; i++)
                    {
                        lines[i] = lines[i].AbbreviateWithEllipsis(MaxToolTipChars);
                    }

                    return string.Join("\r\n", lines);
                }
            }

            return string.Empty;
        }
    }
}
