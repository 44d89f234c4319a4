/// <summary>
/// The keys under which the action editors read their texts through Res.Get (the messages of the delete-rows
/// query check; the connector box's description and shared-connector error and the mapping grid's source caption of
/// the delete-by-keys editor).
/// </summary>
internal static class StringRes
{
    public const string ErrorNormalQuery = nameof(ErrorNormalQuery);

    public const string ErrorDeleteDbRowsQueryRequireConditions = nameof(ErrorDeleteDbRowsQueryRequireConditions);

    public const string SelectDbOrSharedDataConnectorDescription = nameof(SelectDbOrSharedDataConnectorDescription);

    public const string GetSharedDataConnectorsError = nameof(GetSharedDataConnectorsError);

    public const string DeleteDbRowsByKeysTransformationDescription4 = nameof(DeleteDbRowsByKeysTransformationDescription4);
}
