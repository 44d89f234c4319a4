/// <summary>
/// Hands out an IDataSource to callers through its single method.
/// </summary>
internal interface IDataSourceProvider {
	IDataSource GetDataSource();
}
