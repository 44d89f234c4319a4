namespace Morph.DataDrivers.Hibc
{
    /// <summary>
    /// A column of a dataset file as its block head names it, and whether it is stored encrypted.
    /// </summary>
    public sealed class ColumnInfo
    {
        public ColumnInfo(string name, bool isEncrypted)
        {
            Name = name;
            IsEncrypted = isEncrypted;
        }

        public string Name { get; }

        public bool IsEncrypted { get; }
    }
}
