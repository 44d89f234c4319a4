using Microsoft.FSharp.Core;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    /// <summary>
    /// Points a run session at the input data stream stored under a token, with the stream's
    /// encoding and the parameter it is bound to, when given.
    /// </summary>
    public sealed class InputDataStreamLink
    {
        public InputDataStreamLink(string inputDataStreamToken, FSharpOption<string> encoding, FSharpOption<string> bindToParameter)
        {
            InputDataStreamToken = inputDataStreamToken;
            Encoding = encoding;
            BindToParameter = bindToParameter;
        }

        public string InputDataStreamToken { get; }

        public FSharpOption<string> Encoding { get; }

        public FSharpOption<string> BindToParameter { get; }
    }
}
