namespace Morph.Server.BusinessLogic.Model
{
    public class HttpContextKeyName
    {
        /// <summary>
        /// Name of the key as it appears in context dictionary. See <see cref="InitiatorContext"/>
        /// </summary>
        public const string InitiatorContext = nameof(InitiatorContext);
    }
}
