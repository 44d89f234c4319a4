using System;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// An error of a run the server keeps and reports (journal, e-mail, web task result): the
    /// message, exception, location and inner messages of an engine <see cref="Error"/>.
    /// </summary>
    [Serializable]
    public class MorphError
    {
        internal string message;
        internal Exception exception;
        internal Location location;
        internal string[] innerMessages;

        public MorphError(string message, Exception exception, Location location, string[] innerMessages)
        {
            this.message = message;
            this.exception = exception;
            this.location = location;
            this.innerMessages = innerMessages;
        }

        /// <summary>Takes the message, exception, location and inner messages of an engine error.</summary>
        public MorphError(Error error)
            : this(error.Message, error.Exception, error.Location, error.InnerMessages)
        {
        }

        public string Message => this.message;

        public Exception Exception => this.exception;

        public Location Location => this.location;

        public string[] InnerMessages => this.innerMessages;
    }

    /// <summary>
    /// An error about one parameter of a run, with where the parameter's value came from.
    /// </summary>
    [Serializable]
    public class MorphParameterError : MorphError
    {
        internal string parameterName;
        internal ParameterError.Source errorSource;

        public MorphParameterError(string message, Exception exception, Location location, string[] innerMessages, string parameterName, ParameterError.Source errorSource)
            : base(message, exception, location, innerMessages)
        {
            this.parameterName = parameterName;
            this.errorSource = errorSource;
        }

        public string ParameterName => this.parameterName;

        public ParameterError.Source ErrorSource => this.errorSource;
    }
}
