namespace Morph.CSContracts
{
    public static partial class Constants
    {
        /// <summary>
        /// What the condition row (010 ConditionItemControl) shows and gives as its condition type when no column
        /// is chosen: the tooltip of its error icon, and a name no condition of the catalog has, so no editor is built.
        /// </summary>
        public const string COLUMN_IS_UNDEFINED = "Column is undefined";
    }
}
