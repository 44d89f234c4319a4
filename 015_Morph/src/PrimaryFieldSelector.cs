/*
 * Chooses which of an either-table action's two field arrays to return. The side favoured by
 * PrimaryPriority wins unless its count (Item3) is zero, in which case the other side's fields are
 * returned.
 */
using Morph.CSContracts.Actions;
using Morph.FSContracts;

internal static class PrimaryFieldSelector
{
    internal static Field[] ChoosePrimaryFields(EitherTableAction action)
    {
        System.Tuple<Dataset, Field[], int> primary = action.Properties;
        Field[] primaryFields;
        System.Tuple<Dataset, Field[], int> secondary;
        Field[] secondaryFields;
        int primaryCount = primary.Item3;
        primaryFields = primary.Item2;
        secondary = action.Properties2;
        int secondaryCount = secondary.Item3;
        secondaryFields = secondary.Item2;
        if (action.PrimaryPriority)
        {
            if (primaryCount != 0)
            {
                return primaryFields;
            }
            return secondaryFields;
        }
        // Without primary priority the secondary side is preferred. For example, a secondary count
        // of 0 and a primary count of 5 returns the primary fields.
        if (secondaryCount != 0)
        {
            return secondaryFields;
        }
        return primaryFields;
    }
}
