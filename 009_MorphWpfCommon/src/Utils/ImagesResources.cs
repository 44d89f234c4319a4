namespace Morph.Wpf.Common.Utils
{
    /// <summary>
    /// Names of the desktop's images, as the resource loader takes them (ResourceLoader.GetImage): the errors
    /// dialog's warning bullet.
    /// </summary>
    internal static class ImagesResources
    {
        public const string WarningBullet = "WarningBullet";
    }
}
