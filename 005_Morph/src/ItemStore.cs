using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Helper;
using Morph.Server.Sdk.Model;

/// <summary>
/// Collects backup writers for tables and writes them to disk only when Flush is called.
/// </summary>
internal sealed class ItemStore
{
  private readonly TableManager _dataTableDriverClassInstance;
  private PackageList _suitePreparedFor_clearing;
  private readonly List<TableDefinitionFile> _writerList = [];

  /// <summary>
  /// Initializes a new instance of the <see cref="ItemStore"/> class.
  /// </summary>
  /// <param name="dataTableDriverClassInstance">
  /// The current DataTable driver instance.
  /// </param>
  /// <exception cref="System.ArgumentNullException">
  /// Not a DataTable driver.
  /// </exception>
  public ItemStore(TableManager dataTableDriverClassInstance)
  {
    if (dataTableDriverClassInstance is null)
      throw new ArgumentNullException (StringResolver.Lookup (-1523371685));

    _dataTableDriverClassInstance = dataTableDriverClassInstance;
  }

  private PackageList TargetSuiteTableForBackup(CancellationToken cancellationToken)
  {
    // The backup list is loaded from the directory once, on first use, and the cancellation token
    // from that first call is the one that gets used.
    LazyInitializer.EnsureInitialized (ref _suitePreparedFor_clearing, () => PackageList.FromDirectory (_dataTableDriverClassInstance, cancellationToken));
    return _suitePreparedFor_clearing;
  }

  private void EnsuringBackupFolderExists()
  {
    if (!Directory.Exists (_dataTableDriverClassInstance.Source.LogDirectory ()))
      Directory.CreateDirectory (_dataTableDriverClassInstance.Source.LogDirectory ());
  }

  // Common methods

  /// <summary>
  /// Gets a value indicating whether the specified operation id is available in backups.
  /// </summary>
  /// <param name="operationID">operation identifier to check.</param>
  /// <param name="cancellationToken">CancellationToken to stop running operation.</param>
  /// <returns>True - if requested ID is found in backups list.</returns>
  public bool Contains(string operationID, CancellationToken cancellationToken)
  {
    return TargetSuiteTableForBackup (cancellationToken).ContainsId (operationID);
  }

  /// <summary>
  /// Writes specified dataTable to backup file with its table name.  
  /// Opens instance of backup file writer - <see cref="TableDefinitionFile"/>
  /// </summary>
  /// <param name="writeFromDataTable">data to write.</param>
  /// <param name="cancellationToken">CancellationToken to stop running operation.</param>
  public FieldDescriptor2 AddItem(TableBuilder writeFromDataTable, CancellationToken cancellationToken)
  {
    PackageList helper = TargetSuiteTableForBackup (cancellationToken);
    // Table names must be unique among backups; a duplicate throws before anything is created.
    if (helper.ContainsId (writeFromDataTable.GetTableName ()))
      throw new Exception (StringResolver.Lookup (-1523371698) + writeFromDataTable.GetTableName () + StringResolver.Lookup (-1523371722));

    FieldDescriptor2 columnSchema = helper.CreateItem (writeFromDataTable.GetTableName (), cancellationToken);
    TableDefinitionFile backupWriter = TableDefinitionFile.CreateForTable (_dataTableDriverClassInstance, columnSchema, writeFromDataTable);
    // The descriptor is registered right away, but the file is written only on Flush.
    helper.Add (backupWriter.CreateDescriptor ());
    _writerList.Add (backupWriter);
    return columnSchema;
  }

  /// <summary>
  /// Writes selected data to backup file.  
  /// Opens instance of backup file writer - <see cref="TableDefinitionFile"/>.  
  /// </summary>
  /// <param name="readFilter">ReadFilter with selected rows to write to backup.</param>
  public bool StartSegment(NonEmptyPair readFilter, CellRange writerForFile, string[] columnList)
  {
    TableDefinitionFile backupWriter = TableDefinitionFile.Open (_dataTableDriverClassInstance.Source.GetDataFilePath (readFilter));
    // The flag is read before UpdateDefinition, so it reflects the file's state as opened.
    bool fileExists = backupWriter.IsMarkedForDeletion ();
    backupWriter.UpdateDefinition (writerForFile, columnList);
    _writerList.Add (backupWriter);
    return fileExists;
  }

  /// <summary>
  /// Deletes backup for requested operation id.
  /// </summary>
  /// <param name="readFilter">operation id to remove backup with.</param>
  public void RemoveFile(NonEmptyPair readFilter)
  {
    File.Delete (_dataTableDriverClassInstance.Source.GetDataFilePath (readFilter));
    // The cached list is updated only if it has already been loaded, so a delete never triggers a
    // load.
    if (_suitePreparedFor_clearing != null)
      _suitePreparedFor_clearing.RemoveByExtension (readFilter);
  }

  /// <summary>
  /// Saves all pending backup files and clears the list of them.
  /// </summary>
  public void Flush()
  {
    // The folder is created only when something is waiting to be saved.
    if (_writerList.Count > 0)
      EnsuringBackupFolderExists ();

    _writerList.ForEach (writer => writer.Save ());
    // The list is cleared after saving, so a second Flush writes nothing again.
    _writerList.Clear ();
  }
}
