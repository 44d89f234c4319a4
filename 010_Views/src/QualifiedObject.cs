/*
 * Holds the parts of a database object's qualified name together with system, hidden and rank
 * values, and derives a display string and a lookup key from them.
 */
using Morph.CSContracts.PdfReporting;

internal sealed class QualifiedObject
{
    private string _objectName = string.Empty;
    private string _schema = string.Empty;
    private string _owner = string.Empty;
    private bool _isSystem = false;
    private bool _isHidden = false;
    private int _rank = 0;

    /// <summary>
    /// Rank is not a constructor argument and stays 0 until SetRank is called.
    /// </summary>
    public QualifiedObject(string objectName, string schema = "", string owner = "", bool isSystem = false, bool isHidden = false)
    {
        ObjectName = objectName;
        SetSchema(schema);
        SetOwner(owner);
        SetSystem(isSystem);
        SetHidden(isHidden);
    }

    /// <summary>
    /// The name of the object itself, the final name part, table, package name etc.
    /// </summary>
    public string ObjectName { get => _objectName; set => _objectName = value; }

    public string GetSchema() => _schema;
    public void SetSchema(string schema) => _schema = schema;

    public string GetOwner() => _owner;
    public void SetOwner(string owner) => _owner = owner;

    public bool IsSystem() => _isSystem;
    public void SetSystem(bool isSystem) => _isSystem = isSystem;

    public bool IsHidden() => _isHidden;
    public void SetHidden(bool isHidden) => _isHidden = isHidden;

    public int GetRank() => _rank;
    public void SetRank(int rank) => _rank = rank;

    /// <summary>
    /// Schema "dbo" and name "Orders" give "dbo - Orders"; a null schema is concatenated as an
    /// empty string.
    /// </summary>
    public string DisplayName
    {
        get
        {
            return GetSchema() + " - " + ObjectName + "";
        }
    }

    /// <summary>
    /// Built from owner rather than schema, so two objects with the same owner and name share a key
    /// even when their schemas differ.
    /// </summary>
    public string Key
    {
        get
        {
            return GetOwner() + " - " + ObjectName + "";
        }
    }
}
