namespace Morph
{
    /// <summary>
    /// The product's addresses the desktop's about and purchase pages link to: the terms and conditions an order is
    /// placed under are the product's licence terms (018 Consts.EulaUrl).
    /// </summary>
    internal static class AboutMorphHelper
    {
        public const string TERMS_AND_CONDITIONS_URL = Morph.WebHook.Client.Consts.EulaUrl;
    }
}
