using System;

namespace Morph.DataServices
{
    /// <summary>
    /// Values are explicit and the type is serializable, so stored data depends on each number;
    /// Integer was given 4 rather than renumbering the others.
    /// </summary>
    [Serializable]
    public enum ColumnType
    {
        Text = 0,
        Number = 1,
        Date = 2,
        Mixed = 3,
        Integer = 4,
        // The suggestion the database command's create-table columns skip (SqlCommandAction.InitializeProperties);
        // the type detector here never gives it.
        Metadata = 5,
        // The type of a column left out of an export, which the desktop's export column list
        // (Morph.Actions.ExportColumnsControl) shows as Text; a new value after the last.
        Ignore = 6
    }
}
