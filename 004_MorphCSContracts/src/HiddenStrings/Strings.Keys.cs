namespace Morph.CSContracts
{
    /// <summary>
    /// Hidden strings read as Strings.Key_&lt;id&gt;: each is the marker made from its id alone ("#" + id); no text is decoded.
    /// </summary>
    public static partial class Strings
    {
        public const string Key_96247012 = "#96247012";
        public const string Key_96262962 = "#96262962";
        public const string Key_96266016 = "#96266016";
        public const string Key_96266636 = "#96266636";
        public const string Key_96268381 = "#96268381";
        public const string Key_96268837 = "#96268837";
        public const string Key_96270440 = "#96270440";
        public const string Key_96271406 = "#96271406";
        public const string Key_96275959 = "#96275959";
        public const string Key_96289960 = "#96289960";
        public const string Key_96301146 = "#96301146";
        public const string Key_96302801 = "#96302801";
        public const string Key_96308615 = "#96308615";
        public const string Key_96308640 = "#96308640";
        public const string Key_96317614 = "#96317614";
        public const string Key_96322237 = "#96322237";
        public const string Key_96337219 = "#96337219";
        public const string Key_96482691 = "#96482691";
        public const string Key_96482699 = "#96482699";
        public const string Key_96491163 = "#96491163";
        public const string Key_96496303 = "#96496303";
        public const string Key_96530916 = "#96530916";
        public const string Key_96533337 = "#96533337";
        public const string Key_96534344 = "#96534344";
        public const string Key_96534404 = "#96534404";
        public const string Key_96534458 = "#96534458";
        public const string Key_96534471 = "#96534471";
        public const string Key_96534504 = "#96534504";
        public const string Key_96534530 = "#96534530";
        public const string Key_96534566 = "#96534566";
        public const string Key_96534582 = "#96534582";
        public const string Key_96534604 = "#96534604";
        public const string Key_96534626 = "#96534626";
        public const string Key_96534647 = "#96534647";
        public const string Key_96535350 = "#96535350";
        public const string Key_96535380 = "#96535380";
        public const string Key_96535382 = "#96535382";
        public const string Key_96535417 = "#96535417";
        public const string Key_96535442 = "#96535442";
        public const string Key_96536480 = "#96536480";
        public const string Key_96536816 = "#96536816";
        public const string Key_96537026 = "#96537026";
        public const string Key_96537252 = "#96537252";
        public const string Key_96537261 = "#96537261";
        public const string Key_96537262 = "#96537262";
        public const string Key_96537263 = "#96537263";
        public const string Key_96538429 = "#96538429";
        public const string Key_96538469 = "#96538469";
        public const string Key_96538549 = "#96538549";
        public const string Key_96538556 = "#96538556";
        public const string Key_96538570 = "#96538570";
    }
}
