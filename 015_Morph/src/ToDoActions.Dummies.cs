// The dummy fields of the to-do action (ToDoActions in FolderTableBuilder.cs): one text field per
// configured column, named by its first name and filled with its second one, length rows long.
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.FSContracts;

internal static partial class ToDoActions
{
    internal static Field[] GenerateDummies(ToDoAction action, int length)
    {
        var builders = new System.Collections.Generic.List<ColumnBuilder>();
        foreach (NamePair column in action.Columns)
        {
            var builder = new ColumnBuilder(column.Name1);
            for (int row = 0; row < length; row++)
            {
                builder.Add(Cell.ToText(column.Name2));
            }
            builders.Add(builder);
        }
        return DatasetModule.FromColumnBuilders(builders.ToArray());
    }
}
