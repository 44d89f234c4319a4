/*
 * Collects errors and can fill in a default location for them. InsertItem, which every Add passes
 * through, gives the collection's location to errors that have none. AddError instead always
 * replaces the error's location with the collection's. The remaining members query the collection
 * or join its messages.
 */
using Morph.CSContracts.Locations;
using System.Collections.ObjectModel;

namespace Morph.CSContracts.Errors;

public class ErrorCollection : Collection<Error>
{
    /// <summary>
    /// When adding errors to this collection that don't have their own
    /// locations, errors will be assigned this location before being added.
    /// </summary>
    private Location? location;

    #region Constructors

    public ErrorCollection()
    {
    }

    public ErrorCollection(Location location)
    {
        this.location = location;
    }

    public ErrorCollection(Error[] list)
    {
        foreach (Error item in list)
        {
            Add(item);
        }
    }

    #endregion Constructors

    protected override void InsertItem(int index, Error item)
    {
        // Only a missing location is replaced; an error that already has one keeps it.
        if (item.Location == null)
        {
            item.Location = location;
        }

        base.InsertItem(index, item);
    }

    public void Add(string message)
    {
        Add(new Error(message, location));
    }

    public void AddError(Error error)
    {
        // This overwrites any location the error already had, which differs from plain Add.
        error.Location = location;
        Add(error);
    }

    #region Properties

    /// <summary>
    /// True when the collection is empty.
    /// </summary>
    public bool IsSuccess => !this.Any();

    #endregion Properties

    public bool AnyOfType<T>()
    {
        // Matches the exact runtime type only, so subclasses of T are not counted.
        return this.Any(b => b.GetType() == typeof(T));
    }

    public Error[] MakeArray()
    {
        return this.ToArray();
    }

    public bool AnyWithMessage(string msg)
    {
        return this.Any(e => e.Message == msg);
    }

    public string ConcatMessages(string separator = "\n")
    {
        // Returns an empty string for an empty collection; otherwise joins the messages, using a
        // newline by default.
        return this.Any() ? string.Join(separator, this.Select(e => e.Message))
            : string.Empty;
    }
}
