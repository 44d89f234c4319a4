namespace Views
{
    // Text classes read under obfuscated names (rz, rn, rx) by the dataset box (DatasetControl) and
    // the date picker (DateTimePicker): no text stands for them, so each member is the marker made
    // from its key alone ("_" + key), as the other hidden strings; nothing is decoded.

    internal static class rz
    {
        public const string Dataset = "_Dataset";
        public const string Inbox = "_Inbox";
    }

    internal static class rn
    {
        public const string papXXlpo5otgCdF1o3WZzQ = "_papXXlpo5otgCdF1o3WZzQ";
        public const string tg66eSgmK1qsfZB4zkxT6hs = "_tg66eSgmK1qsfZB4zkxT6hs";
    }

    internal static class rx
    {
        public const string wxKCgBrGif = "_wxKCgBrGif";
        public const string EVc5c7SD570ZPpT4AEBIPOQmlyS = "_EVc5c7SD570ZPpT4AEBIPOQmlyS";
        public const string OosWbsqLTVA59nq1DLXM88Hku6CJd6m8 = "_OosWbsqLTVA59nq1DLXM88Hku6CJd6m8";
        public const string GyLQWWRUbcTXgNKwQE9nmA = "_GyLQWWRUbcTXgNKwQE9nmA";
        public const string P96qNw8WsJ5ZHE7ALRH_IBQr4ULG = "_P96qNw8WsJ5ZHE7ALRH_IBQr4ULG";
        public const string riFmT8_ejd = "_riFmT8_ejd";
    }
}
