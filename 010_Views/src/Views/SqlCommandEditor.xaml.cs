/*
 * Edits the Statement text of the panel's custom SQL command. ShowProperties fills the statement
 * box from the command, GetPropertyChanges records an entry only when the text differs, and Apply
 * writes the text back.
 */
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;

namespace Views;

/// <summary>
/// Interaction logic for SqlCommandEditor.xaml
/// </summary>
internal sealed partial class SqlCommandEditor : DataPanelBase
{
    #region Ctor

    public SqlCommandEditor()
    {
        InitializeComponent();
    }
    #endregion

    #region Methods

    public SqlCommandCustom GetCommand()
    {
        // The cast throws if GetSqlCommand returns a command of a different type.
        return (SqlCommandCustom)GetSqlCommand();
    }

    public override void ShowProperties()
    {
        SetStatement(GetCommand().Statement);
    }

    public override void GetPropertyChanges(NamedItemCollection changes)
    {
        // String != compares by ordinal value, so null and an empty string count as a change.
        if (GetStatement() != GetCommand().Statement)
        {
            changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548620398), GetCommand().Statement, GetStatement());
        }
    }

    public override void Apply()
    {
        GetCommand().Statement = GetStatement();
    }

    public override void SetDataConnectorOverride(DbDataConnectorBase value)
    {
        statementBox.SetSqlDialect(CreateSqlDialect());
    }

    string GetStatement()
    {
        return statementBox.Text;
    }

    void SetStatement(string value)
    {
        statementBox.Text = value;
    }

    #endregion
}
