using System;
using System.Net;
using System.Threading.Tasks;
using Morph.DataDrivers.OAuth2.Model;
using Morph.CSContracts.Util;
using Morph.CSContracts.Logging;

namespace Morph.DataDrivers.OAuth2
{
    /// <remarks><c>System.Net.HttpListenerException</c> could be thrown if <c>netsh</c>
    /// has not firewall rule for a given port.
    /// When used without administrator privileges, one should first open a port for
    /// current user only:
    /// <code>
    /// netsh http add urlacl url=http://localhost:port/ user=%USERDOMAIN%\%USERNAME%
    /// </code>
    /// or for all users (requires administrator privileges):
    /// <code>
    /// netsh http add urlacl url=http://localhost:port/ user=Everyone
    /// </code>
    /// See the discussion here
    /// https://stackoverflow.com/questions/4019466/httplistener-access-denied
    /// </remarks>
    public class LocalServerCodeReceiver: ILocalServerCodeReceiver, IDisposable
    {
        /// <summary>
        /// Guards the static probe flags below, so the probe runs only once per process and later
        /// readers see its result.
        /// </summary>
        static readonly object mutex = new object();
        /// <summary>
        /// Starts true, so redirects use "localhost" unless the probe is refused with access denied
        /// (error code 5).
        /// </summary>
        static bool portPermissionGranted = true;
        static bool callbackPathInitialized = false;

        private HttpListener httpListener;
        private bool _disposed;

        public LocalServerCodeReceiver()
        {
            // The outer check skips the lock once the probe has run. The inner check lets only one
            // of several concurrent constructors probe.
            if (!callbackPathInitialized)
            {
                lock (mutex)
                {
                    if (!callbackPathInitialized)
                    {
                        // Set before the try, so a failed probe still counts as done and is never
                        // repeated.
                        callbackPathInitialized = true;
                        try
                        {
                            // Create an HTTP listener
                            using var httpListener = new HttpListener();

                            // Determine port, this uses a method of temporarily opening a TCP listener to acquire an available port
                            int port = composeAvailablePort();

                            // Add the redirect URL to the listener
                            string redirectUrl = composeUrl(port, "localhost", "localhost");
                            httpListener.Prefixes.Add(redirectUrl);

                            // Start listening for incoming requests
                            httpListener.Start();
                        }
                        catch (HttpListenerException e) when (e.ErrorCode == 5)
                        {
                            // The port was occupied by another process with a listening firewall rule
                            // Therefore this listener will use 127.0.0.1 not 'localhost' to forbid the other
                            // processes to listen and complain that Morph can't have exclusive access to recieve the call back
                            // See https://stackoverflow.com/questions/4019466/httplistener-access-denied for reference.
                            portPermissionGranted = false;
                        }
                        catch
                        {
                            // Any other exceptions will do no harm and they will be raised again when the listener is created
                            // Simply return to leave portPermissionGranted as is
                        }
                    }
                }
            }
        }

        public event EventHandler<AuthorizeCodeFlowReceived>? OnAuthorizeCodeFlowReceived;

        private static string composeUrl(int port, string hostName, string callBackPath)
        {
            var uriBuilder = new UriBuilder()
            {
                Host = hostName,
                Path = callBackPath,
                Port = port
            };
            var str = uriBuilder.Uri.AbsoluteUri;
            return StringUtil.AppendIfNotEndsWith(str, "/", false);
        }

        public string ComposeRedirectUrl(int port, string callbackPath)
        {
            // Use localhost pattern only when possible to avoid firewall issue
            // See https://stackoverflow.com/questions/4019466/httplistener-access-denied
            lock (mutex)
            {
                // Read under the lock so this sees the value the constructor probe wrote.
                string hostName = (portPermissionGranted ? "localhost" : "127.0.0.1");
                return composeUrl(port, hostName, callbackPath);
            }
        }

        /// <summary>
        /// Failures are logged, not thrown. If the first start fails, httpListener stays null and
        /// ListenAsync returns without raising the event. The task is already complete on return.
        /// </summary>
        public Task StartAsync(string startUrl, int port, string callBackPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(startUrl))
                    throw new ArgumentException("Start URL cannot be empty.", nameof(startUrl));

                // No interactive launch from here.
                // The caller already owns the browser step.
                // Now we need to redirect back with the OAuth result,
                // so start listening for that.
                var redirectUrl = ComposeRedirectUrl(port, callBackPath);
                this.httpListener = startHttpListener(redirectUrl);
            }
            catch (Exception e)
            {
                Morph.CSContracts.Logging.Loggers.Connectors.Error(e, nameof(StartAsync));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Serves exactly one request and raises the event at most once. Any failure, including the
        /// listener being closed from outside, ends quietly without the event.
        /// </summary>
        public async Task ListenAsync()
        {
            try
            {
                if (this.httpListener != null)
                {
                    var result = await awaitCodeFlowAsync(this.httpListener)
                        .ConfigureAwait(false);
                    OnAuthorizeCodeFlowReceived?.Invoke(this, new AuthorizeCodeFlowReceived(result));
                }
            }
            catch (Exception)
            {
                // server will not receive the authorization code
                // it might be closed externally through the user interface
                // for this reason we simply close it internally
                // Do nothing upon exit
                // If the code is received then the listening succeeded
                // and result is passed through OnAuthorizeCodeFlowReceived event
                // Any issue during code receiving has probably happened because the server was closed
            }
            finally
            {
                if (null != this.httpListener)
                {
                    // Closing from outside (Dispose) makes GetContextAsync throw, which lands in
                    // the catch above. Only a listener still listening is closed here.
                    if (this.httpListener.IsListening)
                        this.httpListener.Close();
                    // All subscribers are dropped after one round, so handlers must be attached
                    // again before the next ListenAsync.
                    OnAuthorizeCodeFlowReceived = null;
                }
            }
        }

        /// <summary>
        /// Port 0 lets the OS pick a free loopback port. The socket is stopped before returning so
        /// HttpListener can bind that port afterwards.
        /// </summary>
        private static int composeAvailablePort()
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            try
            {
                listener.Start();
                return ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            finally
            {
                listener.Stop();
            }
        }

        private HttpListener startHttpListener(string url)
        {
            // Create an HTTP listener
            var httpListener = new HttpListener
            {
                Prefixes = {url}
            };

            // Start listening for incoming requests
            try
            {
                httpListener.Start();
            }
            catch
            {
                httpListener.Close();
                throw;
            }
            return httpListener;
        }

        private async Task<AuthorizeCodeFlowResponse> awaitCodeFlowAsync(HttpListener httpListener)
        {
            HttpListenerContext context;
            try
            {
                // Wait for the exactly one request or a cancellation request
                context = await httpListener
                    .GetContextAsync()
                    .ConfigureAwait(false);
            }
            catch (Exception)
            {
                throw;
            }

            // When the request has a body, its text is parsed instead of the URL.
            var result = string.Empty;

            // Check if the request has a body (according to Google
            // documentation it should not happen because Google returns the
            // code in the URL hash, irrespectively of how the server asks) 
            if (context.Request.HasEntityBody)
            {
                // Read the request body as a string
                using (var reader = new System.IO.StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                {
                    result = reader.ReadToEnd();
                }
            }
            else
            {
                // if it can't read the content then it reads the url
                result = context.Request.Url.AbsoluteUri;
            }

            // Prepare the response
            var buffer = System.Text.Encoding.UTF8.GetBytes("<html><head><title>Authorization via BigQuery</title></head><body>Authorization successful. You can close this window now.</body></html>");
            // Fixed length, no chunking and no keep-alive, so the browser gets the whole page and
            // the connection ends after this one reply.
            context.Response.ContentLength64 = buffer.Length;
            context.Response.SendChunked = false;
            context.Response.KeepAlive = false;
            var output = context.Response.OutputStream;
            await output.WriteAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
            await output.FlushAsync().ConfigureAwait(false);
            output.Close();

            // Close the response
            context.Response.Close();

            // Parsing happens after the success page is sent, so a malformed reply throws here
            // even though the browser already shows success.
            return new AuthorizeCodeFlowResponse(result);
        }

        #region IDisposable Support

        /// <summary>
        /// Runs once because of _disposed. It only closes a listener that is still listening.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing && httpListener != null && httpListener.IsListening)
                {
                    httpListener.Close();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        #endregion IDisposable Support
    }
}
