/*
 * Models the field separator for delimited text: a fixed set of named separators plus a custom
 * one. The custom value is stored as a hex string with two uppercase hex digits per character.
 * TextSeparatorFromString encodes raw text into that form, TextSeparatorToString and ToChars
 * decode it back, and FormatHexString renders it for display. Serialization, validation, equality
 * and hashing use CustomSeparator only when the type is Custom.
 */
using System;
using System.Text;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Settings;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
	public class TextSeparator : IEquatable<TextSeparator>
	{
		#region Properties

		private TextSeparatorType _separatorType;

		public TextSeparator()
			: this(TextSeparatorType.Comma)
		{
		}

		/// <summary>
		/// Holds the hex-encoded form, e.g. "3A3A" for "::", not the raw separator text.
		/// </summary>
		private string _customSeparator = string.Empty;

		public TextSeparator(TextSeparatorType separator)
		{
			this.SeparatorType = separator;
		}

		public TextSeparator(TextSeparatorType separator, string customSeparator)
			: this(separator)
		{
			this.CustomSeparator = customSeparator;
		}

		public TextSeparatorType SeparatorType
		{
			get { return _separatorType; }
			set { _separatorType = value; }
		}

		public string CustomSeparator
		{
			get { return _customSeparator; }
			set { _customSeparator = value; }
		}

		#endregion

		#region Serialization

		public void Read(XElement data)
		{
			this.SeparatorType = data.GetXAttributeEnumValue<TextSeparatorType>(SerializationNames.SourceSeparator, this.SeparatorType);
			// Only a Custom type reads the custom attribute. Other types keep whatever
			// CustomSeparator was already set.
			if (this.SeparatorType == TextSeparatorType.Custom)
				this.CustomSeparator = data.GetXAttributeValue(SerializationNames.SourceCustomSeparator);
		}

		public XElement Save(string name)
		{
			XElement x = new XElement(name,
				XmlUtil.CreateAttribute(SerializationNames.SourceSeparator, this.SeparatorType));
			if (this.SeparatorType == TextSeparatorType.Custom)
				x.Add(XmlUtil.CreateAttribute(SerializationNames.SourceCustomSeparator, this.CustomSeparator));

			return x;
		}

		#endregion

		#region Methods

		public TextSeparator Clone()
		{
			return (TextSeparator)MemberwiseClone();
		}

		public void ValidateProperties(ErrorCollection res, string append = "")
		{
			// An empty hex string decodes to null in TextSeparatorToString, so a Custom separator
			// without a value would split on nothing.
			if ((this.SeparatorType == TextSeparatorType.Custom) && (string.IsNullOrEmpty(this.CustomSeparator)))
				res.Add("Separator" + append + " not set");
		}

		public string Validate()
		{
			if ((this.SeparatorType == TextSeparatorType.Custom) && (string.IsNullOrEmpty(this.CustomSeparator)))
				return "separator field was blank";
			return string.Empty;
		}

		public string GenerateDocumentation(bool brief = false)
		{
			string str = string.Empty;

			if (this.SeparatorType == TextSeparatorType.NoSeparator)
			{
				str += "no separator";
			}
			else
			{
				// Brief mode drops the "separator " prefix, giving e.g. "comma" instead of
				// "separator comma".
				str += (brief ? string.Empty : "separator ") +
				       this.SeparatorType.GetEnumDescription().ToLower();
				if (this.SeparatorType == TextSeparatorType.Custom)
				{
					// The hex value is decoded for display, so "3A3A" appears as "(::)" and
					// control characters as e.g. "<9>".
					str = str + " " + StringUtil.InParentheses(FormatHexString(this.CustomSeparator));
				}
			}
			return str;
		}

		#endregion

		#region Equality

		public bool Equals(TextSeparator other)
		{
			if (other == null)
				return false;

			bool b = (this.SeparatorType == other.SeparatorType);
			if (b && (this.SeparatorType == TextSeparatorType.Custom))
			{
				b = (this.CustomSeparator == other.CustomSeparator);
			}

			return b;
		}

		public override bool Equals(object obj)
		{
			var other = obj as TextSeparator;
			return other != null && this.Equals(other);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hash = this.SeparatorType.GetHashCode();
				// The null guard protects GetHashCode, and only Custom mixes in the value,
				// matching Equals.
				if ((this.SeparatorType == TextSeparatorType.Custom) && (this.CustomSeparator != null))
					hash = hash * 31 + this.CustomSeparator.GetHashCode();
				return hash;
			}
		}

		#endregion

		#region ToChars

		public override string ToString()
		{
			return TextSeparatorToString(this.SeparatorType, this.CustomSeparator);
		}

		public char[] ToChars()
		{
			return TextSeparatorToChars(this.SeparatorType, this.CustomSeparator);
		}

		public static char[] GetDefaultSingleCharSeparators()
		{
			// A new array is built on each call, so callers may change it freely. These are the
			// same characters TextSeparatorTypeFromString maps to named types.
			return new[] { ',', ';', '\t', '|', '~', ' ' };
		}

		public static char[] TextSeparatorToChars(TextSeparatorType separator, string customSeparator)
		{
			// The ?? is needed because a Custom separator with an empty or null hex value decodes
			// to null. In that case the result is an empty array.
			return (TextSeparatorToString(separator, customSeparator) ?? string.Empty).ToCharArray();
		}

		public static string TextSeparatorToString(TextSeparatorType separator)
		{
			return TextSeparatorToString(separator, string.Empty);
		}

		public static string TextSeparatorToString(TextSeparatorType separator, string customSeparator)
		{
			switch (separator)
			{
				case TextSeparatorType.Comma:
					return ",";
				case TextSeparatorType.Semicolon:
					return ";";
				case TextSeparatorType.Tab:
					return "\t";
				case TextSeparatorType.Pipe:
					return "|";
				case TextSeparatorType.Tilde:
					return "~";
				case TextSeparatorType.Space:
					return " ";
				case TextSeparatorType.LineBreak:
					return "\r\n";
				case TextSeparatorType.Custom:
					// Decodes the stored hex back to raw text, so Custom with "3A3A" returns "::".
					return HexStringToString(customSeparator); // convert it back
				case TextSeparatorType.NoSeparator:
					return string.Empty;
			}
			// Reached only for enum values not listed above; they fall back to a comma.
			return ",";
		}

		#endregion

		#region String Conversion

		public static TextSeparator TextSeparatorFromString(string str)
		{
			TextSeparatorType type = TextSeparatorTypeFromString(str);
			// A null str also maps to Custom, but gets no value, leaving CustomSeparator empty so
			// validation reports it.
			if (type == TextSeparatorType.Custom && str != null)
				return new TextSeparator(type, StringToHexString(str));
			return new TextSeparator(type);
		}

		public static TextSeparatorType TextSeparatorTypeFromString(string str)
		{
			if (str != null)
			{
				// The rules are: length 0 gives NoSeparator, one recognised char or "\r\n" gives
				// its named type, and anything else, including null, gives Custom.
				switch (str.Length)
				{
					case 1:
						switch (str[0])
						{
							case ',':
								return TextSeparatorType.Comma;
							case ';':
								return TextSeparatorType.Semicolon;
							case '\t':
								return TextSeparatorType.Tab;
							case '|':
								return TextSeparatorType.Pipe;
							case '~':
								return TextSeparatorType.Tilde;
							case ' ':			// Unicode SPACE
								return TextSeparatorType.Space;
						}
						break;
					case 2:
						if (str == "\r\n")
							return TextSeparatorType.LineBreak;
						break;
					case 0:
						return TextSeparatorType.NoSeparator;
				}
			}
			return TextSeparatorType.Custom;
		}

		#endregion

		#region String <-> Hex String

		public static string StringToHexString(string str)
		{
			string strResult = string.Empty;
			foreach (char chr in str)
			{
				strResult += CharToHexString(chr);
			}
			return strResult;
		}

		public static string CharsToHexString(char[] chars)
		{
			string strResult = string.Empty;
			foreach (char chr in chars)
			{
				strResult += CharToHexString(chr);
			}
			return strResult;
		}

		public static string CharToHexString(char c)
		{
			// Each char becomes two hex digits, e.g. ':' gives "3A". Convert.ToByte throws
			// OverflowException for chars above 255, so only 8-bit characters can be encoded.
			string strConverted = Convert.ToByte(c).ToString("X2"); // uppercase
			return strConverted.ToUpper();
		}

		public static char[] HexStringToChars(string hexString)
		{
			if (string.IsNullOrEmpty(hexString))
				return null;

			// Expects an even length. Each pair of digits becomes one char, e.g. "2C3B" gives
			// {',', ';'}. An odd length makes Substring throw on the last pair.
			char[] resultChars = new char[hexString.Length / 2];
			int j = 0;
			for (int i = 0; i <= hexString.Length - 1; i += 2)
			{
				resultChars[j] = (char)int.Parse(hexString.Substring(i, 2),
					System.Globalization.NumberStyles.AllowHexSpecifier);
				j++;
			}

			return resultChars;
		}

		public static string HexStringToString(string hexString)
		{
			var chars = HexStringToChars(hexString);
			return chars != null ? new string(chars) : null;
		}

		public static string FormatHexString(string str)
		{
			if (string.IsNullOrEmpty(str))
				return string.Empty;

			StringBuilder sb = new StringBuilder();
			var charsSeparator = HexStringToChars(str);
			foreach (char c in charsSeparator)
			{
				// Characters below space are shown by their code in angle brackets, e.g. hex
				// "2C09" displays as ",<9>".
				if (c < ' ')
				{
					sb.Append("<");
					sb.Append((int)c);
					sb.Append(">");
				}
				else
				{
					sb.Append(c.ToString());
				}
			}

			return sb.ToString();
		}

		#endregion
	}
}
