using System;
using System.Linq;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// Messages of a gateway that could not be reached (an F# record).
    /// </summary>
    [Serializable]
    public sealed class GatewayUnreachableError
    {
        public GatewayUnreachableError(string[] errorMessages)
        {
            this.ErrorMessages = errorMessages ?? Array.Empty<string>();
        }

        public string[] ErrorMessages { get; }

        /// <summary>The first message, or an empty text when there is none.</summary>
        public string FirstErrorMessage => this.ErrorMessages.FirstOrDefault() ?? string.Empty;
    }

    /// <summary>
    /// Messages of a gateway request that failed (an F# record).
    /// </summary>
    [Serializable]
    public sealed class GatewayGenericSyncError
    {
        public GatewayGenericSyncError(string[] errorMessages)
        {
            this.ErrorMessages = errorMessages ?? Array.Empty<string>();
        }

        public string[] ErrorMessages { get; }

        /// <summary>The first message, or an empty text when there is none.</summary>
        public string FirstErrorMessage => this.ErrorMessages.FirstOrDefault() ?? string.Empty;
    }

    /// <summary>
    /// Why a call to the webhook gateway that syncs web spaces and web tasks failed (an F# union): the gateway was
    /// unreachable, the request failed, the item was not found, or the gateway refused the data (its first message
    /// and every validation error).
    /// </summary>
    [Serializable]
    public abstract class GatewayWebSyncError
    {
        public static class Tags
        {
            public const int Unreachable = 0;
            public const int GenericError = 1;
            public const int NotFound = 2;
            public const int Validation = 3;
        }

        private GatewayWebSyncError()
        {
        }

        public abstract int Tag { get; }

        public static GatewayWebSyncError NewUnreachable(GatewayUnreachableError item) => new Unreachable(item);
        public static GatewayWebSyncError NewGenericError(GatewayGenericSyncError item) => new GenericError(item);
        public static GatewayWebSyncError NewNotFound(GatewayGenericSyncError item) => new NotFound(item);
        public static GatewayWebSyncError NewValidation(string message, GatewaySyncValidationErrorBase[] errors) => new Validation(message, errors);

        public bool IsUnreachable => this.Tag == Tags.Unreachable;
        public bool IsGenericError => this.Tag == Tags.GenericError;
        public bool IsNotFound => this.Tag == Tags.NotFound;
        public bool IsValidation => this.Tag == Tags.Validation;

        /// <summary>
        /// The error as one text: the first message of the gateway, or the validation's message.
        /// </summary>
        public string AsMessage() => this switch
        {
            Unreachable u => u.Item.FirstErrorMessage,
            GenericError g => g.Item.FirstErrorMessage,
            NotFound n => n.Item.FirstErrorMessage,
            Validation v => v.message,
            _ => string.Empty
        };

        [Serializable]
        public sealed class Unreachable : GatewayWebSyncError
        {
            internal readonly GatewayUnreachableError item;
            internal Unreachable(GatewayUnreachableError item) { this.item = item; }
            public override int Tag => Tags.Unreachable;
            public GatewayUnreachableError Item => this.item;
        }

        [Serializable]
        public sealed class GenericError : GatewayWebSyncError
        {
            internal readonly GatewayGenericSyncError item;
            internal GenericError(GatewayGenericSyncError item) { this.item = item; }
            public override int Tag => Tags.GenericError;
            public GatewayGenericSyncError Item => this.item;
        }

        [Serializable]
        public sealed class NotFound : GatewayWebSyncError
        {
            internal readonly GatewayGenericSyncError item;
            internal NotFound(GatewayGenericSyncError item) { this.item = item; }
            public override int Tag => Tags.NotFound;
            public GatewayGenericSyncError Item => this.item;
        }

        [Serializable]
        public sealed class Validation : GatewayWebSyncError
        {
            internal readonly string _message;
            internal readonly GatewaySyncValidationErrorBase[] _errors;
            internal Validation(string message, GatewaySyncValidationErrorBase[] errors) { this._message = message; this._errors = errors; }
            public override int Tag => Tags.Validation;
            public string message => this._message;
            public GatewaySyncValidationErrorBase[] errors => this._errors;
        }
    }
}
