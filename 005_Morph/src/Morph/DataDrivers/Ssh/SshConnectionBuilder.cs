/*
 * Turns an SshDataConnector's settings into an SSH.NET ConnectionInfo, bundled with the disposable
 * resources its authentication methods need. Build collects password and private-key methods into
 * a DisposableChain and creates either a proxied or a direct ConnectionInfo. It then hands both to
 * SshConnectionInfo, which takes over the chain; if anything fails first, the chain is disposed
 * here. TestConnection reuses Build with a short timeout and a single retry, then opens and closes
 * an ScpClient. ValidateKeyFile and createPrivateKeyFile parse key bytes and turn
 * passphrase-related parse failures into PrivateKeyWrongPasswordException.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Disposable;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Ssh.Exceptions;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace Morph.DataDrivers.Ssh
{
    public static class SshConnectionBuilder
    {
        /// <summary>
        /// Builds connection info
        /// </summary>
        public static SshConnectionInfo Build(SshDataConnector connector, TimeSpan? timeout = null, int retries = 3)
        {
            if (connector == null)
            {
                throw new ArgumentNullException(nameof(connector));
            }

            // Collects every authentication method and key file created below. It is disposed here
            // on failure and belongs to the returned SshConnectionInfo on success.
            DisposableChain disposableChain = new DisposableChain();
            try
            {
                // If the connector allows neither passwords nor private keys, this list is empty.
                List<AuthenticationMethod> authenticationMethods = getAuthenticationMethods(connector, disposableChain);

                ConnectionInfo connectionInfo;
                if (connector.UseProxy)
                {
                    // The proxy type goes through mapDriverProxyTypeToEasy. An unmapped value
                    // throws NotSupportedException, which the catch below turns into disposal of
                    // the chain before rethrowing.
                    connectionInfo = new ConnectionInfo(connector.Host, connector.Port, connector.Login, 
                        mapDriverProxyTypeToEasy(connector.ProxyType), connector.ProxyHost, connector.ProxyPort, connector.ProxyLogin, connector.ProxyPassword, 
                        authenticationMethods.ToArray());
                }
                else
                {
                    connectionInfo = new ConnectionInfo(connector.Host, connector.Port, connector.Login, authenticationMethods.ToArray());
                }

                // Three retries by default; TestConnection passes 1.
                connectionInfo.RetryAttempts = retries;
                connectionInfo.Encoding = Encoding.UTF8;

                // When no timeout is given, the ConnectionInfo keeps the library's own default
                // timeout.
                if (timeout.HasValue)
                {
                    connectionInfo.Timeout = timeout.Value;
                }

                return new SshConnectionInfo(connectionInfo, disposableChain);
            }
            catch(Exception)
            {
                disposableChain.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Methods are added in a fixed order: password first, then private key. Each created
        /// object is registered with the chain, and the chain disposes it.
        /// </summary>
        private static List<AuthenticationMethod> getAuthenticationMethods(SshDataConnector connector, IDisposableChain disposableChain)
        {
            if (disposableChain == null)
            {
                throw new ArgumentNullException(nameof(disposableChain));
            }

            List<AuthenticationMethod> authenticationMethods = new List<AuthenticationMethod>();

            if (connector.AllowPassword)
            {
                AuthenticationMethod method = disposableChain.Register(new PasswordAuthenticationMethod(connector.Login, connector.Password));
                authenticationMethods.Add(method);
            }

            if (connector.AllowPrivateKey)
            {
                // The key file is registered separately because the private-key method refers to
                // it, so both must stay alive and both are released with the chain.
                PrivateKeyFile privateKeyFile = createPrivateKeyFile(connector.PrivateKeyContent, connector.PrivateKeyPassphrase);
                disposableChain.Register(privateKeyFile);

                AuthenticationMethod method = disposableChain.Register(new PrivateKeyAuthenticationMethod(connector.Login, privateKeyFile));
                authenticationMethods.Add(method);
            }

            return authenticationMethods;
        }

        /// <summary>
        /// Translates the connector's proxy enum into SSH.NET's ProxyTypes one to one. Any other
        /// value throws NotSupportedException.
        /// </summary>
        private static ProxyTypes mapDriverProxyTypeToEasy(SshProxyType sshProxyType)
        {
            switch (sshProxyType)
            {
                case SshProxyType.None:
                    return ProxyTypes.None;
                case SshProxyType.Http:
                    return ProxyTypes.Http;
                case SshProxyType.Socks4:
                    return ProxyTypes.Socks4;
                case SshProxyType.Socks5:
                    return ProxyTypes.Socks5;
                default:
                    throw new NotSupportedException($"{sshProxyType} isn't supported.");
            }
        }


        /// <summary>
        /// Tries to connect to SSH server to check whether valid host address, port, login and password or PK-file/passphrase were provided.
        /// </summary>
        /// <exception cref="Exception">Detailed information about connection to SSH server</exception>
        public static Task TestConnection(SshDataConnector connector, CancellationToken cancellationToken)
        {
            // The connect attempt runs inside the delegate passed to
            // TaskUtil.AddCancellationAndRun together with the token.
            return TaskUtil.AddCancellationAndRun(()=>
            {
                using (SshConnectionInfo connectionInfo = Build(connector, TimeSpan.FromSeconds(30), 1)) //to avoid reestablishing a forever-unreachable connection
                {
                    using (ScpClient tmpScpClient = new ScpClient(connectionInfo.Connection))
                    {
                        // A successful Connect means the host, port and credentials were accepted;
                        // any connection or authentication error propagates to the caller
                        // unchanged.
                        tmpScpClient.Connect();
                        tmpScpClient.Disconnect();
                    }
                }
            }, cancellationToken);
        }
            

        /// <summary>
        /// Reads a PK file and checks whether it has algorithms.
        /// </summary>
        /// <param name="ignoreWrongPasswordError">Ignore error thrown in case of incorrect passphrase provided</param>
        /// <exception cref="Exception">Incorrect or not supported private key content or passphrase of not supported encryption method is used</exception>
        /// <exception cref="PrivateKeyWrongPasswordException">Invalid passphrase</exception>
        public static void ValidateKeyFile(byte[] privateKeyContent, string passphrase, bool ignoreWrongPasswordError)
        {
            try
            {
                using (PrivateKeyFile keyFile = createPrivateKeyFile(privateKeyContent, passphrase))
                {
                    // A key with no host key algorithms, or with only algorithms whose Data is
                    // empty, is reported as unrecognized.
                    if (keyFile == null || keyFile.HostKeyAlgorithms.Count == 0 || keyFile.HostKeyAlgorithms.All(a => a.Data.Length == 0))
                    {
                        throw new Exception("Could not recognize the specified private key file.");
                    }
                }
            }
            catch (PrivateKeyWrongPasswordException) when (ignoreWrongPasswordError)
            {
                //Empty, we just ignore this exception if ignoreWrongPasswordError is set as true.
            }
        }

        /// <summary>
        /// Creates key file from private certificate content. 
        /// </summary>
        private static PrivateKeyFile createPrivateKeyFile(byte[] privateKeyContent, string passphrase)
        {
            // Null or zero-length content is rejected before any parsing.
            if (privateKeyContent == null || privateKeyContent.Length == 0)
            {
                throw new Exception("Private key content is empty.");
            }

            // The stream is disposed in finally, whether parsing succeeds or throws.
            MemoryStream stream = new MemoryStream(privateKeyContent);
            try
            {
                // Three library exceptions are logged and rethrown as
                // PrivateKeyWrongPasswordException. For SshPassPhraseNullOrEmptyException the
                // library message is kept; the other two get a fixed message. Any other exception
                // propagates unchanged.
                return new PrivateKeyFile(stream, passphrase);
            }
            catch (InvalidOperationException ex)
            {
                Loggers.Drivers.Error(ex, "Error creating PrivateKeyFile: Assuming wrong password.");
                string message = $@"The private key file could not be opened. In most cases, this means the wrong passphrase was specified.";
                throw new PrivateKeyWrongPasswordException(message);
            }
            catch (SshPassPhraseNullOrEmptyException ex)
            {
                Loggers.Drivers.Error(ex, "Error creating PrivateKeyFile: Assuming wrong password.");
                throw new PrivateKeyWrongPasswordException(ex.Message);
            }
            catch (CryptographicException ex)
            {
                Loggers.Drivers.Error(ex, "Error creating PrivateKeyFile");
                string message = $@"The private key file could not be opened. In most cases, this means the wrong passphrase was specified.";
                throw new PrivateKeyWrongPasswordException(message);
            }
            finally
            {
                stream.Dispose();
            }
        }

    }
}
