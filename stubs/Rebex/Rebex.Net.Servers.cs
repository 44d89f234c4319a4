// Stand-in for the Rebex File Server (a paid library, not to be used here). It holds what the SFTP server
// configures (port, host keys, algorithms, event handlers), but it has no SSH/SFTP protocol: Start fails
// with a message saying so, and no session ever opens. Only the members called.
using System;
using System.Collections.Generic;
using System.Net;
using Rebex.IO.FileSystem;
using Rebex.Net;

namespace Rebex.Net.Servers
{
    public enum FileServerProtocol
    {
        Sftp = 1,
    }

    [Flags]
    public enum AuthenticationMethods
    {
        Password = 1,
    }

    public class FileServerSettings
    {
        public AuthenticationMethods AllowedAuthenticationMethods { get; set; } = AuthenticationMethods.Password;

        public SshParameters SshParameters { get; } = new SshParameters();
    }

    /// <summary>A user that signed in: its name and the file system it sees.</summary>
    public class FileServerUser
    {
        public FileServerUser(string userName, string password, FileSystemProvider fileSystemProvider, string virtualRootPath)
        {
            Name = userName;
            FileSystemProvider = fileSystemProvider;
            VirtualRootPath = virtualRootPath;
        }

        public string Name { get; }

        public FileSystemProvider FileSystemProvider { get; }

        public string VirtualRootPath { get; }
    }

    /// <summary>One client connection; the stand-in never opens one, so Current is always null.</summary>
    public class ServerSession
    {
        public static ServerSession Current => null;

        public object Context { get; set; }

        public FileServerUser User { get; set; }

        public IPAddress ClientAddress { get; set; }

        public IPAddress ServerAddress { get; set; }

        /// <summary>No connection stands behind a session here, so there is nothing to close.</summary>
        public void Close()
        {
        }
    }

    public class AuthenticationEventArgs : EventArgs
    {
        public AuthenticationEventArgs(string userName, string password, IPAddress clientAddress)
        {
            UserName = userName;
            Password = password;
            ClientAddress = clientAddress;
        }

        public string UserName { get; }

        public string Password { get; }

        public IPAddress ClientAddress { get; }

        public FileServerUser AcceptedUser { get; private set; }

        public object AcceptedContext { get; private set; }

        public bool Rejected { get; private set; }

        public void Accept(FileServerUser user, object context)
        {
            AcceptedUser = user;
            AcceptedContext = context;
        }

        public void Reject() => Rejected = true;
    }

    public class DisconnectedEventArgs : EventArgs
    {
        public DisconnectedEventArgs(FileServerUser user) => User = user;

        public FileServerUser User { get; }
    }

    public class FileServer : IDisposable
    {
        private readonly List<ServerSession> _sessions = new();
        private int? _port;

        public LogWriterBase LogWriter { get; set; }

        public List<SshPrivateKey> Keys { get; } = new();

        public FileServerSettings Settings { get; } = new();

        public IReadOnlyList<ServerSession> Sessions => _sessions;

        public event EventHandler<AuthenticationEventArgs> Authentication;

        public event EventHandler<DisconnectedEventArgs> Disconnected;

        public void Bind(int port, FileServerProtocol protocol) => _port = port;

        public void Start()
        {
            throw new NotSupportedException(
                $"The SFTP server cannot start (port {_port}): this build has no SSH/SFTP server library; Rebex File Server is a paid library replaced here by a stand-in.");
        }

        public void Stop()
        {
            foreach (var session in _sessions)
            {
                session.Close();
                Disconnected?.Invoke(this, new DisconnectedEventArgs(session.User));
            }

            _sessions.Clear();
        }

        public void Dispose()
        {
            Authentication = null;
            Disconnected = null;
        }
    }
}
