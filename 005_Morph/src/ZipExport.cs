using System;
using System.IO.Compression;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Util;

/// <summary>
/// Packs a workbook's working folder into an xlsx archive.
/// </summary>
internal static class ZipExport
{
	/// <summary>
	/// Creates an xlsx file from the embedded workbook template after letting <paramref name="sessionConsumer"/> fill it in.
	/// </summary>
	/// <param name="exportedFile">The path to the file where the workbook will be exported to.</param>
	/// <param name="fileExistsOption">A enum to specify the behaviour when the specified file exists.</param>
	/// <param name="sessionConsumer">The action that is called with the tables of the working folder.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	public static void ExportZip(string exportedFile, FileExistsOptionWithRename fileExistsOption, Action<TableManager> sessionConsumer, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();
		using ScratchFolder tempDirectory = ScratchFolder.Create();
		cancellationToken.ThrowIfCancellationRequested();
		// The template is unpacked before the consumer runs, so the consumer always sees a full
		// workbook folder.
		EmbeddedResourceExtractor.ExtractEmbeddedArchive(tempDirectory);
		sessionConsumer(new TableManager(WorkspacePaths.FromProject(tempDirectory)));

		// Actual export.
		FileSystemUtil.ExportThroughTempFile(exportedFile, fileExistsOption, cancellationToken, (p) => ZipFile.CreateFromDirectory(tempDirectory.GetWorkPath(), p));
	}




	/// <summary>
	/// Unpacks an existing xlsx file, lets <paramref name="sessionConsumer"/> modify it and packs it back into the same file.
	/// </summary>
	/// <param name="exportedFile">The path to the xlsx file.</param>
	/// <param name="sessionConsumer">The action that is called with the tables of the working folder.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	public static void ImportZip(string exportedFile, Action<TableManager> sessionConsumer, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();
		// The source must exist before a scratch folder is created.
		FileSystemUtil.CheckFile(exportedFile, true);
		using ScratchFolder tempDirectory = ScratchFolder.Create();
		cancellationToken.ThrowIfCancellationRequested();
		EmbeddedResourceExtractor.UnzipArchive(exportedFile, tempDirectory);
		sessionConsumer(new TableManager(WorkspacePaths.FromProject(tempDirectory)));

		// Actual export.
		FileSystemUtil.ExportThroughTempFile(exportedFile, FileExistsOptionWithRename.Overwrite, cancellationToken, (p) => ZipFile.CreateFromDirectory(tempDirectory.GetWorkPath(), p));
	}
}
