/*
 * Turns a nullable decimal metric into display text according to a CatalogMetricFormat, returning
 * an empty string when there is no value. RenderMetric picks one of three paths from the NoScaling
 * and NoFormatting flags and may divide by a power of 1000 with a matching suffix.
 * FormatMetricValue then applies the separators, parenthesised negatives, the suffix and the
 * custom prefix and postfix.
 */
using System;
using System.Globalization;

using Morph.Server.BusinessLogic.Catalog;

namespace Morph.Server.BusinessLogic.Services.DataCatalog
{
	public static class SpaceCatalogMetricRenderer
	{
		public static string RenderMetric(decimal? value, CatalogMetricFormat format)
		{
			if (format is null) throw new ArgumentNullException(nameof(format));
			if (!value.HasValue) return string.Empty;

			// Suffixes are indexed by power of 1000: index 0 has none and index 3 is the billions
			// prefix.
			string[] dim = new[] { string.Empty, format.ThousandsScalingPrefix, format.MillionsScalingPrefix, format.BillionsScalingPrefix };

			decimal scaleFactor = 1.0000000000000000000000000000M;
			decimal scaledValue = value.Value / scaleFactor;

			if (format.NoScaling && format.NoFormatting)
			{
				// No formatting
				return RenderNoFormattingNoScaling(scaledValue, format);
			}

			int index = 0;
			decimal autoScaled = scaledValue;
			if (!format.NoScaling)
			{
				// The index is floor(log10|v| / 3), capped at 3. For example, 2,500,000 gives
				// log10 6.4 and index 2, so 2.5 with the millions prefix; 5e12 stays at billions
				// as 5000; magnitudes below 1 go negative and are clamped to 0.
				index = Math.Min((int)Math.Floor(Math.Log10((double)Math.Abs(scaledValue)) / 3), dim.Length - 1);
				if (index < 0) index = 0;
				autoScaled = scaledValue / (decimal)Math.Pow(1000, index);
			}

			if (format.NoFormatting)
			{
				return RenderNoFormatting(autoScaled, dim, index, format);
			}

			return FormatMetricValue($"N{format.DecimalPlaces}", autoScaled, dim[index], format);
		}

		private static string RenderNoFormattingNoScaling(decimal value, CatalogMetricFormat a)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		private static string RenderNoFormatting(decimal scaledValue, string[] dim, int index, CatalogMetricFormat format)
		{
			// Unscaled values print with four significant digits and scaled ones with one decimal,
			// so 1,234 becomes 1.2 plus the thousands prefix.
			if (index < 1)
			{
				return FormatMetricValue("G4", scaledValue, string.Empty, format);
			}
			return FormatMetricValue("N1", scaledValue, dim[index], format);
		}

		private static string FormatMetricValue(string formatString, decimal value, string optionalDim, CatalogMetricFormat format)
		{
			// The invariant culture's NumberFormatInfo is read-only, so a copy is edited.
			var nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
			nfi.NumberDecimalSeparator = Morph.CSContracts.Util.TextUtil.DecimalSeparatorToString(format.DecimalSeparator);
			nfi.NumberGroupSeparator = Morph.CSContracts.Util.TextUtil.ThousandSeparatorToString(format.ThousandSeparator, format.DecimalSeparator);

			string formatted = value.ToString(formatString, nfi);
			if (format.NegativeNumberFormat == CSContracts.NegativeNumberFormat.Parenthesis)
			{
				// Because of this order, -1.5 becomes (1.5), the suffix lands outside the
				// parenthesis, and the custom prefix and postfix wrap everything.
				if (value < 0) formatted = formatted.Replace("-", "(") + ")";
			}
			if (!string.IsNullOrEmpty(optionalDim))
			{
				formatted += optionalDim;
			}
			if (format.NumberCustomPrefix != null)
			{
				formatted = format.NumberCustomPrefix + formatted;
			}
			if (format.NumberCustomPostfix != null)
			{
				formatted += format.NumberCustomPostfix;
			}
			return formatted;
		}
    }
}
