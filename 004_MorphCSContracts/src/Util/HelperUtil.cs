/*
 * Collects independent static helpers for value matching, null checks, UTC offset text, a blocking
 * web download, exception message flattening and classification, email checks, and binary search
 * over an index-addressed source. Only the exception helpers depend on each other:
 * FlattenException and CreateWarningText build on FlattenExceptionMessage.
 */
namespace Morph.CSContracts.Util;

using System;
using System.Globalization;
using System.Net.Http;

public static partial class HelperUtil
{
    /// <summary>
    /// Matches through value.Equals, so boxed values of different types differ; for example, 1
    /// against 1L is false. Null matches only null, and no choices gives false.
    /// </summary>
    public static bool IsOneOf(object value, params object[] choices)
    {
        bool hit = false;

        foreach (object test in choices)
        {
            if (value == null && test == null)
            {
                hit = true;
                break;
            }
            else if (value != null && value.Equals(test))
            {
                hit = true;
                break;
            }
        }

        return hit;
    }

    public static bool IsNullAny(params object[] choices)
    {
        bool hit = false;

        foreach (object test in choices)
        {
            if (test == null)
            {
                hit = true;
                break;
            }
        }

        return hit;
    }

    public static string FormatUtcOffset(DateTime? dt = null)
    {
        if (dt == null)
        {
            dt = DateTime.Now;
        }

        TimeSpan ofs = TimeZoneInfo.Local.GetUtcOffset(dt.Value);

        // The hh\:mm format prints the offset without a sign, so the sign is added here. An offset
        // of -5 hours gives "UTC-05:00" and zero gives "UTC+00:00".
        return "UTC" + (ofs < TimeSpan.Zero ? "-" : "+") + ofs.ToString(@"hh\:mm");
    }

    public static string GetWebString(string url)
    {
        using (HttpClient client = new HttpClient())
        {
            return client.GetStringAsync(url).GetAwaiter().GetResult();
        }
    }

    public static object Choose(int index, params object[] choices)
    {
        return choices[index];
    }

    public static T Choose<T>(int index, params T[] choices)
    {
        return choices[index];
    }

    public static TValue Match<TKey, TValue>(TKey what, params (TKey, TValue)[] choices)
    {
        // The first pair whose key equals what wins; with no match, the default of TValue is
        // returned.
        foreach ((TKey test, TValue value) in choices)
        {
            if (what.Equals(test))
            {
                return value;
            }
        }

        return default(TValue);
    }

    public static void Swap<T>(ref T a, ref T b)
    {
        T c = a;
        a = b;
        b = c;
    }

    public static string FlattenExceptionMessage(this Exception ex, string messagesSeparator = null)
    {
        if (ex == null)
        {
            throw new ArgumentNullException(nameof(ex));
        }

        if (messagesSeparator == null)
        {
            messagesSeparator = Environment.NewLine;
        }

        if (ex.InnerException == null)
        {
            return ex.Message;
        }

        string message = ex.Message;
        while (ex.InnerException != null)
        {
            ex = ex.InnerException;

            // With separator "; ", outer "A" and inner "B" give "A;    B". The separator is added
            // only if the text does not already end with it, and each inner message is indented by
            // three spaces.
            if (!message.EndsWith(messagesSeparator))
            {
                message += messagesSeparator;
            }

            message += "   " + ex.Message;
        }

        return message;
    }

    public static Exception FlattenException(Exception ex, string messagesSeparator = null)
    {
        if (ex == null)
        {
            throw new ArgumentNullException(nameof(ex));
        }

        if (messagesSeparator == null)
        {
            messagesSeparator = Environment.NewLine;
        }

        if (ex.InnerException == null)
        {
            return ex;
        }

        // The result is a plain Exception holding only the combined message; the original type,
        // stack trace and inner chain are not carried over.
        return new Exception(FlattenExceptionMessage(ex, messagesSeparator));
    }

    public static string CreateWarningText(string warning, Exception exception, string messagesSeparator = null)
    {
        if (messagesSeparator != null && !warning.EndsWith(messagesSeparator))
        {
            warning += messagesSeparator;
        }

        // A null separator adds nothing after the warning here, but FlattenExceptionMessage falls
        // back to a newline between nested messages.
        return warning + "   " + FlattenExceptionMessage(exception, messagesSeparator);
    }

    public static bool IsConnectionFailedException(Exception e)
    {
        int exceptionLimit = 100;

        // Walks the inner-exception chain for at most 99 links and returns true at the first
        // SocketException whose code is one of the listed network failures. Other exceptions and
        // codes just move the walk to the inner exception.
        while(e != null && --exceptionLimit > 0)
        {
            switch(e)
            {
                case System.Net.Sockets.SocketException se:
                    switch(se.SocketErrorCode)
                    {
                        case System.Net.Sockets.SocketError.NetworkDown:
                        case System.Net.Sockets.SocketError.NetworkUnreachable:
                        case System.Net.Sockets.SocketError.NetworkReset:
                        case System.Net.Sockets.SocketError.ConnectionReset:
                        case System.Net.Sockets.SocketError.TimedOut:
                        case System.Net.Sockets.SocketError.ConnectionRefused:
                        case System.Net.Sockets.SocketError.HostDown:
                        case System.Net.Sockets.SocketError.HostUnreachable:
                        case System.Net.Sockets.SocketError.HostNotFound:
                            return true;
                    }
                    break;
            }

            e = e.InnerException;
        }

        return false;
    }

    public static bool IsValidEmail(string email)
    {
        try
        {
            var addr = new System.Net.Mail.MailAddress(email);
            return true;
        }
        catch(FormatException)
        {
            return false;
        }
        catch(ArgumentException)
        {
            return false;
        }
    }

    public static bool IsAmPmTimeDesignatorInUse()
    {
        return DateTimeFormatInfo.CurrentInfo.ShortTimePattern.Contains("tt");
    }

    public static int BinarySearch<T>(int index, int length, T value, Func<int, T, int> predicate)
    {
        int lo = index;
        // hi is the last index inside the range, so a length of 0 leaves the loop unentered and
        // returns ~index.
        int hi = index + length - 1;

        while (lo <= hi)
        {
            int i = lo + ((hi - lo) >> 1);
            // The predicate compares the element at i with value: a negative result means the
            // element is smaller, so the search moves right.
            int order = predicate(i, value);

            if (order == 0)
            {
                return i;
            }
            else if (order < 0)
            {
                lo = i + 1;
            }
            else
            {
                hi = i - 1;
            }
        }

        // When nothing is found, the bitwise complement of the insertion index is returned.
        // Searching 25 in 10, 20, 30 from index 0 checks indexes 1 then 2 and returns ~2, which is
        // -3.
        return ~lo;
    }

    public static string GetDescription(object obj)
    {
        var attributes = (System.ComponentModel.DescriptionAttribute[])obj.GetType().GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

        if (attributes.Length == 0)
        {
            return string.Empty;
        }

        return attributes[0].Description;
    }
}
