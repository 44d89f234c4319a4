namespace Morph.CSContracts
{
    public static partial class Constants
    {
        /// <summary>
        /// Accessor of the hidden strings: each member is a marker made from its own id alone ("_" + id); no text is decoded.
        /// </summary>
        public static class Oops
        {
            public const string _1471348759a471d26fb9535aa4b6b3 = "_1471348759a471d26fb9535aa4b6b3";
            public const string _1471456116ff47c31707684a87361ec = "_1471456116ff47c31707684a87361ec";
            public const string _14714818cdd180f98a85476c0e89757f = "_14714818cdd180f98a85476c0e89757f";
            public const string _14717487b7d14a69ed4ffd51df7d8f79 = "_14717487b7d14a69ed4ffd51df7d8f79";
            public const string _147189855b92214a31813336e11bcd4 = "_147189855b92214a31813336e11bcd4";
            public const string _14719034ba3e41bd236beae8f2dd79e8 = "_14719034ba3e41bd236beae8f2dd79e8";
            public const string _1471908098893426165f2d579360398 = "_1471908098893426165f2d579360398";
            public const string _14719140d4d44ba71e169340e51a99ce = "_14719140d4d44ba71e169340e51a99ce";
            public const string _147192079020d169b67c69725677c1ce = "_147192079020d169b67c69725677c1ce";
            public const string _14719279d062b0e7500de210b595e677 = "_14719279d062b0e7500de210b595e677";
            public const string _1471938387cd113e9b0006513e4ac1e7 = "_1471938387cd113e9b0006513e4ac1e7";
            public const string _147194174f8ec947f7fc80791df9b72b = "_147194174f8ec947f7fc80791df9b72b";
            public const string _14749222c679bac9c1a0edf67c198f17 = "_14749222c679bac9c1a0edf67c198f17";
            public const string _14749280ad23df984c54ec337a5b1cff = "_14749280ad23df984c54ec337a5b1cff";
            public const string _1476427903e1ea985276492f87f815e8 = "_1476427903e1ea985276492f87f815e8";
            public const string _1476976701f49397d24b337a291cb75 = "_1476976701f49397d24b337a291cb75";
            public const string _1478977697ff54e53299342eee471a76 = "_1478977697ff54e53299342eee471a76";
            public const string _14895238e54112ecb40c8f9c48bd8535 = "_14895238e54112ecb40c8f9c48bd8535";
            public const string _1489529752aa74b565307f74e44225c2 = "_1489529752aa74b565307f74e44225c2";
            public const string _14895312ab5e88ae37134e9ba49b4aca = "_14895312ab5e88ae37134e9ba49b4aca";
            public const string _14895839acf8445817033ff0592a1c33 = "_14895839acf8445817033ff0592a1c33";
            public const string _14895882093e6a6ada1fe2ee6a4b30b8 = "_14895882093e6a6ada1fe2ee6a4b30b8";
            public const string _14895964be0e2438168d13d1bde6362f = "_14895964be0e2438168d13d1bde6362f";
            public const string _14895985ba616079c36f13e64b639d34 = "_14895985ba616079c36f13e64b639d34";
            public const string _14896007f0f508422b4b31b06151df5b = "_14896007f0f508422b4b31b06151df5b";
            public const string _1489601990c946b89c08274075f18f54 = "_1489601990c946b89c08274075f18f54";
            public const string _14896090ed4d740a07116c6d56cc43cd = "_14896090ed4d740a07116c6d56cc43cd";
            public const string _1489609924c210432b96828e292379ab = "_1489609924c210432b96828e292379ab";
            public const string _14896111160606c9bc48e7efb46630ab = "_14896111160606c9bc48e7efb46630ab";
            public const string _1489613392053c06a47b24b3385861cf = "_1489613392053c06a47b24b3385861cf";
            public const string _1489614726bbc503fb4e8a4d46c09c44 = "_1489614726bbc503fb4e8a4d46c09c44";
            public const string _14896219f1bdfafed1968c64921ad49a = "_14896219f1bdfafed1968c64921ad49a";
            public const string _14896278f8f6400373adf125972de7de = "_14896278f8f6400373adf125972de7de";
            public const string _14896299efbd8385ac3574f6c80ed419 = "_14896299efbd8385ac3574f6c80ed419";
            public const string _14896321916e07924a1f511a73ce1274 = "_14896321916e07924a1f511a73ce1274";
            public const string _1489633891e560859983075a85686e35 = "_1489633891e560859983075a85686e35";
            public const string _14896349e9c9f2741e335df6740d99ef = "_14896349e9c9f2741e335df6740d99ef";
            public const string _14896386c87148f45a4221c69d4cf11c = "_14896386c87148f45a4221c69d4cf11c";
            public const string _1489643221428b07f416988868abf3d9 = "_1489643221428b07f416988868abf3d9";
            public const string _14896455d74ec6688702fdd6be25015d = "_14896455d74ec6688702fdd6be25015d";
            public const string _14896468684c033106b4f7665ec4d8ed = "_14896468684c033106b4f7665ec4d8ed";
            public const string _14896493667047c3e002a538ad44b87d = "_14896493667047c3e002a538ad44b87d";
            public const string _14896508cdf39095344ecfb6b765ec42 = "_14896508cdf39095344ecfb6b765ec42";
        }
    }
}
