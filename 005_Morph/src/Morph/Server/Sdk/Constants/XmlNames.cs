namespace Morph.Server.Sdk.Constants
{
    /// <summary>
    /// XML names the verification conditions of a verify step are saved under (lower case, as the other
    /// conditions write theirs: "contains", "characters", "isused"), and the space that joins their texts.
    /// </summary>
    public static class XmlNames
    {
        public static class Attribute
        {
            public const string AllowEqual = "allowequal";
            public const string ColumnName = "columnname";
            public const string Contains = "contains";
            public const string Date = "date";
            public const string DateKind = "datekind";
            public const string Kind = "kind";
            public const string Value = "value";
        }

        public static class Tag
        {
            public const string Date = "date";
            public const string Format = "format";
            public const string Value = "value";
        }

        public static class Char
        {
            public const string Space = " ";
        }
    }
}
