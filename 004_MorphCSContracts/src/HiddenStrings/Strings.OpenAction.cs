namespace Morph.CSContracts
{
    /// <summary>
    /// Hidden strings the desktop's add-action panel (OpenActionControl) reads under obfuscated names: each is the
    /// marker "_" + name; no text is decoded.
    /// </summary>
    public static partial class Strings
    {
        public const string dje_zMQ2_zSearchingBe0zbe2zSharedCatalogEl = "_dje_zMQ2_zSearchingBe0zbe2zSharedCatalogEl";
        public const string dje_zMQ2_zSearchingBe0zbe2zMyCatalogElement = "_dje_zMQ2_zSearchingBe0zbe2zMyCatalogElement";
        public const string dje_zMQ2_zProblemWhileLo39s3fzbe1zask5zSh = "_dje_zMQ2_zProblemWhileLo39s3fzbe1zask5zSh";
        public const string dje_zMQ2_zProblemWhileOp3m23zinAssetMayR = "_dje_zMQ2_zProblemWhileOp3m23zinAssetMayR";
        public const string dje_zMQ2_zProblemWhileSe6tzbusinessWorkfl7m2 = "_dje_zMQ2_zProblemWhileSe6tzbusinessWorkfl7m2";
    }
}
