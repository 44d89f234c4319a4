/// <summary>
/// The names of the row controls that the matching-column lists look up in their rows
/// (WpfUtil.FindItemControl): each is the x:Name its page gives the control.
/// </summary>
internal static class CommonConstants
{
    /// <summary>The first column name of a pair (Morph.Actions.MatchingColumnsControl).</summary>
    public const string PairName1 = "PairName1";

    /// <summary>The second column name of a pair (Morph.Actions.MatchingColumnsControl).</summary>
    public const string PairName2 = "PairName2";

    /// <summary>The destination database column of a row (Morph.Actions.MatchingDbColumnsControl).</summary>
    public const string DbColumnName = "DbColumnName";

    /// <summary>The source column or constant value of a row (Morph.Actions.MatchingDbColumnsControl).</summary>
    public const string ColumnNameOrValue = "ColumnNameOrValue";
}
