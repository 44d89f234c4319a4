using System;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// What the keystore read for one gateway key pair (an F# union): the key pair, or the error that kept it from
    /// being read.
    /// </summary>
    [Serializable]
    public abstract class GatewayKeyPairContainerContent
    {
        public static class Tags
        {
            public const int KeyPair = 0;
            public const int Error = 1;
        }

        private GatewayKeyPairContainerContent()
        {
        }

        public abstract int Tag { get; }

        public static GatewayKeyPairContainerContent NewKeyPair(WebhookGatewayKeyPair keyPair) => new KeyPair(keyPair);

        public static GatewayKeyPairContainerContent NewError(Exception ex) => new Error(ex);

        public bool IsKeyPair => this.Tag == Tags.KeyPair;

        public bool IsError => this.Tag == Tags.Error;

        [Serializable]
        public sealed class KeyPair : GatewayKeyPairContainerContent
        {
            internal readonly WebhookGatewayKeyPair _keyPair;
            internal KeyPair(WebhookGatewayKeyPair keyPair) { this._keyPair = keyPair; }
            public override int Tag => Tags.KeyPair;
            public WebhookGatewayKeyPair keyPair => this._keyPair;
        }

        [Serializable]
        public sealed class Error : GatewayKeyPairContainerContent
        {
            internal readonly Exception _ex;
            internal Error(Exception ex) { this._ex = ex; }
            public override int Tag => Tags.Error;
            public Exception ex => this._ex;
        }
    }
}
