using System;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.DataDrivers.FileTransfer.Service
{
    /// <summary>
    /// Turns a remote listing into the output fields of a List Files / List Folders command: one
    /// row per entry, one field per selected column, named by the column's description (the names
    /// the commands report in CollectColumnNames), in the order the command lists them.
    /// </summary>
    public static class CloudFilesHelper
    {
        /// <summary>
        /// One row per file of the listing. The folders of the listing are not rows.
        /// </summary>
        public static Field[] ConvertCloudFilesListToFiledSet(ListCloudFilesResult listResult, FileColumnCollection columns, CancellationToken cancellationToken)
        {
            if (listResult == null) throw new ArgumentNullException(nameof(listResult));
            if (columns == null) throw new ArgumentNullException(nameof(columns));

            var builders = columns.Select(a => (a, new ColumnBuilder(a.GetEnumDescription()))).ToArray();
            foreach (var file in listResult.Files ?? Enumerable.Empty<CloudFileInfo>())
            {
                cancellationToken.ThrowIfCancellationRequested();
                foreach (var (column, builder) in builders)
                {
                    switch (column)
                    {
                        case FileColumn.FileNameWithPath:
                            AddText(builder, file.Path);
                            break;
                        case FileColumn.FileName:
                            AddText(builder, file.Name);
                            break;
                        case FileColumn.FileExtension:
                            AddText(builder, file.Extension);
                            break;
                        case FileColumn.Size:
                            builder.Add(Cell.NewNumber(file.FileSizeBytes));
                            break;
                        case FileColumn.DateCreated:
                            builder.Add(ConverterHelper.convertDateTime(file.Created));
                            break;
                        case FileColumn.DateModified:
                            builder.Add(ConverterHelper.convertDateTime(file.LastModified));
                            break;
                        case FileColumn.MimeType:
                            AddText(builder, file.MimeType);
                            break;
                        case FileColumn.CreatedBy:
                            AddText(builder, file.CreatedBy);
                            break;
                        case FileColumn.URL:
                            AddText(builder, file.Url);
                            break;
                        default:
                            // A remote listing carries no read-only flag, modifier or access time: the
                            // cell is empty (the commands let Date last accessed through).
                            builder.AddNothing();
                            break;
                    }
                }
            }
            return DatasetModule.FromColumnBuilders(builders.Select(a => a.Item2).ToArray());
        }

        /// <summary>
        /// One row per folder of the listing. The files of the listing are not rows.
        /// </summary>
        public static Field[] ConvertCloudFoldersListToFiledSet(ListCloudFilesResult listResult, FolderColumnCollection columns, CancellationToken cancellationToken)
        {
            if (listResult == null) throw new ArgumentNullException(nameof(listResult));
            if (columns == null) throw new ArgumentNullException(nameof(columns));

            var builders = columns.Select(a => (a, new ColumnBuilder(a.GetEnumDescription()))).ToArray();
            foreach (var folder in listResult.Folders ?? Enumerable.Empty<CloudFolderInfo>())
            {
                cancellationToken.ThrowIfCancellationRequested();
                foreach (var (column, builder) in builders)
                {
                    switch (column)
                    {
                        case FolderColumn.FolderNameWithPath:
                            AddText(builder, folder.Path);
                            break;
                        case FolderColumn.FolderName:
                            AddText(builder, folder.Name);
                            break;
                        case FolderColumn.DateModified:
                            builder.Add(ConverterHelper.convertDateTime(folder.LastModified));
                            break;
                        default:
                            // The folder commands take every column: one the listing does not carry is empty.
                            builder.AddNothing();
                            break;
                    }
                }
            }
            return DatasetModule.FromColumnBuilders(builders.Select(a => a.Item2).ToArray());
        }

        /// <summary>A missing value (null) is an empty cell.</summary>
        private static void AddText(ColumnBuilder builder, string value)
        {
            if (value == null)
            {
                builder.AddNothing();
            }
            else
            {
                builder.Add(Cell.NewText(value));
            }
        }
    }
}
