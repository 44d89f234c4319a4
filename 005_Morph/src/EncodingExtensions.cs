/*
 * Converts between strings and fixed-size byte fields: decoding strips trailing whitespace, while
 * encoding crops the text to a byte budget without exceeding it and fills the unused tail with a
 * pad byte. Every encoding helper goes through the same crop step, which returns a char array plus
 * the count of chars to encode, and callers must use that count rather than the array length.
 */
using System;
using System.Text;
using SpssLib.FileParser;
static class EncodingExtensions
{
    internal static string GetTrimmedString(this Encoding encoding, byte[] bytes)
    {
        if (encoding is null)
            throw new ArgumentNullException(nameof(encoding));
        if (bytes is null)
            throw new ArgumentNullException(nameof(bytes));
        // TrimEnd removes a trailing pad of spaces, so a space-padded field decodes to its bare
        // text.
        return encoding.GetString(bytes).TrimEnd();
    }
    internal static byte[] GetBytesPadded(this Encoding encoding, string str, int totByte, byte padByte)
    {
        if (encoding is null)
            throw new ArgumentNullException(nameof(encoding));
        if (str is null)
            throw new ArgumentNullException(nameof(str));
        var strSub = StringCropToFitBytesCountLimit(encoding, str, totByte, out var length);
        return MakeByteArrayOfAGivenSizeFilledWithAGivenValue(encoding, totByte, padByte, strSub, length);
    }
    internal static byte[] GetBytesPaddedRounded(this Encoding encoding, string str, int totByte, out int totTextByte, int strLengthLimit, byte padByte, int lenByte)
    {
        if (encoding is null)
            throw new ArgumentNullException(nameof(encoding));
        if (str is null)
            throw new ArgumentNullException(nameof(str));
        if (strLengthLimit != int.MaxValue && strLengthLimit % totByte != 0)
            throw new ArgumentException("totByte must be a multiple of lenByte", nameof(totByte));
        var strSub = StringCropToFitBytesCountLimit(encoding, str, strLengthLimit, out var actTotByte, out totTextByte);
        // The array size comes from the cropped text's byte count plus lenByte, rounded by
        // Common.RoundUp against totByte, with lenByte then taken off again.
        var rounded = Common.RoundUp(totTextByte + lenByte, totByte) - lenByte;
        return MakeByteArrayOfAGivenSizeFilledWithAGivenValue(encoding, rounded, padByte, strSub, actTotByte);
    }
    /// <summary>
    /// No null checks here; writes into the caller's array starting at iByte and returns the number
    /// of bytes written, which never exceeds lenByte.
    /// </summary>
    internal static int GetBytesInto(this Encoding encoding, string str, int lenByte, byte[] bytes, int iByte)
    {
        var substring = StringCropToFitBytesCountLimit(encoding, str, lenByte, out var length);
        return encoding.GetBytes(substring, 0, length, bytes, iByte);
    }
    static char[] StringCropToFitBytesCountLimit(Encoding encoding, string str, int limitByteCount, out int length)
    {
        return StringCropToFitBytesCountLimit(encoding, str, limitByteCount, out length, out _);
    }
    static char[] StringCropToFitBytesCountLimit(Encoding encoding, string str, int limitByteCount, out int length, out int byteCount)
    {
        // Starts from at most limitByteCount chars, then drops one char at a time until the
        // encoded size fits: in UTF-8, "héllo" with limit 5 takes five chars of six bytes and ends
        // at "héll", five bytes, with byteCount left at that fitting count.
        var substring = str.ToCharArray(0, Math.Min(str.Length, limitByteCount));
        length = substring.Length;
        while ((byteCount = encoding.GetByteCount(substring, 0, length)) > limitByteCount)
            length--;
        return substring;
    }
    static byte[] MakeByteArrayOfAGivenSizeFilledWithAGivenValue(Encoding encoding, int otByte, byte padByte, char[] sub, int charCount)
    {
        var bytes = new byte[otByte];
        // Encodes the kept chars at the array's start, then pads from the first unused byte to the
        // end.
        for (var count = encoding.GetBytes(sub, 0, charCount, bytes, 0); count < bytes.Length; count++)
            bytes[count] = padByte;
        return bytes;
    }
}
