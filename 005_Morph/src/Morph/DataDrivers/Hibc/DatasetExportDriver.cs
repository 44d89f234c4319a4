/*
 * Turns an in-memory dataset into a list of HIBC items and writes it to a local file, a stream or
 * a server space. It can also merge a dataset onto the end of an existing HIBC file. Each full
 * export goes through CreateHibcFile, which compresses the fields and puts file, table, column and
 * optional custom metadata before them. It also wraps the columns that the encryption setting
 * selects. An append reads the base file's metadata and merges it with this driver's, then streams
 * the base fields one by one. Each base field is extended with this dataset's column of the same
 * name, and columns that the base lacks are written last.
 */
namespace Morph.DataDrivers.Hibc;

using System.Text;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.DataDrivers.Hibc.HIBC00;
using Morph.DataDrivers.Hibc.HIBC01;
using Morph.DataDrivers.Hibc.Items;
using Morph.DataServices;
using Morph.FSContracts;
using Microsoft.FSharp.Core;
using Morph.Server.Sdk.Client;
using static Morph.CSContracts.Util.FileSystemUtil;
using static Morph.CSContracts.Util.StringUtil;

public class DatasetExportDriver
{
    /// <summary>
    /// The main constructor rejects a null dataset, analysis view or encryption setting, so the
    /// methods below use these three without checks.
    /// </summary>
    private readonly IDataset _dataset;
    private readonly AnalysisView _analysisView;
    /// <summary>
    /// Decides by column name which columns are encrypted on write. In appends it also decrypts the
    /// encrypted columns read from the base file.
    /// </summary>
    private readonly DatasetEncryptionSetting _encryptionSetting;
    /// <summary>
    /// Holds the caller's metadata, or user-less metadata when none is given. A full export writes
    /// it as the first item, and an append merges it in as the additive side.
    /// </summary>
    private DatasetFileMetadata _fileMetadata;

    /// <summary>
    /// Narrows the dataset to the named fields before delegating. The selection runs now, with this
    /// token, not at export time.
    /// </summary>
    public DatasetExportDriver(IDataset dataset, IEnumerable<string> fieldsToExport, AnalysisView analysisView,
        DatasetEncryptionSetting encryptionSetting, DatasetFileMetadata meta, CancellationToken token) : this(
        new Dataset(dataset.SelectFields(token, fieldsToExport.ToArray())), analysisView, encryptionSetting, meta)
    {
    }

    /// <summary>
    /// Starts empty, so no custom metadata item is written until SetCustomProperties or
    /// AppendFileToFile supplies entries.
    /// </summary>
    private List<MetaKeyValuePair> _customProps = new List<MetaKeyValuePair>();

    public DatasetExportDriver(IDataset dataset, AnalysisView analysisView,
        DatasetEncryptionSetting encryptionSetting, DatasetFileMetadata fileMetadata)
    {
        if (dataset == null)
        {
            throw new ArgumentNullException(nameof(dataset));
        }

        if (analysisView == null)
        {
            throw new ArgumentNullException(nameof(analysisView));
        }

        if (encryptionSetting == null)
        {
            throw new ArgumentNullException(nameof(encryptionSetting));
        }

        _dataset = dataset;
        _analysisView = analysisView;
        _encryptionSetting = encryptionSetting;
        // A null argument is replaced by metadata built from the row count, the width and whether
        // the view has content; a 500-row, 4-wide dataset with an empty view gives
        // CreateUserless(500, 4, false).
        if (fileMetadata == null)
            _fileMetadata = DatasetFileMetadata.CreateUserless(_dataset.Length, _dataset.Width, _analysisView is { IsEmpty: false });
        else
            _fileMetadata = fileMetadata;
    }

    /// <summary>
    /// Both short constructors pass an empty analysis view and null metadata, so the main
    /// constructor fills in user-less metadata.
    /// </summary>
    public DatasetExportDriver(Dataset dataset, DatasetEncryptionSetting datasetEncryption) : this(dataset,
        new AnalysisView(), datasetEncryption, null)
    {
    }

    public DatasetExportDriver(Dataset dataset) : this(dataset, new AnalysisView(), DatasetEncryptionSetting.Disabled,
        null)
    {
    }

    private bool HasFileMetadata() => _fileMetadata != null;

    /// <summary>
    /// The null test matters because AppendFileToFile assigns the additive file's custom metadata
    /// straight to _customProps.
    /// </summary>
    private bool HasCustomProperties() => _customProps != null && _customProps.Count > 0;

    /// <summary>
    /// Copies the array into a new list and replaces any earlier properties. A null array makes the
    /// List constructor throw.
    /// </summary>
    public void SetCustomProperties(MetaKeyValuePair[] keyVals)
    {
        _customProps = new List<MetaKeyValuePair>(keyVals);
    }

    /// <summary>
    /// Writes the fields to a local file with quick-export metadata and no encryption, overwriting
    /// any existing file.
    /// </summary>
    public static void RunQuickExport(string fileName, Field[] dataset, AnalysisView analysisView,
        CancellationToken cancellationToken)
    {
        var existsOption = FileExistsOptionWithRename.Overwrite;
        var dset = new Dataset(dataset);
        var fileMetadata = DatasetFileMetadata.CreateForQuickExport(dset.Length, dset.Width, analysisView is { IsEmpty: false });
        var driver = new DatasetExportDriver(dset, analysisView, encryptionSetting: DatasetEncryptionSetting.Disabled, fileMetadata);
        driver.ExportToFile(fileName, existsOption, cancellationToken);
    }

    /// <summary>
    /// Server counterpart of RunQuickExport: it overwrites on conflict and forwards the
    /// optimistic-check flag.
    /// </summary>
    public static async Task RunQuickExportToServerAsync(Field[] dataset, AnalysisView analysisView,
        IServerConnection serverConnection, string serverFolderPath, string serverFileName, bool useOptimisticCheck,
        CancellationToken cancellationToken)
    {
        var dset = new Dataset(dataset);
        var fileMetadata = DatasetFileMetadata.CreateForQuickExport(dset.Length, dset.Width, analysisView is { IsEmpty: false });
        var driver = new DatasetExportDriver(new Dataset(dataset), analysisView, DatasetEncryptionSetting.Disabled,
            fileMetadata);
        await driver.ExportToServerAsync(serverConnection, serverFolderPath, serverFileName, FileExistsOption.Overwrite,
            useOptimisticCheck, cancellationToken);
    }


    public void ExportToFile(string fileName, FileExistsOptionWithRename fileExistsOption,
        CancellationToken cancellationToken)
    {
        var ctoken = cancellationToken;

        EnsureNonEmptyStringArgument(fileName, nameof(fileName));
        ctoken.ThrowIfCancellationRequested();

        // The callback receives a path from ExportThroughTempFile and serializes a full export to
        // it. ExportThroughTempFile handles fileName itself and the exists option.
        ExportThroughTempFile(fileName, fileExistsOption, ctoken, x => { ExportToFile(x, ctoken); });
    }

    public void ExportToStream(Stream stream, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // An empty name is enough here because the bytes go to the given stream, not to a path.
        var file = CreateHibcFile(string.Empty, cancellationToken);
        var serializer = new HIBCSerializer();
        serializer.WriteToStream(stream, file, true, cancellationToken);
    }

    public File CreateHibcFile(CancellationToken cancellationToken)
    {
        return CreateHibcFile(string.Empty, cancellationToken);
    }

    private void ExportToFile(string fileName, CancellationToken cancellationToken)
    {
        // WriteToFile receives only the File, so the target path travels inside it as its name;
        // the stream and server paths pass an empty name instead.
        var file = CreateHibcFile(fileName, cancellationToken);
        var serializer = new HIBCSerializer();
        serializer.WriteToFile(file, cancellationToken);
    }


    public async Task ExportToServerAsync(IServerConnection connection, string serverFilePath,
        FileExistsOption fileExistsOption,
        CancellationToken cancellationToken)
    {
        if (connection == null)
        {
            throw new ArgumentNullException(nameof(connection));
        }

        EnsureNonEmptyStringArgument(serverFilePath, nameof(serverFilePath));
        cancellationToken.ThrowIfCancellationRequested();

        // Splits the path and lets the other overload rejoin it with NixBasedPathUtil.Combine:
        // "reports/q1.hibc" gives the folder "reports" and the name "q1.hibc". Optimistic checking
        // is off on this route.
        var serverFolderPath = Path.GetDirectoryName(serverFilePath);
        var fileName = Path.GetFileName(serverFilePath);

        await this.ExportToServerAsync(connection, serverFolderPath, fileName, fileExistsOption,
            useOptimisticCheck: false,
            cancellationToken: cancellationToken);
    }

    public async Task ExportToServerAsync(IServerConnection connection, string serverDir, string serverFileName,
        FileExistsOption fileExistsOption, bool useOptimisticCheck, CancellationToken cancellationToken)
    {
        EnsureNonEmptyStringArgument(serverFileName, nameof(serverFileName));
        cancellationToken.ThrowIfCancellationRequested();

        var serverFilePath = Morph.CSContracts.Util.NixBasedPathUtil.Combine(serverDir, serverFileName);

        // Permission is checked before any existence test or upload, so a user without WriteFiles
        // fails with nothing sent.
        var spaceStatus = await connection.ApiClient.GetSpaceStatusAsync(connection.ApiSession, connection.SpaceName,
            cancellationToken);
        if (!spaceStatus.UserPermissions.Contains(Morph.Server.Sdk.Model.UserSpacePermission.WriteFiles))
        {
            throw new Exception("User is not allowed to write files");
        }

        // Check if file exists
        if (fileExistsOption != FileExistsOption.Overwrite)
        {
            // Only non-overwrite options make an existence request. If the file exists, DoNothing
            // returns without uploading, HaltProjectExecution throws and any other option throws
            // ArgumentOutOfRangeException. If it is absent, the upload goes ahead for every
            // option.
            var isExisting = await connection.ApiClient.SpaceFileExistsAsync(connection.ApiSession, connection.SpaceName,
                serverFilePath, cancellationToken);
            if (isExisting)
            {
                switch (fileExistsOption)
                {
                    case FileExistsOption.DoNothing:
                        return;
                    case FileExistsOption.HaltProjectExecution:
                        throw new Exception(
                            $"File {serverFileName} already exists in folder {serverDir}. Use a different filename or allow overwrite.");

                    default:
                        throw new ArgumentOutOfRangeException(nameof(fileExistsOption));
                }
            }
        }

        // Stays null unless the optimistic check finds a file of the same name in the folder. In
        // that case a tag built from its modification time and size is sent as IfMatch.
        Morph.Server.Sdk.Model.InternalModels.ETag uploadTag = null;
        if (useOptimisticCheck)
        {
            var filesList = await connection.ApiClient.SpaceBrowseAsync(connection.ApiSession, connection.SpaceName,
                serverDir, cancellationToken);
            var existingFile = filesList.Files.FirstOrDefault(f => f.Name == serverFileName);
            if (existingFile is not null)
            {
                uploadTag = new Morph.Server.Sdk.Model.InternalModels.ETag
                {
                    LastUpdatedUnixTime = existingFile.LastModifiedTimestamp,
                    Size = existingFile.FileSizeBytes
                };
            }
        }

        // The HIBC content is built inside the push callback, so the dataset is compressed and
        // serialized straight into the upload stream. OverwriteExistingFile is true only for
        // Overwrite; other options reach this point only when no file was found.
        await connection.ApiClient.SpaceUploadPushDataStreamAsync(connection.ApiSession, connection.SpaceName,
            new Morph.Server.Sdk.Model.SpaceUploadContiniousStreamRequest
            {
                FileName = serverFileName,
                ServerFolder = serverDir,
                OverwriteExistingFile = fileExistsOption == FileExistsOption.Overwrite,
                IfMatch = uploadTag
            },
            async (stream, ct) =>
            {
                var file = CreateHibcFile(string.Empty, cancellationToken);
                var serializer = new HIBCSerializer();
                await serializer.WriteToMorphServerStreamAsync(stream, file, cancellationToken);
            },
            cancellationToken);
    }

    /// <summary>
    /// Streams this dataset as a full HIBC export to the server's append call, together with the
    /// encryption mode, password and column names, and returns the strings from its result.
    /// </summary>
    public async Task<string[]> AppendOnServerAsync(IServerConnection connection, string spaceName, string serverFilePath,
        DatasetAppendMode appendMode, CancellationToken cancellationToken)
    {
        EnsureNonEmptyStringArgument(serverFilePath, nameof(serverFilePath));
        var serverDir = Path.GetDirectoryName(serverFilePath);
        var serverFileName = Path.GetFileName(serverFilePath);
        cancellationToken.ThrowIfCancellationRequested();

        var spaceStatus =
            await connection.ApiClient.GetSpaceStatusAsync(connection.ApiSession, connection.SpaceName, cancellationToken);
        if (!spaceStatus.UserPermissions.Contains(Morph.Server.Sdk.Model.UserSpacePermission.WriteFiles))
        {
            throw new Exception("User is not allowed to write files");
        }

        var result = await connection.ApiClient.DatasetAppendAsync(connection.ApiSession, spaceName, serverDir,
            serverFileName, this._encryptionSetting.Mode, this._encryptionSetting.Password, this._encryptionSetting.ColumnNames,
            appendMode, async (stream, ct) =>
            {
                var file = CreateHibcFile(string.Empty, cancellationToken);
                var serializer = new HIBCSerializer();
                await serializer.WriteToMorphServerStreamAsync(stream, file, cancellationToken);
            }, cancellationToken);
        // DatasetAppendAsync returns an F# result. An error value is rethrown as it is, and a
        // success yields its string array.
        if (result.IsError)
        {
            throw result.ErrorValue;
        }

        return result.ResultValue;
    }

    /// <summary>
    /// Create Hibc File
    /// </summary>
    /// <param name="fileName">filename</param>
    /// <param name="cancellationToken">CancellationToken</param>
    private File CreateHibcFile(string fileName, CancellationToken cancellationToken)
    {
        // All fields are materialized first, because both the column metadata and the compression
        // step index into this array.
        var fields = _dataset.ToFields(cancellationToken);
        // Each column's metadata is renamed to its field's name, so the columns item matches the
        // field items.
        var columns = Array.ConvertAll(fields, field => field.MetaColumn.Rename(field.Name));
        var compressedFields = new CompressedFieldItem[fields.Length];
        // Fields are compressed in parallel. Each iteration writes only its own slot, so the array
        // needs no lock and keeps the column order. A cancellation or error thrown inside the loop
        // comes out wrapped in an AggregateException.
        Parallel.For(0, fields.Length, i =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            var current = fields[i];
            compressedFields[i] = new CompressedFieldItem(FieldModule.Compress(true, cancellationToken, current));
        });

        var hibcData = new List<ItemBase>{ 
            new TableMetadataItem(_analysisView),
            new ColumnsMetadataItem(columns),
        };
        // Moving the file metadata to the front gives the order file, table, columns, optional
        // custom, then fields. HeaderWriter writes appended files in the same order.
        if (_fileMetadata != null)
        {
            hibcData.Insert(0, new FileMetadataItem(_fileMetadata));
        }
        if (this.HasCustomProperties())
        {
            hibcData.Add(new CustomMetadataItem(_customProps));
        }
        hibcData.AddRange(compressedFields.Select(ItemBase (x) =>
        {
            // A column the setting selects by name is wrapped in an EncryptedFieldItem; every
            // other column stays a plain compressed item.
            if (!_encryptionSetting.ShouldEncryptColumn(x.Name))
            {
                return x;
            }

            return new EncryptedFieldItem(x, _encryptionSetting);
        }));
        return new File(fileName, hibcData.ToList());
    }

    /// <summary>
    /// File to File append
    /// </summary>
    /// <param name="fileName">base file</param>
    /// <param name="appendMode">appendMode</param>
    /// <param name="token">CancellationToken</param>
    /// <returns>warnings</returns>
    public string[] AppendToFile(string fileName, DatasetAppendMode appendMode, CancellationToken token)
    {
        EnsureNonEmptyStringArgument(fileName, nameof(fileName));
        token.ThrowIfCancellationRequested();
        var warns = new List<string>();

        // The lock taken on fileName is held until the merged output has been written through the
        // callback.
        var lockingArgs = new LockfileUtils.LockingArgs(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(2));
        using (LockfileUtils.TryAcquire(fileName, token, lockingArgs))
        {
            ExportThroughTempFile(fileName, FileExistsOptionWithRename.Overwrite, token, x =>
            {
                // With no base file yet, an append is simply a full export to the callback's path.
                if (!System.IO.File.Exists(fileName))
                {
                    ExportToFile(x, token);
                    return;
                }

                // Otherwise the base file is opened read-only and the merged output goes to the
                // path the callback received.
                using var baseFs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                using var localFs = new FileStream(x, FileMode.Create, FileAccess.Write, FileShare.Write);
                // IgnoreAndWarn warnings collect in warns, which is returned after the lock is
                // released.
                AppendToStreams(appendMode, baseFs, localFs, token, warns);
            });
        }

        return warns.ToArray();
    }

    /// <summary>
    /// Append file to file
    /// </summary>
    /// <param name="baseFile">base file</param>
    /// <param name="additiveFile">file to append</param>
    /// <param name="decryptionSetting">DecryptionSetting</param>
    /// <param name="appendMode">AddNewColumns / IgnoreAndWarn / Fail</param>
    /// <param name="token">CancellationToken</param>
    /// <returns>warnings</returns>
    public static string[] AppendFileToFile(string baseFile, string additiveFile,
        DatasetEncryptionSetting decryptionSetting, DatasetAppendMode appendMode, CancellationToken token)
    {
        EnsureNonEmptyStringArgument(baseFile, nameof(baseFile));
        token.ThrowIfCancellationRequested();
        var warns = new List<string>();
        CheckFile(additiveFile, true);
        // The whole additive file is read into memory before appending
        File SecondFile = HIBCDeserializer
            .CreateWithDecryptionSettings(decryptionSetting.ToDecryptionSetting, Array.Empty<string>())
            .ReadFromFile(additiveFile, token);
        DatasetImportResult importRes = SecondFile.CreateDataset(true, new ImportModeSettings { Mode = ImportDatasetMode.Data });
        if (importRes.Warnings is not null && importRes.Warnings.Length > 0)
        {
            warns.AddRange(importRes.Warnings);
        }

        var second = importRes.GetDataset();
        DatasetFileMetadata fileMeta = importRes.FileMetadata; 
        var customProperties = SecondFile.GetCustomMetadata();
        // The decryption setting also becomes this driver's encryption setting. So one setting
        // decrypts base-file columns during the merge and encrypts the selected columns of the
        // output.
        var secondDriver = new DatasetExportDriver(second, importRes.AnalysisView, decryptionSetting, fileMeta);
        // Assigned directly rather than through SetCustomProperties, so a null from
        // GetCustomMetadata is kept; HasCustomProperties allows for that.
        secondDriver._customProps = customProperties;
        

        var lockingArgs = new LockfileUtils.LockingArgs(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(2));
        using (var lockFile = LockfileUtils.TryAcquire(baseFile, token, lockingArgs))
        {
            if (!System.IO.File.Exists(baseFile))
            {
                // With no base file, the additive file is moved into its place and no longer
                // exists at its old path. The dataset read above is not used in this case.
                System.IO.File.Move(additiveFile, baseFile);
            }
            else
            {
                CheckFile(baseFile, true);

                // The base file is only read, and the callback's path receives the merged output.
                // The additive rows come from secondDriver, not from re-reading additiveFile.
                ExportThroughTempFile(baseFile, FileExistsOptionWithRename.Overwrite, token, x =>
                {
                    using var baseFs = new FileStream(baseFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                    using var localFs = new FileStream(x, FileMode.Create, FileAccess.Write, FileShare.Write);
                    secondDriver.AppendToStreams(appendMode, baseFs, localFs, token, warns);
                });
            }

        }

        return warns.ToArray();
    }

    private void AppendToStreams(DatasetAppendMode appendMode, Stream fileStream, Stream outStream,
        CancellationToken token, List<string> warnings)
    {
        // The output is written in the newest serializer format.
        IHIBCSerializer serializer = HIBCSerializer.CreateNewest();
        var thisDatasetFields = _dataset.ToFields(token);
        var thisLength = _dataset.Length;
        // The base stream is read three times from the start: for metadata, for column infos and
        // for fields. A non-seekable stream is therefore rejected before anything is written.
        if (!fileStream.CanSeek)
            throw new NotSupportedException("Internal error: can't seek on non-seekable stream");
        // The last argument leaves outStream open, so the caller's using statement still owns it.
        using var writer = new BinaryWriter(outStream, new UTF8Encoding(), true);
        // The serializer header goes out first; the metadata items follow only once the first
        // merged field is ready.
        serializer.WriteHeader(writer, token);
        var (thisTable, thisColumns, thisFile, thisCustom) = ReadMetadata();
        // ReadMetadata reads through the stream, so it is rewound before PrepareMetadata reads
        // column infos.
        fileStream.Seek(0, SeekOrigin.Begin);
        var (baseFields, header) = PrepareMetadata(writer, thisTable, thisColumns, thisFile, thisCustom);

        // Columns of this dataset that are missing from the base file. They are written after all
        // base columns, and only in AddNewColumns mode.
        var toAppend = thisDatasetFields.Where(x => !baseFields.Contains(x.Name)).ToList();
        // This check runs before any field is written, so Fail fails before the output
        // receives anything beyond the serializer header.
        if (toAppend.Count > 0 && appendMode == DatasetAppendMode.Fail)
        {
            throw new Exception("RemoveNew mode cannot be used when new columns are added");
        }

        // Rewound again because PrepareMetadata read column infos from the stream.
        fileStream.Seek(0, SeekOrigin.Begin);
        
        // Base fields may be encrypted or only compressed; encrypted ones are decrypted with this
        // driver's setting.
        var parsers = new ParserBase[] { new EncryptedFieldParser(this._encryptionSetting.ToDecryptionSetting), new CompressedFieldParser() };
        

        // Set to the length of each base field as it is read. After the loop it is the base row
        // count, where the new columns start.
        var currentSize = 0;
        HIBCDeserializer.IterateItemsWithParsers(fileStream, token, parsers, x =>
        {
            var fields = x.ToFields();
            if (fields.Length != 1)
            {
                throw new InvalidOperationException($"Should have gotten exactly one field; got {fields.Length}");
            }

            var field = fields[0];
            // Matching is by exact name; a base column that this dataset lacks gets no values from
            // it.
            var existingColumn = thisDatasetFields.FirstOrDefault(y => y.Name == field.Name);
            currentSize = field.Length;

            // Now append the column, possibly updating the offset based on if the dataset already had data
            var newField = new ColumnBuilder(field.Name);
            // The merged column holds the base values followed either by this dataset's values or
            // by Offset(thisLength). A 100-row base and a 20-row dataset give 120-row fields
            // either way.
            newField.AddColumn(token, field.Column);
            if (existingColumn != null)
            {
                newField.AddColumn(token, existingColumn.Column);
            }
            else
            {
                newField.Offset(thisLength);
            }

            // Write the column, possibly appending.
            var hibcField = new CompressedFieldItem(newField.ToField());
            // The header waits until now because FieldLength comes from the first merged field;
            // the 100-plus-20 example writes 120.
            if (!header.IsHeaderWritten())
            {
                // The header has not been written yet, it needs to be written first
                header.FieldLength = hibcField.Field.Length;
                header.WriteHeader(writer, serializer, token);
            }

            // Encryption follows this driver's setting by column name, whether or not the base
            // file stored the column encrypted.
            if (this._encryptionSetting.ShouldEncryptColumn(field.Name))
            {
                serializer.WriteItem(writer, new EncryptedFieldItem(hibcField, this._encryptionSetting), token);
                return;
            }

            serializer.WriteItem(writer, hibcField, token);
        });
        // New columns exist only when this dataset has names that the base lacks;
        // WriteAppendedFields then writes them, warns or throws, depending on the mode.
        if (toAppend.Count > 0)
        {
            // by now, we know what metadata and what columns that
            // have not been written should be written, so write them
            WriteAppendedFields(writer, toAppend, currentSize);
        }

        return;

        // Reads metadata from an HIBC file, return it all
        (TableMetadataItem table, ColumnsMetadataItem columns, FileMetadataItem file, CustomMetadataItem custom)
            ReadMetadata()
        {
            TableMetadataItem baseHibcTable = null;
            ColumnsMetadataItem baseHibcColumns = null;
            FileMetadataItem baseHibcFile = null;
            CustomMetadataItem baseHibcCustomMetadata = null;

            // The collector records item types that no parser recognizes. Any such type aborts the
            // append with a localized message followed by the type list.
            var unknownItemCollector = new UnknownItemCollector();
            var metadataParsers = new ParserBase[]
            {
                unknownItemCollector,
                new TableMetadataParser(),
                new ColumnsMetadataParser(),
                new FileMetadataParser(),
                new CustomMetadataParser()
            };

            // Keeps one item per metadata kind; if a kind appears more than once, the later item
            // wins.
            Action<ItemBase> metaGetter = x =>
            {
                if (x is TableMetadataItem table)
                {
                    baseHibcTable = table;
                    return;
                }

                if (x is ColumnsMetadataItem columns)
                {
                    baseHibcColumns = columns;
                    return;
                }

                if (x is FileMetadataItem file)
                {
                    baseHibcFile = file;
                    return;
                }

                if (x is CustomMetadataItem customMetadata)
                {
                    baseHibcCustomMetadata = customMetadata;
                    return;
                }
                
            };
           
            // Read from file and iterate all meta items, handle
            HIBCDeserializer.IterateItemsWithParsers(fileStream, token, metadataParsers, metaGetter);
            var unknownItems = unknownItemCollector.GetUnknownTypes();
            if (unknownItems.Length > 0)
            {
                throw new
                    InvalidOperationException(Localizer.Localize(this, File.GetUnknownItemMsg(unknownItems.Length)) +
                                              string.Join(",", unknownItems));
            }

            // Table and column metadata are required; file and custom metadata may be absent and
            // stay null.
            if (baseHibcTable == null || baseHibcColumns == null)
            {
                throw new InvalidOperationException(
                    "Missing metadata about table or columns. Ensure the file is not corrupted.");
            }

            if (baseHibcFile == null || baseHibcFile.FileMetadata == null)
            {
                // This file does not have any file metadata
                var hasAnalysis = baseHibcTable != null && baseHibcTable.AnalysisView is { IsEmpty: false };
                DatasetFileMetadata.CreateForQuickExport(0, 0, hasAnalysis);
            }
            
            return (baseHibcTable, baseHibcColumns, baseHibcFile, baseHibcCustomMetadata);
        }

        // Combines the base file's metadata with this dataset's, returns the base file's column names and the header
        (List<string> baseFields, HeaderWriter header) PrepareMetadata(BinaryWriter writer,
            TableMetadataItem baseTable, ColumnsMetadataItem baseColumns, FileMetadataItem baseFile,
            CustomMetadataItem baseCustomMetadata)
        {
            // Base column names come from GetColumnInfos on the rewound stream, not from the
            // columns item that ReadMetadata returned.
            var columns = HIBCDeserializer.GetColumnInfos(fileStream, token);
            var newColumns = Array.ConvertAll(thisDatasetFields, x => x.MetaColumn.Rename(x.Name));
            var baseFieldNames = columns.Select(x => x.Name).ToList();
            // Only AddNewColumns writes this dataset's columns that the base file lacks, so only
            // then do they enter the column metadata and the column count.
            var columnsToWrite =
                newColumns.Where(metaColumn => appendMode == DatasetAppendMode.AddNewColumns && !baseFieldNames.Contains(metaColumn.OriginalName))
                    .ToList();

            // Base columns keep their order and the new ones follow; DistinctBy keeps the first
            // entry per original name. A base of A,B plus a dataset of B,C gives A,B,C in
            // AddNewColumns and stays A,B in the other modes.
            baseColumns = new ColumnsMetadataItem(baseColumns.MetaColumns.Concat(columnsToWrite).DistinctBy(x => x.OriginalName).ToArray());

            // When this driver has custom properties, they replace the base file's custom metadata
            // entirely instead of merging with it.
            if (HasCustomProperties())
            {
                baseCustomMetadata = new CustomMetadataItem(_customProps);
            }

            // ColumnCount is the base column count plus the new columns that will actually be
            // written: 2 + 1 = 3 in the example above with AddNewColumns, 2 + 0 otherwise. The
            // table metadata, and with it the analysis view, stays the base file's.
            var newHeader = new HeaderWriter
            {
                TableMetadata = baseTable,
                ColumnsMetadata = baseColumns,
                BaseFileMetadata = baseFile,
                AdditiveFileMetadata = new FileMetadataItem(_fileMetadata),
                CustomMetadata = baseCustomMetadata,
                ColumnCount = columnsToWrite.Count + baseFieldNames.Count
            };
            return (baseFieldNames, newHeader);
        }

        // Write new columns
        void WriteAppendedFields(BinaryWriter writer,
            List<Field> newFields, int currentSize)
        {
            switch (appendMode)
            {
                case DatasetAppendMode.AddNewColumns:
                    // For every field that is new, create a new container with the same data, but encompassing both
                    // the top level fields and the inner column
                    foreach (var field in newFields)
                    {
                        // Unlike the base loop, this builder is given the field's MetaColumn and
                        // starts with an offset of the base row count. With 100 base rows, a
                        // 20-row new column C becomes 120 rows, the first 100 from the offset.
                        var builder = new ColumnBuilder(field.Name, field.MetaColumn);
                        builder.Offset(currentSize);
                        builder.AddColumn(token, field.Column);
                        var hibcField = new CompressedFieldItem(builder.ToField());
                        if (this._encryptionSetting.ShouldEncryptColumn(field.Name))
                        {
                            serializer.WriteItem(writer, new EncryptedFieldItem(hibcField, this._encryptionSetting), token);
                        }
                        else
                        {
                            serializer.WriteItem(writer, hibcField, token);
                        }
                    }

                    break;
                // Only this mode reports anything; the warning is the only sign that columns were
                // dropped.
                case DatasetAppendMode.IgnoreAndWarn:
                    // IgnoreAndWarn mode drops the new columns; the header was written without them.
                    warnings.Add("Additional fields were ignored by the append setting XOR");
                    break;
                case DatasetAppendMode.Fail:
                    throw new Exception("Additional fields cannot be removed with the setting Remove");
                // Any other mode writes nothing and adds no warning.
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Holds the merged metadata until the first field fixes the row count, then writes the file,
    /// table, columns and custom items once.
    /// </summary>
    private sealed class HeaderWriter
    {
        internal TableMetadataItem TableMetadata;
        internal ColumnsMetadataItem ColumnsMetadata;
        internal FileMetadataItem BaseFileMetadata;
        internal FileMetadataItem AdditiveFileMetadata;
        internal CustomMetadataItem CustomMetadata;
        /// <summary>
        /// The row count of the first merged field; together with ColumnCount it goes to
        /// CombineWithAdditive to form the output's file metadata.
        /// </summary>
        internal int FieldLength;
        internal int ColumnCount;
        private bool _headerWritten;

        internal bool IsHeaderWritten() => _headerWritten;

        private void SetHeaderWritten(bool value) => _headerWritten = value;

        internal void WriteHeader(BinaryWriter writer, IHIBCSerializer serializer, CancellationToken token)
        {
            if (IsHeaderWritten())
            {
                return;
            }

            // The flag is set before writing, so a later call returns at once even if this one
            // throws partway.
            SetHeaderWritten(true);
            // Either side may be null: a missing base item and an item without FileMetadata both
            // pass null to CombineWithAdditive.
            var newFileMeta = new FileMetadataItem(DatasetFileMetadata.CombineWithAdditive(BaseFileMetadata?.FileMetadata,
                AdditiveFileMetadata?.FileMetadata, FieldLength, ColumnCount));

            serializer.WriteItem(writer, newFileMeta, token);
            serializer.WriteItem(writer, TableMetadata, token);
            serializer.WriteItem(writer, ColumnsMetadata, token);
            // Custom metadata is skipped when null or empty, as in CreateHibcFile, which adds it
            // only when properties exist.
            if (CustomMetadata != null && !CustomMetadata.IsEmpty)
            {
                serializer.WriteItem(writer, CustomMetadata, token);
            }
        }
    }
}
