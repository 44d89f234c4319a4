/*
 * Holds a path and an optional partition as a plain pair. The path-only constructor leaves the
 * partition null, and both constructors replace the initial empty path with whatever is passed,
 * including null.
 */
#nullable disable annotations
using Morph.DataDrivers.FileManager;

#region PartitionLocation Class
internal sealed class PartitionLocation
{
 #region Private Fields
 Partition m_partition;
 string m_path = string.Empty;
 #endregion Private Fields

 #region Constructors
 public PartitionLocation(string path)
 {
  SetPath(path);
 }

 public PartitionLocation(Partition partition, string path)
 {
  SetPartition(partition);
  SetPath(path);
 }
 #endregion Constructors

 #region Public Members
 public string GetPath()
 {
  return(m_path);
 }

 public void SetPath(string value)
 {
  m_path = value;
 }

 public Partition GetPartition()
 {
  return(m_partition);
 }

 public void SetPartition(Partition value)
 {
  m_partition = value;
 }
 #endregion Public Members
}
#endregion PartitionLocation Class
