namespace Morph.Engine.Types
{
    public static partial class Warnings
    {
        /// <summary>
        /// The warning of a calculated column whose formula gave error cells: the new column's name
        /// and how many of its cells are errors.
        /// </summary>
        internal static string calculateErrors(string newColumnName, int errorCount)
        {
            return string.Format("The calculated column '{0}' has {1} error cell(s).", newColumnName, errorCount);
        }
    }
}
