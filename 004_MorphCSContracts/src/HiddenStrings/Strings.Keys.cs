namespace Morph.CSContracts
{
    /// <summary>
    /// Hidden strings read as Strings.Key_&lt;id&gt;: each is the marker made from its id alone ("_" + id); no text is decoded.
    /// </summary>
    public static partial class Strings
    {
        public const string Key_96247012 = "_96247012";
        public const string Key_96262962 = "_96262962";
        public const string Key_96266016 = "_96266016";
        public const string Key_96266636 = "_96266636";
        public const string Key_96268381 = "_96268381";
        public const string Key_96268837 = "_96268837";
        public const string Key_96270440 = "_96270440";
        public const string Key_96271406 = "_96271406";
        public const string Key_96275959 = "_96275959";
        public const string Key_96289960 = "_96289960";
        public const string Key_96301146 = "_96301146";
        public const string Key_96302801 = "_96302801";
        public const string Key_96308615 = "_96308615";
        public const string Key_96308640 = "_96308640";
        public const string Key_96317614 = "_96317614";
        public const string Key_96322237 = "_96322237";
        public const string Key_96337219 = "_96337219";
        public const string Key_96482691 = "_96482691";
        public const string Key_96482699 = "_96482699";
        public const string Key_96491163 = "_96491163";
        public const string Key_96496303 = "_96496303";
        public const string Key_96530916 = "_96530916";
        public const string Key_96533337 = "_96533337";
        public const string Key_96534344 = "_96534344";
        public const string Key_96534404 = "_96534404";
        public const string Key_96534458 = "_96534458";
        public const string Key_96534471 = "_96534471";
        public const string Key_96534504 = "_96534504";
        public const string Key_96534530 = "_96534530";
        public const string Key_96534566 = "_96534566";
        public const string Key_96534582 = "_96534582";
        public const string Key_96534604 = "_96534604";
        public const string Key_96534626 = "_96534626";
        public const string Key_96534647 = "_96534647";
        public const string Key_96535350 = "_96535350";
        public const string Key_96535380 = "_96535380";
        public const string Key_96535382 = "_96535382";
        public const string Key_96535417 = "_96535417";
        public const string Key_96535442 = "_96535442";
        public const string Key_96536480 = "_96536480";
        public const string Key_96536816 = "_96536816";
        public const string Key_96537026 = "_96537026";
        public const string Key_96537252 = "_96537252";
        public const string Key_96537261 = "_96537261";
        public const string Key_96537262 = "_96537262";
        public const string Key_96537263 = "_96537263";
        public const string Key_96538429 = "_96538429";
        public const string Key_96538469 = "_96538469";
        public const string Key_96538549 = "_96538549";
        public const string Key_96538556 = "_96538556";
        public const string Key_96538570 = "_96538570";
    }
}
