namespace Morph.CSContracts
{
	using System;
	using System.Globalization;
	using System.Linq;
	using System.Xml;
	using System.Xml.Linq;

	/// <summary>
	/// Util methods for working with XML.
	/// </summary>
	public static class XmlUtil
	{
		#region General Extension Methods
		#region XElementExtensions

		#region get element value

		/// <summary>
		/// Gets the value of the specified element.
		/// </summary>
		/// <param name="el">An element within an XML doc.</param>
		/// <param name="elementName">The name of an element within the specified XML element.</param>
		/// <param name="defaultValue">The default value to return if the element isn't found.</param>
		/// <returns>The value of the specified element, or the specified default value.</returns>
		public static string GetXElementValue(XElement el, string elementName, string defaultValue = null)
		{
			// The default is used only when the element is missing; a present but empty element
			// returns "".
			if (el.Element(elementName) == null)
			{
				return defaultValue;
			}
			return el.Element(elementName).Value;
		}

		/// <summary>
		/// Gets the value of an element converted to int32.
		/// </summary>
		/// <param name="el">An element within an XML doc.</param>
		/// <param name="elementName">The name of an element within the specified XML element.</param>
		/// <param name="defaultValue">The default value to return if the element isn't found.</param>
		/// <returns>The value of the specified element, or the specified default value, converted to Int32.</returns>
		public static int GetXElementIntValue(XElement el, string elementName, int defaultValue = 0)
		{
			if (el.Element(elementName) == null)
			{
				return defaultValue;
			}
			// Conversion follows the current culture, and "" or non-numeric text throws
			// FormatException; values outside the Int32 range throw OverflowException.
			return Convert.ToInt32(el.Element(elementName).Value);
		}

		/// <summary>
		/// Gets the value of an element converted to int64.
		/// </summary>
		/// <param name="el">An element within an XML doc.</param>
		/// <param name="elementName">The name of an element within the specified XML element.</param>
		/// <param name="defaultValue">The default value to return if the element isn't found.</param>
		/// <returns>The value of the specified element, or the specified default value, converted to Int64.</returns>
		public static Int64 GetXElementLongValue(XElement el, string elementName, Int64 defaultValue = 0)
		{
			if (el.Element(elementName) == null)
			{
				return defaultValue;
			}
			return Convert.ToInt64(el.Element(elementName).Value);
		}

		/// <summary>
		/// Gets the value of an element converted to an Nullable int32.
		/// </summary>
		/// <param name="el">An element within an XML doc.</param>
		/// <param name="elementName">The name of an element within the specified XML element.</param>
		/// <param name="defaultValue">The default value to return if the element isn't found.</param>
		/// <returns>The value of the specified element, or the specified default value, converted to a nullable int.</returns>
		public static Int32? GetXElementNullableIntValue(XElement el, string elementName, Int32? defaultValue = null)
		{
			if (el.Element(elementName) == null)
			{
				return defaultValue;
			}
			// A present element is always converted, so this never returns null; an empty value
			// throws FormatException rather than falling back to the default.
			return Convert.ToInt32(el.Element(elementName).Value);
		}

		/// <summary>
		/// Gets the value of an element converted to Bool.
		/// </summary>
		/// <param name="el">An element within an XML doc.</param>
		/// <param name="elementName">The name of an element within the specified XML element.</param>
		/// <param name="defaultValue">The default value to return if the element isn't found.</param>
		/// <returns>The value of the specified element, or the specified default value, converted to a Bool.</returns>
		public static bool GetXElementBoolValue(XElement el, string elementName, bool defaultValue = false)
		{
			if (el.Element(elementName) == null)
			{
				return defaultValue;
			}
			// Convert.ToBoolean accepts "true"/"false" in any case and throws FormatException for
			// other text such as "1".
			return Convert.ToBoolean(el.Element(elementName).Value);
		}

		/// <summary>
		/// Gets the value of the specified element as the desired enumerated type.
		/// </summary>
		/// <typeparam name="T">The enum type to convert the value to.</typeparam>
		/// <param name="el">An element within an XML doc.</param>
		/// <param name="elementName">The name of an element within the specified XML element.</param>
		/// <param name="defaultValue">The default value to return if the element isn't found.</param>
		/// <returns>The value of the specified element as an enum of the desired type.</returns>
		public static T GetXElementEnumValue<T>(XElement el, string elementName, T defaultValue = default(T))
		{
			if (el.Element(elementName) == null)
			{
				return defaultValue;
			}
			// Enum.Parse is case-sensitive here and also accepts numeric strings, so "2" yields
			// the member with value 2 even if none is defined.
			return (T)Enum.Parse(typeof(T), el.Element(elementName).Value);
		}

		/// <summary>
		/// Gets the value of an element converted to a DateTime.
		/// </summary>
		/// <param name="el">An element within an XML doc.</param>
		/// <param name="elementName">The name of an element within the specified XML element.</param>
		/// <param name="defaultValue">The default value to return if the element isn't found.</param>
		/// <returns>The value of the specified element, or the specified default value, converted to a DateTime.</returns>
		public static DateTime GetXElementDateTimeValue(XElement el, string elementName, DateTime defaultValue = default(DateTime))
		{
			if (el.Element(elementName) == null)
			{
				return defaultValue;
			}
			// Parsing uses the current culture, so a date written under one culture may read
			// differently or fail under another.
			return Convert.ToDateTime(el.Element(elementName).Value);
		}
		/// <summary>
		/// Gets the value of the specified element as a nullable DateTime.
		/// </summary>
		/// <param name="el">An element within an XML doc.</param>
		/// <param name="elementName">The name of an element within the specified XML element.</param>
		/// <param name="defaultValue">The default value to return if the element isn't found.</param>
		/// <returns>The value of the specified element as a nullable DateTime.</returns>
		public static DateTime? GetXElementNullableDateTimeValue(XElement el, string elementName, DateTime? defaultValue = null)
		{
			if (el.Element(elementName) == null)
			{
				return defaultValue;
			}
			// As with the int version, a present element never yields null; an empty or unparsable
			// value throws FormatException.
			return Convert.ToDateTime(el.Element(elementName).Value);
		}

		#endregion get element value

		#region get attribute value

		/// <summary>
		/// Gets the value of an attribute as a string.
		/// </summary>
		/// <param name="el">An element within an XML doc.</param>
		/// <param name="attributeName">The name of an attribute on the specified XML element.</param>
		/// <returns>The value of the specified attribute.</returns>
		public static string GetXAttributeValue(XElement el, string attributeName, bool returnEmptyStringIfNotFound = false)
		{
			if (el.Attribute(attributeName) == null)
			{
				// A missing attribute gives null by default, or "" when the flag is set; a present
				// empty attribute always gives "".
				return returnEmptyStringIfNotFound ? string.Empty : null;
			}
			return el.Attribute(attributeName).Value;
		}

		/// <summary>
		/// Gets the value of an attribute as an int32.
		/// </summary>
		/// <param name="el">An element within an XML doc.</param>
		/// <param name="attributeName">The name of an attribute on the specified XML element.</param>
		/// <param name="defaultValue">The default value to return if the attribute isn't found.</param>
		/// <returns>The value of the specified attribute, or the specified default value, converted to Int32.</returns>
		public static int GetXAttributeIntValue(XElement el, string attributeName, int defaultValue = 0)
		{
			if (el.Attribute(attributeName) == null)
			{
				return defaultValue;
			}
			// Only a missing attribute uses the default; present text that is empty or malformed
			// throws FormatException.
			return Convert.ToInt32(el.Attribute(attributeName).Value);
		}

		/// <summary>
		/// Gets the value of an attribute as an Nullable int32.
		/// </summary>
		/// <param name="el">An element within an XML doc.</param>
		/// <param name="attributeName">The name of an attribute on the specified XML element.</param>
		/// <returns>The value of the specified attribute converted to Int32, or null if the attribute isn't found.</returns>
		public static int? GetXAttributeNullableIntValue(XElement el, string attributeName)
		{
			if (el.Attribute(attributeName) == null)
			{
				return null;
			}
			// Null is returned only when the attribute is missing; an empty value throws
			// FormatException.
			return Convert.ToInt32(el.Attribute(attributeName).Value);
		}


		/// <summary>
		/// Gets the value of an attribute as an Bool.
		/// </summary>
		/// <param name="el">An element within an XML doc.</param>
		/// <param name="attributeName">The name of an attribute on the specified XML element.</param>
		/// <param name="defaultValue">The default value to return if the attribute isn't found.</param>
		/// <returns>The value of the specified attribute, or the specified default value, converted to a Bool.</returns>
		public static bool GetXAttributeBoolValue(XElement el, string attributeName, bool defaultValue = false)
		{
			if (el.Attribute(attributeName) == null)
			{
				return defaultValue;
			}
			// Accepts only "true"/"false" text (any case); anything else throws FormatException.
			return Convert.ToBoolean(el.Attribute(attributeName).Value);
		}

		/// <summary>
		/// Gets the value of an attribute as an Double.
		/// </summary>
		/// <param name="el">An element within an XML doc.</param>
		/// <param name="attributeName">The name of an attribute on the specified XML element.</param>
		/// <param name="defaultValue">The default value to return if the attribute isn't found.</param>
		/// <returns>The value of the specified attribute, or the specified default value, converted to a Double.</returns>
		public static double GetXAttributeDoubleValue(XElement el, string attributeName, double defaultValue = 0)
		{
			if (el.Attribute(attributeName) == null)
			{
				return defaultValue;
			}
			// The value is read with the invariant culture, so "." is always the decimal
			// separator.
			return Convert.ToDouble(el.Attribute(attributeName).Value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Gets the value of the specified attribute as the desired enumerated type.
		/// </summary>
		/// <typeparam name="T">The type of enum to convert the attribute value to.</typeparam>
		/// <param name="el">An element within an XML doc.</param>
		/// <param name="attributeName">The name of an attribute on the specified XML element.</param>
		/// <returns>The value of the specified attribute as an enum of the desired type.</returns>
		public static T GetXAttributeEnumValue<T>(XElement el, string attributeName, T defaultValue = default(T))
		{
			if (el.Attribute(attributeName) == null)
			{
				return defaultValue;
			}
			// Case-sensitive parse; an unknown name throws ArgumentException instead of returning
			// the default.
			return (T)Enum.Parse(typeof(T), el.Attribute(attributeName).Value);
		}
		#endregion get attribute value

		#region Add string attribute/element
		/// <summary>
		/// Null and "" values are skipped, so reading back with GetXAttributeValue gives null, or
		/// "" with its flag set.
		/// </summary>
		public static void AddStringAttributeIfNotEmpty(XElement el, string attributeName, string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				el.Add(new XAttribute(attributeName, value));
			}
		}

		/// <summary>
		/// Null and "" values add no element, so a later read returns the caller's default instead
		/// of an empty string.
		/// </summary>
		public static void AddStringElementIfNotEmpty(XElement el, string elementName, string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				el.Add(new XElement(elementName, value));
			}
		}
		#endregion

		/// <summary>
		/// Each UTF-16 char is tested on its own, so a surrogate half counts as invalid; a null
		/// text throws ArgumentNullException from Any.
		/// </summary>
		public static bool HasInvalidXmlChars(string text)
		{
			return text.Any(c => !XmlConvert.IsXmlChar(c));
		}
		#endregion XElementExtensions
		#endregion
	}
}
