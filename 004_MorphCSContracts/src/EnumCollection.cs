/*
 * Holds enum values in an observable list that can be shown as descriptions or column names and
 * saved to XML. Save writes one Enumerator element per item, whose text is the value's name. Read
 * clears the list and parses each such element back with Enum.Parse, which throws on a name the
 * enum does not define. Clone returns a new collection holding the same values.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace Morph.CSContracts;

public class EnumCollection<T>
    : ObservableCollection<T>, IXmlPersistable
{
    #region Constructors

    public EnumCollection()
    {
    }

    public EnumCollection(IEnumerable<T> items)
    {
        // Items go through Add one at a time, so each one raises its own change notification.
        AddRange(items);
    }

    #endregion Constructors

    #region Properties

    public IEnumerable<string> Descriptions =>
        this.Select(a => Util.EnumUtil.GetEnumDescription(a!));

    #endregion Properties

    #region Methods

    public void AddRange(IEnumerable<T> items)
    {
        foreach (T item in items)
        {
            Add(item);
        }
    }

    /// <summary>
    /// Each column name is built from the enum value's description, not from its identifier.
    /// </summary>
    public IEnumerable<string> ToColumnNames() =>
        Descriptions.Select(Util.ContractsUtil.ColumnName);

    #endregion Methods

    #region IXmlPersistable Members

    public void Read(XElement data)
    {
        this.Clear();

        foreach (XElement item in data.Elements(XNames.Enumerator))
        {
            Add((T)Enum.Parse(typeof(T), item.Value));
        }
    }

    public XElement Save(string name)
    {
        XElement result = new(name);

        foreach (T item in this)
        {
            result.Add(
                new XElement(XNames.Enumerator, item));
        }

        return result;
    }

    #endregion IXmlPersistable Members

    #region Public Methods

    public EnumCollection<T> Clone()
    {
        return new EnumCollection<T>(this);
    }

    #endregion Public Methods
}
