using System;

namespace Morph.DataDrivers.FileTransfer.Models;

/// <summary>
/// An open connection of a file transfer handler (an SFTP client, an S3 client, a cloud driver), kept by a
/// session pool between commands. Disposing the session disposes the connection it holds.
/// </summary>
public class FileTransferSession : IDisposable
{
	private object _session;

	public FileTransferSession(object session)
	{
		_session = session ?? throw new ArgumentNullException(nameof(session));
	}

	/// <summary>Set once the session is disposed; a handler then opens a new one instead of using it.</summary>
	public bool IsSessionCloseRequested { get; private set; }

	/// <summary>A session that can no longer be used; the pool drops it and opens another.</summary>
	public virtual bool IsExpired => IsSessionCloseRequested;

	/// <summary>The connection held, as the type its handler made it.</summary>
	public T GetSession<T>() where T : class
	{
		if (IsSessionCloseRequested)
		{
			throw new ObjectDisposedException(GetType().Name);
		}
		return _session as T;
	}

	public void Dispose()
	{
		if (IsSessionCloseRequested)
		{
			return;
		}
		IsSessionCloseRequested = true;
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			(_session as IDisposable)?.Dispose();
			_session = null;
		}
	}
}
