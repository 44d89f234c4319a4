using System;
using Morph.DataDrivers.FileTransfer.Handlers;

namespace Morph.DataDrivers.FileTransfer.Models;

/// <summary>
/// A session of a files browser: the handler that lists the files and the open transfer session it lists them
/// through. Disposing it closes the transfer session.
/// </summary>
public sealed class FileBrowserSession : IDisposable
{
	public FileBrowserSession(FileTransferHandlerBase baseFileTransferHandler, FileTransferSession fileTransferSession)
	{
		BaseFileTransferHandler = baseFileTransferHandler ?? throw new ArgumentNullException(nameof(baseFileTransferHandler));
		FileTransferSession = fileTransferSession ?? throw new ArgumentNullException(nameof(fileTransferSession));
	}

	public FileTransferHandlerBase BaseFileTransferHandler { get; }

	public FileTransferSession FileTransferSession { get; }

	public void Dispose()
	{
		FileTransferSession.Dispose();
	}
}
