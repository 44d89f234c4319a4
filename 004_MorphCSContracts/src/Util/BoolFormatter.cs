namespace Morph.CSContracts.Util
{
    /// <summary>
    /// How a yes/no setting is written in descriptions.
    /// </summary>
    public static class BoolFormatter
    {
        public static string Format(bool value)
        {
            return value ? "Yes" : "No";
        }
    }
}
