/*
 * Meets the session pool contract without pooling: each request calls the open delegate directly,
 * ignoring identity, version and shard, and Dispose does nothing. Instance offers one shared
 * object because it holds no state.
 */
using Morph.DataDrivers.FileTransfer.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.SessionPool
{
	public class NoFileSessionPool : IFileSessionPool
	{
		public NoFileSessionPool() { }

		private static readonly NoFileSessionPool _instance = new NoFileSessionPool();
		
		public static NoFileSessionPool Instance => _instance;

		public Task<FileTransferSession> GetOrOpenSession(string identity, string version, string shard, FileTransferCommandContextBase commandContext, OpenSessionDelegate openSession, CancellationToken token)
		{
			return openSession(commandContext, token);
		}

		public void Dispose() { }
	}
}
