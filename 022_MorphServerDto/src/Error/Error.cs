namespace Morph.Server.Dto.Error
{
    /// <summary>
    /// The <c>error</c> object of an error response: a top code, a readable message and an optional inner error.
    /// </summary>
    public class Error
    {
        public string code { get; set; }
        public string message { get; set; }
        public InnerError innererror { get; set; }
    }
}
