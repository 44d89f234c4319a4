/*
 * Describes the text encoding chosen for an action's input or output, and turns it into a .NET
 * Encoding. The encoding type and an optional code page are stored as XML attributes, compared,
 * hashed and described. The code page only matters for ANSI: Read, Save, Equals, GetHashCode,
 * GenerateDocumentation and ToEncoding all look at it only in that case. A missing code page means
 * the current UI culture's ANSI code page.
 */
using System;
using System.Text;
using System.Xml.Linq;
using Morph.CSContracts.Settings;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
	public class TextEncoding : IEquatable<TextEncoding>
	{
		#region Properties

		private TextEncodingType _encodingType;
		/// <summary>
		/// Null means "use the current UI culture's ANSI code page". It is read, saved, compared
		/// and hashed only when EncodingType is ANSI.
		/// </summary>
		private Nullable<int> _codePage;

		public TextEncoding()
			:this(TextEncodingType.UTF8)
		{
		}

		public TextEncoding(TextEncodingType encodingType)
		{
			this.EncodingType = encodingType;
		}

		public TextEncodingType EncodingType
		{
			get { return _encodingType; }
			set { _encodingType = value; }
		}

		public Nullable<int> CodePage
		{
			get { return _codePage; }
			set { _codePage = value; }
		}

		#endregion

		#region Serialization

		public void Read(XElement data)
		{
			// The current type is passed as the fallback value. A non-ANSI type leaves any
			// CodePage already held unchanged, because the next line only runs for ANSI.
			this.EncodingType = data.GetXAttributeEnumValue<TextEncodingType>(SerializationNames.SourceEncoding, this.EncodingType);
			if (this.EncodingType == TextEncodingType.ANSI)
				this.CodePage = data.GetXAttributeNullableIntValue(SerializationNames.SourceCodePage);
		}

		public XElement Save(string name)
		{
			XElement x = new XElement(name,
				XmlUtil.CreateAttribute(SerializationNames.SourceEncoding, this.EncodingType));
			if ((CodePage != null) && (this.EncodingType == TextEncodingType.ANSI))
			{
				x.Add(XmlUtil.CreateAttribute(SerializationNames.SourceCodePage, CodePage.Value));
			}

			return x;
		}

		#endregion

		#region Methods

		public TextEncoding Clone()
		{
			// A shallow copy is enough because both fields are value types.
			return (TextEncoding)MemberwiseClone();
		}

		public string GenerateDocumentation(string prepend = "encoding is")
		{
			// first part of string
			string str = StringUtil.AppendIfNotEndsWith(prepend, " ");

			if (this.EncodingType == TextEncodingType.ANSI)
			{
				if (CodePage == null)
				{
					// With a UI culture whose ANSI code page is 1252, this yields "encoding is
					// ANSI (Windows-1252 system default)".
					var encoding = Encoding.GetEncoding(System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.ANSICodePage);
					str += $"ANSI (Windows-{encoding.CodePage} system default)";
				}
				else
				{
					str += $"ANSI (Windows-{CodePage})";
				}
			}
			else
			{
				// append our short name
				str += this.EncodingType.GetEnumDescription();
			}

			return str;
		}

		#endregion

		#region Equality

		public bool Equals(TextEncoding other)
		{
			if (other == null)
				return false;

			bool b = (this.EncodingType == other.EncodingType);
			// For non-ANSI types the code page is ignored, so UTF8 with code page 1252 equals UTF8
			// with no code page. GetHashCode follows the same rule so equal objects hash alike.
			if (b && (this.EncodingType == TextEncodingType.ANSI))
			{
				b = (this.CodePage == other.CodePage);
			}
			return b;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			var other = obj as TextEncoding;
			if (other == null)
				return false;
			return this.Equals(other);
		}

		public override int GetHashCode()
		{
			int hash = this.EncodingType.GetHashCode();
			if (this.EncodingType == TextEncodingType.ANSI)
				hash = (hash * 31) + this.CodePage.GetHashCode();
			return hash;
		}

		#endregion

		#region ToEncoding

		public Encoding ToEncoding(bool dontWriteBom = false)
		{
			return TextEncodingToEncoding(this.EncodingType, this.CodePage, dontWriteBom);
		}

		public bool CanWriteBom
		{
			get
			{
				// These are the four types whose encodings in TextEncodingToEncoding take the BOM
				// flag. ASCII, ANSI and UTF7 ignore dontWriteBom.
				return this.EncodingType.IsOneOf(TextEncodingType.Unicode, TextEncodingType.BigEndianUnicode,
					TextEncodingType.UTF32, TextEncodingType.UTF8);
			}
		}

		public static Encoding TextEncodingToEncoding(TextEncodingType encodingType, Nullable<int> codePage = null, bool dontWriteBom = false)
		{
			switch (encodingType)
			{
				case TextEncodingType.ASCII:
					return Encoding.ASCII;
				case TextEncodingType.ANSI:
					if (codePage == null)
					{
						// The "?" fallbacks replace characters the code page cannot map with "?"
						// instead of throwing, both when encoding and when decoding.
						return Encoding.GetEncoding(
							System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.ANSICodePage,
							new EncoderReplacementFallback("?"),
							new DecoderReplacementFallback("?"));
					}

					return Encoding.GetEncoding(
						codePage.Value,
						new EncoderReplacementFallback("?"),
						new DecoderReplacementFallback("?"));
				case TextEncodingType.Unicode:
					// The second argument is the inverse of dontWriteBom, so by default a byte
					// order mark is emitted. The first argument selects little or big endian.
					return new UnicodeEncoding(false, !dontWriteBom);
				case TextEncodingType.BigEndianUnicode:
					return new UnicodeEncoding(true, !dontWriteBom);
				case TextEncodingType.UTF32:
					return new UTF32Encoding(false, !dontWriteBom);
				case TextEncodingType.UTF8:
					return new UTF8Encoding(!dontWriteBom);
				case TextEncodingType.UTF7:
					return Encoding.UTF7;
			}
			// shouldn't happen...
			return new ASCIIEncoding();
		}

		#endregion
	}
}
