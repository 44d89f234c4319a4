namespace Morph.Server.Dto.Error
{
    /// <summary>
    /// The detail of an error response (<c>error.innererror</c>); subclasses set the code and add their own fields.
    /// </summary>
    public class InnerError
    {
        public string code { get; set; }
    }
}
