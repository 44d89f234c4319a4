namespace Morph.Server.Sdk.Dto.Errors
{
    public class InnerError
    {
        public string code { get; set; }
    }
}
