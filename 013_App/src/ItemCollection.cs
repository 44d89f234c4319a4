/*
 * A plain Collection of GridColumnDefinition items with no added behaviour.
 */
using System.Collections.ObjectModel;

sealed class ItemCollection : Collection<GridColumnDefinition>
{
    public ItemCollection()
        : base()
    {

    }
}
