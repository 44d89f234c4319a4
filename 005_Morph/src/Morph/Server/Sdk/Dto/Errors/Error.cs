using System.Collections.Generic;

namespace Morph.Server.Sdk.Dto.Errors
{
    public class Error
    {
        /// <summary>The inner error code of a key or an item that exists already.</summary>
        public const string AlreadyExists = "AlreadyExists";

        public string code { get; set; }

        public string message { get; set; }

        public string target { get; set; }

        public List<Error> details { get; set; }

        public InnerError innererror { get; set; }
    }
}
