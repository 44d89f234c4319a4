/*
 * Pairs an SSH.NET ConnectionInfo with the chain of disposables its authentication methods depend
 * on, so callers hold one object whose disposal releases both. After Dispose, Connection throws
 * ObjectDisposedException. Calling Dispose again does nothing.
 */
using System;
using Morph.CSContracts.Disposable;
using Renci.SshNet;

namespace Morph.DataDrivers.Ssh 
{
    public class SshConnectionInfo : IDisposable
    {
        private bool disposed = false;
        private IDisposableChain disposableChain;
        private readonly ConnectionInfo connectionInfo;

        public SshConnectionInfo(ConnectionInfo connectionInfo, IDisposableChain disposableChain)
        {
            this.disposableChain = disposableChain ?? throw new ArgumentNullException(nameof(disposableChain));
            this.connectionInfo = connectionInfo ?? throw new ArgumentNullException(nameof(connectionInfo));
        }

        public ConnectionInfo Connection
        {
            get 
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(nameof(Connection));
                }

                return connectionInfo;
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposableChain?.Dispose();
            // Clearing the reference and setting the flag keeps later Dispose calls from disposing
            // the chain twice.
            disposableChain = null;
            disposed = true;
        }
    }
}
