using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using MimeKit;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Ply;
using Morph.Engine.Email;

[CompilationMapping(SourceConstructFlags.Module)]
internal static partial class MailUtilities
{
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static MailboxAddress ParseMailboxAddress(string address, string errorMessage)
    {
        // errorMessage is checked before any parsing, so a null message is reported even when the
        // address itself would parse.
        if (errorMessage == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667698147));
        }
        MailboxAddress result;
        try
        {
            // A null address fails at Trim inside the try, so it also comes out as the plain
            // exception carrying errorMessage, not as a NullReferenceException.
            result = MimeKit.MailboxAddress.Parse(address.Trim());
        }
        catch (Exception)
        {
            // Every parse failure is replaced by a plain Exception holding only the caller's
            // message. The original exception and the rejected text are not kept.
            throw new Exception(errorMessage);
        }
        return result;
    }

    internal static InternetAddressList ParseAddressList(string addresses)
    {
        // A null list fails here with a NullReferenceException, before any parsing.
        string trimmed = addresses.Trim();
        // Only the trimmed copy is used for the emptiness test, so whitespace-only input gives an
        // empty list instead of a parse failure.
        if (string.Equals(trimmed, string.Empty))
        {
            return new InternetAddressList();
        }
        InternetAddressList result;
        // TryParse receives the untrimmed input, so surrounding whitespace reaches the parser.
        if (InternetAddressList.TryParse(addresses, out result))
        {
            return result;
        }
        // This formats the input into the message and throws, so it never returns. The generic
        // return type only satisfies the signature.
        return PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, InternetAddressList>, InternetAddressList>(new PrintfFormat<FSharpFunc<string, InternetAddressList>, Unit, string, InternetAddressList, string>(StringLookup.LookupString(-1667698168))).Invoke(addresses);
    }

    /// <summary>
    /// Gives the start of a window that ends now. For example, hours = 24 gives the local time 24
    /// hours ago.
    /// </summary>
    internal static DateTime HoursAgo(int hours)
    {
        // Zero and negative spans are rejected, so the window always lies in the past.
        if (hours <= 0)
        {
            throw new ArgumentException(StringLookup.LookupString(-1667698054), StringLookup.LookupString(-1667697768));
        }
        return DateTimeOffset.Now.AddHours((0 - hours)).LocalDateTime;
    }

    /// <summary>
    /// No range check here. The window is widened by a fixed 48 hours, so hours = 24 reaches 72
    /// hours back and hours = 0 still reaches 48 hours back.
    /// </summary>
    internal static DateTime HoursAgoWithOverlap(int hours)
    {
        // 0 - hours - 48 is plain int arithmetic, so an hours value near int.MaxValue wraps
        // around. Normal values stay well inside the range.
        return DateTimeOffset.Now.AddHours((0 - hours - 48)).LocalDateTime;
    }

    /// <summary>
    /// Subtracts the same 48-hour margin as HoursAgoWithOverlap, keeping date's Kind. Dates within
    /// 48 hours of DateTime.MinValue throw ArgumentOutOfRangeException.
    /// </summary>
    internal static DateTime TwoDaysBefore(DateTime date)
    {
        return date.AddHours(-48.0);
    }
}
