namespace Views
{
  /// <summary>
  /// The kind of source the location dialog opens, one per radio button: a data connector, the
  /// server link, or a path on the server.
  /// </summary>
  internal enum SourceKind
  {
    DataConnector,
    Server,
    ServerPath
  }
}
