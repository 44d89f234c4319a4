using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Logging;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.Util;
using Morph.DataDrivers.OAuth2.Model;

namespace Morph.DataDrivers.OAuth2
{
    /// <summary>Класс для аутентификации пользователя с помощью протокола OAuth 2.0 и ресурса OAuth2 авторизации.</summary>
    public class OAuth2Authenticator : IDisposable
    {
        /// <summary>Параметры конфигурации протокола OAuth</summary>
        private readonly OAuth2Configuration _oauth2Configuration;

        /// <summary>Параметры конфигурации OAuth2 клиента</summary>
        private readonly OAuth2ClientConfiguration _clientConfiguration;

        /// <summary>Токен отмены длительных операций.</summary>
        private readonly CancellationToken _cancellationToken;

        /// <summary>Предоставляет методы и свойства для выполнения аутентификации OAuth 2.0 с использованием ресурса OAuth2 авторизации.</summary>
        private readonly OAuth2SessionService _oauth2AuthenticationApi;

        /// <summary>Объект для чтения ответа о коде авторизации с локального сервера.</summary>
        private LocalServerCodeReceiver? _localServerCodeReceiver;

        /// <summary>Указывает, были ли освобождены управляемые ресурсы.</summary>
        private bool _disposed;

        /// <summary>Конструктор класса.</summary>
        /// <param name="oauth2Configuration">Параметры конфигурации протокола OAuth.</param>
        /// <param name="clientConfiguration">Параметры конфигурации OAuth2 клиента.</param>
        /// <param name="cancellationToken">Токен отмены длительных операций.</param>
        public OAuth2Authenticator(
            OAuth2Configuration oauth2Configuration,
            OAuth2ClientConfiguration clientConfiguration,
            CancellationToken cancellationToken)
        {
            _oauth2Configuration = oauth2Configuration ?? throw new ArgumentNullException(nameof(oauth2Configuration));
            _clientConfiguration = clientConfiguration ?? throw new ArgumentNullException(nameof(clientConfiguration));
            _cancellationToken = cancellationToken;

            // One session service is built for the lifetime of the object, and every flow uses it.
            _oauth2AuthenticationApi = new OAuth2SessionService(_oauth2Configuration, _clientConfiguration);
        }

        /// <summary>Событие, которое возникает после успешной аутентификации.</summary>
        public event EventHandler<OAuth2AuthenticatedEventArgs>? OAuth2Authenticated;

        /// <summary>Событие, которое возникает, если в процессе аутентификации возникла ошибка.</summary>
        public event EventHandler<OAuth2ErrorEventArgs>? OAuth2ErrorOccured;

        /// <summary>Проверяет, что конфигурация OAuth корректна. В случае ошибки возвращает соответствующее исключение.</summary>
        private void CheckOAuthParams()
        {
            // Both URLs are checked before anything starts, so a bad configuration throws at once
            // and does not surface later as an error event.
            if (TextExtensions.IsBlank(_oauth2Configuration.AuthorizationUrl))
                throw new InvalidOperationException(
                    OAuth2ErrorMessages.ParameterNotSpecified(nameof(_oauth2Configuration.AuthorizationUrl)));
            if (TextExtensions.IsBlank(_oauth2Configuration.TokenUrl))
                throw new InvalidOperationException(
                    OAuth2ErrorMessages.ParameterNotSpecified(nameof(_oauth2Configuration.TokenUrl)));
        }

        /// <summary>Открывает сервис аутентификации OAuth2.</summary>
        /// <param name="startUrl">Адрес стартовой страницы аутентификации.</param>
        private static void OpenOAuth2AuthenticateService(string startUrl)
        {
            // UseShellExecute must be true for a URL to open in the default browser; without it
            // the URL would be started as an executable file.
            Process.Start(new ProcessStartInfo
            {
                FileName = startUrl,
                UseShellExecute = true
            });
        }

        /// <summary>Запускает интерактивную аутентификацию в веб-браузере. Внутренне запускает сервер для авторизации.</summary>
        /// <returns>Возвращает сессию аутентификации. Параметры сессии можно использовать для запросов к защищённым OAuth 2.0 ресурсам.</returns>
        public async Task<OAuth2AuthenticateSession> StartAuthenticateInteractiveAsync()
        {
            // Cancellation is checked before any browser or listener is started.
            _cancellationToken.ThrowIfCancellationRequested();
            CheckOAuthParams();

            AuthorizeState authorizeState = _oauth2AuthenticationApi.CreateAuthorizeState();

            #pragma warning disable CS8524

            switch (authorizeState.RedirectTo)
            {
                // With no redirect, only the browser is opened. The user must then pass the result
                // to CompleteWithUserInputAsync.
                case RedirectTo.None:
                    OpenOAuth2AuthenticateService(authorizeState.StartUrl);
                    break;

                // The same applies to the urn:ietf app redirect: no listener is started and the
                // result comes back through user input.
                case RedirectTo.UrnIetfApp:
                    OpenOAuth2AuthenticateService(authorizeState.StartUrl);
                    break;

                // The listener uses the port and path of the configured redirect URL, so a
                // redirect to any other path or port is not received.
                case RedirectTo.Url redirectUrl:
                    _localServerCodeReceiver?.Dispose();
                    _localServerCodeReceiver = new LocalServerCodeReceiver();
                    // The callback captures authorizeState, so the response is checked against the
                    // state created by this same call.
                    _localServerCodeReceiver.OnAuthorizeCodeFlowReceived += onAuthorizeCodeFlowResponseMessageReceived;

                    await TaskUtil
                        .Run(async () =>
                        {
                            try
                            {
                                // The listener is started before the browser opens so that the
                                // redirect cannot reach the port before anyone is listening there.
                                await _localServerCodeReceiver
                                    .StartAsync(
                                        authorizeState.StartUrl,
                                        redirectUrl.Uri.Port,
                                        redirectUrl.Uri.LocalPath)
                                    .ConfigureAwait(false);

                                OpenOAuth2AuthenticateService(authorizeState.StartUrl);

                                // The awaited task, and so this method, does not finish until
                                // ListenAsync completes or fails. The session is returned only
                                // after that.
                                await _localServerCodeReceiver
                                    .ListenAsync()
                                    .ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                // Failures of the listener are logged and raised through the error
                                // event. The session is still returned to the caller.
                                Loggers.Connectors.Error(ex, OAuth2ErrorMessages.FailedToAuthenticate);
                                invokeEventOAuth2ErrorOccured(false, ex);
                            }
                        }, _cancellationToken)
                        .ConfigureAwait(false);
                    break;
            }
            #pragma warning restore CS8524

            return new OAuth2AuthenticateSession(authorizeState);

            // This handler is async void, so any exception leaving it could not be observed by a
            // caller. Every failure is therefore caught here and reported through the events
            // instead.
            async void onAuthorizeCodeFlowResponseMessageReceived(
                object sender,
                AuthorizeCodeFlowReceived receivedArgs)
            {
                try
                {
                    OAuth2SessionResult oAuth2SessionResult = await _oauth2AuthenticationApi
                        .HandleAuthorizeResponseAsync(
                            receivedArgs.AuthorizeCodeFlowResponse,
                            authorizeState,
                            _oauth2Configuration.Parameters,
                            _cancellationToken,
                            false)
                        .ConfigureAwait(false);

                    // The redirect arrived through the local listener, not from the user, so the
                    // result is reported as non-interactive.
                    notifyAuthorizationStatus(false, oAuth2SessionResult);
                }
                catch (TaskCanceledException)
                {
                    // nop
                }
                catch (Exception ex)
                {
                    invokeEventOAuth2ErrorOccured(false, ex);
                }
            }
        }
        
        /// <summary>Вызывает событие, информирующее об ошибках в процессе аутентификации OAuth2.</summary>
        /// <param name="isInteractive">Признак того, что аутентификация осуществлялась интерактивно.</param>
        /// <param name="ex">Ошибка аутентификации.</param>
        private void invokeEventOAuth2ErrorOccured(bool isInteractive, Exception ex)
        {
            // Cancellation is never reported as an error, whichever caller raises it.
            if (ex is not TaskCanceledException)
            {
                OAuth2ErrorOccured?.Invoke(
                    this,
                    new OAuth2ErrorEventArgs(isInteractive, ex));
            }
        }
        
        /// <summary>Вызывает событие об успешной или неуспешной попытке аутентификации OAuth2.</summary>
        /// <param name="isInteractive">Признак того, что аутентификация осуществлялась интерактивно.</param>
        /// <param name="oAuth2SessionResult">Результат аутентификации.</param>
        private void notifyAuthorizationStatus(bool isInteractive, OAuth2SessionResult oAuth2SessionResult)
        {
            switch (oAuth2SessionResult)
            {
                case OAuth2SessionResult.Ok okResult:
                    OAuth2Authenticated?.Invoke(
                        this,
                        new OAuth2AuthenticatedEventArgs(okResult.OAuth2Session));
                    break;

                // An error result turns into an exception that carries only its message, so both
                // kinds of failure reach subscribers through one event.
                case OAuth2SessionResult.Error error:
                    invokeEventOAuth2ErrorOccured(
                        isInteractive,
                        new Exception(error.Message));
                    break;
            }
        }

        /// <summary>Завершает интерактивную аутентификацию ответом, полученным от пользователя.</summary>
        /// <param name="oAuth2AuthenticateSession">Сессия аутентификации OAuth 2.0.</param>
        /// <param name="userInput">Ответ, получаемый от пользователя.</param>
        public async Task CompleteWithUserInputAsync(
            OAuth2AuthenticateSession? oAuth2AuthenticateSession, string userInput)
        {
            // The session is checked before the configuration, so a null session always throws
            // ArgumentNullException.
            if (oAuth2AuthenticateSession == null)
                throw new ArgumentNullException(nameof(oAuth2AuthenticateSession));

            CheckOAuthParams();

            try
            {
                AuthorizeCodeFlowResponse? authorizeCodeFlowResponse = null;
                try
                {
                    authorizeCodeFlowResponse = new AuthorizeCodeFlowResponse(userInput);
                }
                catch (Exception)
                {
                    // If the input cannot be parsed as it stands, it is parsed again with a
                    // leading "?", so a bare query string pasted by the user is also accepted. An
                    // exception from the second attempt goes to the outer catch and becomes an
                    // error event.
                    authorizeCodeFlowResponse = new AuthorizeCodeFlowResponse("?" + userInput);
                }

                OAuth2SessionResult oAuth2SessionResult = await _oauth2AuthenticationApi
                    .HandleAuthorizeResponseAsync(
                        authorizeCodeFlowResponse,
                        oAuth2AuthenticateSession.GetAuthorizeState(),
                        _oauth2Configuration.Parameters,
                        _cancellationToken,
                        true)
                    .ConfigureAwait(false);

                // This path comes from user input, so the result is reported as interactive.
                notifyAuthorizationStatus(true, oAuth2SessionResult);
            }
            catch (Exception ex)
            {
                // A failure here, including a parse failure, is raised as an event and not thrown
                // to the caller. A null session is the only thing that throws.
                invokeEventOAuth2ErrorOccured(true, ex);
            }
        }

        /// <summary>Запускает аутентификацию OAuth2 без обращения к пользователю.</summary>
        /// <returns>Результат аутентификации OAuth2, содержащий токен аутентификации.</returns>
        public async Task<OAuth2SessionResult> AuthenticateImmediateAsync()
        {
            // Only TokenUrl is required here, because the client-credentials flow has no browser
            // step and does not use AuthorizationUrl.
            if (TextExtensions.IsBlank(_oauth2Configuration.TokenUrl))
                throw new InvalidOperationException(
                    OAuth2ErrorMessages.ParameterNotSpecified(nameof(_oauth2Configuration.TokenUrl)));

            // Any other flow type throws instead of falling back to the interactive flow.
            if (_oauth2Configuration.OAuth2FlowType != OAuth2FlowType.ClientCredentials)
                throw new InvalidOperationException(
                    OAuth2ErrorMessages.WrongOAuthFlow(
                        _oauth2Configuration.OAuth2FlowType,
                        OAuth2FlowType.ClientCredentials));

            OAuth2SessionResult oAuth2SessionResult = await _oauth2AuthenticationApi
                .ClientCredentialsTokenAsync(_cancellationToken)
                .ConfigureAwait(false);

            // The result is returned to the caller and no event is raised, unlike the interactive
            // paths.
            return oAuth2SessionResult;
        }
        
        /// <summary>Освобождает управляемые ресурсы.</summary>
        /// <param name="disposing">Признак того, что нужно выполнять необходимые действия контекста.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first one.
            if (_disposed) return;
            
            if (disposing)
            {
                // Освобождаем управляемые ресурсы.
                EventsUtil.CleanupSubscribedEvents(ref OAuth2Authenticated);
                EventsUtil.CleanupSubscribedEvents(ref OAuth2ErrorOccured);

                if (_localServerCodeReceiver != null)
                {
                    _localServerCodeReceiver?.Dispose();
                    // The field is cleared so that a second disposal cannot reach the receiver
                    // again.
                    _localServerCodeReceiver = null;
                }
            }
            
            _disposed = true;
        }

        /// <summary>Освобождает все ресурсы, используемые этим <see cref="OAuth2Authenticator" />.</summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
