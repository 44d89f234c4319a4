using System;
using System.Globalization;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// A colour as its alpha, red, green and blue bytes (alpha first, as the constructor takes them).
    /// Written to settings as "#AARRGGBB"; equal when all four bytes are equal.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public readonly struct ColorStruct : IEquatable<ColorStruct>
    {
        public ColorStruct(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public byte A { get; }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        /// <summary>The colour as "#AARRGGBB" in upper-case hex digits.</summary>
        public string Serialize() => string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);

        /// <summary>Reads "#AARRGGBB", or "#RRGGBB" as an opaque colour; anything else fails.</summary>
        public static ColorStruct Deserialize(string text)
        {
            string hex = text == null ? null : text.Trim().TrimStart('#');
            if (hex == null || (hex.Length != 8 && hex.Length != 6) || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint value))
            {
                throw new FormatException(string.Format("'{0}' is not a colour", text));
            }
            if (hex.Length == 6)
            {
                value |= 0xFF000000u;
            }
            return new ColorStruct((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }

        public bool Equals(ColorStruct other) => A == other.A && R == other.R && G == other.G && B == other.B;

        public override bool Equals(object obj) => obj is ColorStruct other && Equals(other);

        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;

        public static bool operator ==(ColorStruct left, ColorStruct right) => left.Equals(right);

        public static bool operator !=(ColorStruct left, ColorStruct right) => !left.Equals(right);

        public override string ToString() => Serialize();
    }
}
