/*
 * Adds query helpers, XML persistence, value equality and deep copying for ColorGradient. A
 * gradient has five F# option parts: start color, end color, center value, fixed minimum and fixed
 * maximum. The extension members tell callers whether a gradient has any colors and resolve its
 * range, with fixed bounds taking precedence over values computed by the caller. Read and Save
 * mirror each other: each part maps to one attribute, written only when the option holds a value
 * and read only when the attribute exists. A part saved as absent therefore comes back with the
 * freshly constructed gradient's default.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.CSContracts
{
    public static class ColorGradientHelper
    {
        /// <summary>
        /// Extension block: the members inside are called like instance methods on a ColorGradient,
        /// for example gradient.IsEmpty().
        /// </summary>
        extension(ColorGradient colorGradient)
        {
            // True only when neither color is set; center, minimum and maximum are ignored, so a
            // gradient with only a fixed range still counts as empty.
            public bool IsEmpty()
            {
                return colorGradient.StartColor.IsNone() && colorGradient.EndColor.IsNone();
            }

            // A fixed minimum overrides the caller's computed one: FixedMinValue Some 10 with
            // autoMinValue 3 gives 10, None with 3 gives 3, and None with null gives null.
            public decimal? GetMinValue(decimal? autoMinValue)
            {
                return colorGradient.FixedMinValue.IsNone() ? autoMinValue : colorGradient.FixedMinValue.Value;
            }

            // Same precedence as GetMinValue, applied to the upper bound.
            public decimal? GetMaxValue(decimal? autoMaxValue)
            {
                return colorGradient.FixedMaxValue.IsNone() ? autoMaxValue : colorGradient.FixedMaxValue.Value;
            }

            // Turns the F# option into a nullable decimal, with None becoming null.
            public decimal? GetCenterValue()
            {
                return colorGradient.CenterValue.IsSome()
                       ? colorGradient.CenterValue.Value
                       : null;
            }
        }
        
        // XML Serialization
        public static ColorGradient Read(System.Xml.Linq.XElement data)
        {
            // Starts from a default gradient and overwrites only the parts whose attribute is
            // present; the element's own name is not checked.
            var res = new ColorGradient();

            if (data.Attribute("startColor") != null)
            {
                // Colors are stored as the string produced by ColorStruct.Serialize in Save and
                // are turned back into colors with Deserialize.
                var val = Util.XmlUtil.GetXAttributeValue(data, "startColor", true, false);
                var color = ColorStruct.Deserialize(val);
                res.StartColor = color;
            }

            if (data.Attribute("endColor") != null)
            {
                var val = Util.XmlUtil.GetXAttributeValue(data, "endColor", true, false);
                var color = ColorStruct.Deserialize(val);
                res.EndColor = color;
            }

            if (data.Attribute("centerValue") != null)
            {
                res.CenterValue = Util.XmlUtil.GetXAttributeDecimalValue(data, "centerValue");
            }

            if (data.Attribute("minValue") != null)
            {
                res.FixedMinValue = Util.XmlUtil.GetXAttributeDecimalValue(data, "minValue");
            }

            if (data.Attribute("maxValue") != null)
            {
                res.FixedMaxValue = Util.XmlUtil.GetXAttributeDecimalValue(data, "maxValue");
            }

            return res;
        }

        public static System.Xml.Linq.XElement Save(ColorGradient colorGradient, string name)
        {
            // The caller picks the element name because Read ignores it; an empty gradient saves
            // as a bare element with no attributes.
            var res = new System.Xml.Linq.XElement(name);

            if (colorGradient.StartColor.IsSome())
            {
                Util.XmlUtil.AddStringAttribute(res, "startColor", colorGradient.StartColor.Value.Serialize(), false);
            }

            if (colorGradient.EndColor.IsSome())
            {
                Util.XmlUtil.AddStringAttribute(res, "endColor", colorGradient.EndColor.Value.Serialize(), false);
            }

            if (colorGradient.CenterValue.IsSome())
            {
                res.Add(Util.XmlUtil.CreateAttribute("centerValue", colorGradient.CenterValue.Value));
            }

            if (colorGradient.FixedMinValue.IsSome())
            {
                res.Add(Util.XmlUtil.CreateAttribute("minValue", colorGradient.FixedMinValue.Value));
            }

            if (colorGradient.FixedMaxValue.IsSome())
            {
                res.Add(Util.XmlUtil.CreateAttribute("maxValue", colorGradient.FixedMaxValue.Value));
            }

            return res;
        }

        // Clone & Equals
        static bool OptionColorEquals(FSharpOption<ColorStruct> a, FSharpOption<ColorStruct> b)
        {
            // Both absent counts as equal; one present and one absent counts as unequal.
            if (a.IsNone() && b.IsNone())
            {
                return true;
            }
            if (a.IsSome() && b.IsSome())
            {
                // Compares the four channels one by one, so two colors match exactly when alpha,
                // red, green and blue are all the same.
                return a.Value.A == b.Value.A
                    && a.Value.R == b.Value.R
                    && a.Value.G == b.Value.G
                    && a.Value.B == b.Value.B;
            }
            return false;
        }

        static bool OptionDecimalEquals(FSharpOption<decimal> a, FSharpOption<decimal> b)
        {
            if (a.IsNone() && b.IsNone())
            {
                return true;
            }
            if (a.IsSome() && b.IsSome())
            {
                return a.Value == b.Value;
            }
            return false;
        }

        static ColorStruct CloneColor(ColorStruct a)
        {
            return new ColorStruct(a.A, a.R, a.G, a.B);
        }

        public static bool AreEqual(ColorGradient value1, ColorGradient value2)
        {
            // Two nulls are equal and a null against a non-null is not; otherwise every one of the
            // five parts must match.
            if (value1 == null && value2 == null)
            {
                return true;
            }

            return value1 != null
                   && value2 != null
                   && OptionColorEquals(value1.StartColor, value2.StartColor)
                   && OptionColorEquals(value1.EndColor, value2.EndColor)
                   && OptionDecimalEquals(value1.CenterValue, value2.CenterValue)
                   && OptionDecimalEquals(value1.FixedMinValue, value2.FixedMinValue)
                   && OptionDecimalEquals(value1.FixedMaxValue, value2.FixedMaxValue);
        }
        
        public static ColorGradient Clone(ColorGradient value)
        {
            // Null passes through. Each present color is rebuilt from its channels and each
            // present decimal is wrapped in a new option, so the copy shares no option instances
            // with the source.
            if (value == null)
            {
                return null;
            }
            return new ColorGradient
            {
                StartColor = value.StartColor.IsSome() ? new FSharpOption<ColorStruct>(CloneColor(value.StartColor.Value)) : FSharpOption<ColorStruct>.None,
                EndColor = value.EndColor.IsSome() ? new FSharpOption<ColorStruct>(CloneColor(value.EndColor.Value)) : FSharpOption<ColorStruct>.None,
                CenterValue = value.CenterValue.IsSome() ? new FSharpOption<decimal>(value.CenterValue.Value) : FSharpOption<decimal>.None,
                FixedMinValue = value.FixedMinValue.IsSome() ? new FSharpOption<decimal>(value.FixedMinValue.Value) : FSharpOption<decimal>.None,
                FixedMaxValue = value.FixedMaxValue.IsSome() ? new FSharpOption<decimal>(value.FixedMaxValue.Value) : FSharpOption<decimal>.None,
            };
        }
    }
    
    namespace Colors
    {
        public class KnownColors
        {
            /// <summary>
            /// Argument order is alpha, red, green, blue, as in CloneColor, so alpha 0 makes this
            /// fully transparent; each read builds a new instance.
            /// </summary>
            public static ColorStruct Transparent => new ColorStruct(0, 255, 255, 255);
            /// <summary>
            /// Opaque black: alpha 255 with all color channels at 0.
            /// </summary>
            public static ColorStruct Black => new ColorStruct(255, 0, 0, 0);
        }
    }
}
