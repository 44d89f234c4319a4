/*
 * Base error type built on RuntimeEvent that can carry an optional exception. InnerMessages and
 * ToString both walk the wrapped exception's InnerException chain, starting one level below the
 * exception itself. ToString writes a localized header with the message, one line per inner
 * message, and the location description when a location is set.
 */
using Morph.CSContracts.Locations;
using Morph.CSContracts.Properties;
using System.Text;

namespace Morph.CSContracts.Errors;

public class Error : RuntimeEvent
{
    #region Fields

    private Exception? exception;

    #endregion Fields

    #region Constructors

    public Error()
    {
    }

    public Error(string message)
        : base(message)
    {
    }

    /// <summary>
    /// The text location is turned into a Location through Location.Of.
    /// </summary>
    public Error(string message, string textLocation)
        : base(message, Location.Of(textLocation))
    {
    }

    public Error(string message, Location? location)
        : base(message, location)
    {
    }

    /// <summary>
    /// The message is taken from the exception, and the exception is kept for its inner-message
    /// chain.
    /// </summary>
    public Error(Exception ex, Location? location = null)
        : this(ex.Message, location)
    {
        Exception = ex;
    }

    public Error(Exception ex, string newMessage, Location? location = null)
        : this(newMessage, location)
    {
        Exception = ex;
    }

    #endregion Constructors

    #region Properties

    public Exception? InnerException => Exception?.InnerException;

    public Exception? Exception
    {
        get => exception;
        set => exception = value;
    }

    public string[]? InnerMessages
    {
        get
        {
            // Null, not an empty array, when the wrapped exception has no inner exception or no
            // exception is set.
            if (InnerException == null)
            {
                return null;
            }

            List<string> result = new();
            Exception? inner = InnerException;

            while (inner != null)
            {
                result.Add(inner.Message);
                inner = inner.InnerException;
            }

            return result.ToArray();
        }
    }

    #endregion Properties

    #region ToString

    public override string ToString()
    {
        StringBuilder result = new();

        result.AppendLine(String.Format(Localize(nameof(Resources.Error)), Message));

        Exception? inner = InnerException;

        while (inner != null)
        {
            result.AppendLine(inner.Message);
            inner = inner.InnerException;
        }

        if (Location != null)
        {
            result.AppendLine(String.Format(
                                  Localize(nameof(Resources.ErrorLocation)),
                                  Location.Description));
        }

        return result.ToString();
    }

    #endregion ToString
}
