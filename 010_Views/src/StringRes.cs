/// <summary>
/// The keys under which the action editors read their texts through Res.Get (the messages of the delete-rows
/// query check).
/// </summary>
internal static class StringRes
{
    public const string ErrorNormalQuery = nameof(ErrorNormalQuery);

    public const string ErrorDeleteDbRowsQueryRequireConditions = nameof(ErrorDeleteDbRowsQueryRequireConditions);
}
