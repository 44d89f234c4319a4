/// <summary>
/// What kind of source construct a ProviderBinding attribute ties to its type: the generated
/// record constructors of ColumnBuilding carry RecordConstructor.
/// </summary>
internal enum SourceConstructKind
{
    RecordConstructor
}
