using System;
using System.Net;

namespace Morph.Server.WebConsole.ApiExceptions
{
    /// <summary>
    /// Carries the HTTP status to return, whether to log, and an optional message shown in place of
    /// Message.
    /// </summary>
    public abstract class ApiBaseException : Exception
    {
        public int HttpCode { get; private set; }
        public bool LogException { get; private set; }

        /// <summary>
        /// Если не null, будет показано пользователю вместо Message.
        /// В message кладем реальную причину + stacktrace, в это поле как правило ничего не кладется
        /// (т.к. выполняется подстановка по умолчанию).
        /// Используется для инкапсуляции данных.
        /// </summary>
        public string MessageForUser { get; private set; }

        /// <summary>
        /// messageForUser defaults to null, in which case the user sees the default text rather
        /// than Message.
        /// </summary>
        public ApiBaseException(int httpCode, string message, bool logException, string messageForUser = null) : base(message)
        {
            HttpCode = httpCode;
            LogException = logException;
            MessageForUser = messageForUser;
        }
    }
    /// <summary>
    ///  Сущность не найдена, соответствующего id
    /// </summary>
    public class ApiNotFoundException : ApiBaseException
    {
        /// <summary>
        /// Not logged, since a missing entity is an expected outcome.
        /// </summary>
        public ApiNotFoundException(string message) : base((int)HttpStatusCode.NotFound, message, logException: false)
        {  
        }
    }

    /// <summary>
    ///  Плохой запрос на вход (400)
    /// </summary>
    public class ApiBadRequestException : ApiBaseException
    {
        
        public ApiBadRequestException(string message) : base((int)HttpStatusCode.BadRequest, message, logException: true)
        {
            
        }
    }

    public class ApiGeneralErrorException : ApiBaseException
    {
        /// <summary>
        /// Uses status 400, not 500, and is always logged.
        /// </summary>
        public ApiGeneralErrorException(string message) : base((int)HttpStatusCode.BadRequest, message, logException: true)
        {
        }

        public ApiGeneralErrorException(string message, string messageForUser) : base(
            (int) HttpStatusCode.BadRequest, message, logException: true, messageForUser)
        {
        }
    }


    public class ApiForbiddenException : ApiBaseException
    {
        public ApiForbiddenException(string message) : base((int)HttpStatusCode.Forbidden, message, logException: true)
        {
        }

        public ApiForbiddenException(string message,  string messageForUser) : base((int)HttpStatusCode.Forbidden, message, logException: true, messageForUser)
        {
        }
    }

    
    public class ApiFieldsException : ApiBaseException
    {
        /// <summary>
        /// Maps to 400 like ApiBadRequestException but is not logged, so field validation failures
        /// stay out of the log.
        /// </summary>
        public ApiFieldsException(string message) : base((int)HttpStatusCode.BadRequest, message, logException: false)
        {
        }
    }

}
