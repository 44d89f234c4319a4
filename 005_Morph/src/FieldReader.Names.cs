using System;
using Morph.DataDrivers.Integrators;

/// <summary>
/// The names the drivers give the steps of building a <see cref="FieldReader"/>: the records path with its
/// mapping rules (<see cref="IFieldProvider.AddField"/>), the record callback (<see cref="IFieldProvider.AddFromOptions"/>),
/// and the rules themselves (<see cref="ColumnRegistry.AddHandler"/>, <see cref="ColumnRegistry.MatchColumn"/>).
/// </summary>
internal static class FieldReaderBuilderNames
{
    public static FieldReader Map(this IFieldProvider provider, string recordsPath, Action<ColumnRegistry> configure) => provider.AddField(recordsPath, configure);
    public static FieldReader MapToken(this IFieldProvider provider, string recordsPath, Action<ColumnRegistry> configure) => provider.AddField(recordsPath, configure);
    public static FieldReader MapRows(this IFieldProvider provider, string recordsPath, Action<ColumnRegistry> configure) => provider.AddField(recordsPath, configure);
    public static FieldReader ReadPagesUsingJsonPath(this IFieldProvider provider, string recordsPath, Action<ColumnRegistry> configure) => provider.AddField(recordsPath, configure);
    public static FieldReader WithColumns(this IFieldProvider provider, string recordsPath, Action<ColumnRegistry> configure) => provider.AddField(recordsPath, configure);
    public static FieldReader Iterate(this IFieldProvider provider, string recordsPath, Action<ColumnRegistry> configure) => provider.AddField(recordsPath, configure);
    public static FieldReader ForEachRecord(this IFieldProvider provider, string recordsPath, Action<ColumnRegistry> configure) => provider.AddField(recordsPath, configure);

    public static FieldReader OnRecord(this IFieldProvider provider, FieldReader.TokenCallback callback) => provider.AddFromOptions(callback);

    public static ColumnRegistry Transform(this ColumnRegistry registry, string path, JsonMappingBuilder.TokenHandler handler) => registry.AddHandler(path, handler);
    public static ColumnRegistry Map(this ColumnRegistry registry, string path, JsonMappingBuilder.TokenHandler handler) => registry.AddHandler(path, handler);
    public static ColumnRegistry Handle(this ColumnRegistry registry, string path, JsonMappingBuilder.TokenHandler handler) => registry.AddHandler(path, handler);
    public static ColumnRegistry UsingModifyRecordHandler(this ColumnRegistry registry, string path, JsonMappingBuilder.TokenHandler handler) => registry.AddHandler(path, handler);
    public static ColumnRegistry OnToken(this ColumnRegistry registry, string path, JsonMappingBuilder.TokenHandler handler) => registry.AddHandler(path, handler);

    public static IRuleBuilder CopyValue(this ColumnRegistry registry, string path, string columnName) => registry.MatchColumn(path, columnName);
    public static IRuleBuilder AddColumn(this ColumnRegistry registry, string path, string columnName) => registry.MatchColumn(path, columnName);
    public static IRuleBuilder Map(this ColumnRegistry registry, string columnName, string path) => registry.MatchColumn(path, columnName);
}
