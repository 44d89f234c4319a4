using Morph.CSContracts.Properties;

namespace Morph.CSContracts.Errors;

/// <summary>
/// Reports a duplicate column. The message is formatted from ColumnName each time it is read, so
/// changing ColumnName changes the message.
/// </summary>
public class DuplicateColumnError : Error
{
    #region Properties

    public string ColumnName { get; set; } = string.Empty;

    #endregion Properties

    #region Constructor

    public DuplicateColumnError(string columnName)
    {
        ColumnName = columnName;
    }

    #endregion Constructor

    #region Public Properties

    public override string Message
    {
        get
        {
            return string.Format(
                Localize(nameof(Resources.DuplicateColumn)), ColumnName);
        }
    }

    #endregion Public Properties
}
