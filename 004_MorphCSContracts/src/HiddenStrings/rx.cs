/// <summary>
/// Hidden strings read as rx.&lt;key&gt;: each is the marker made from its key alone ("_" + key); no text is decoded.
/// </summary>
public static class rx
{
	public const string EVc5c7SD570ZPpT4AEBIPOQmlyS = "_EVc5c7SD570ZPpT4AEBIPOQmlyS";

	public const string GyLQWWRUbcTXgNKwQE9nmA = "_GyLQWWRUbcTXgNKwQE9nmA";

	public const string OosWbsqLTVA59nq1DLXM88Hku6CJd6m8 = "_OosWbsqLTVA59nq1DLXM88Hku6CJd6m8";

	public const string P96qNw8WsJ5ZHE7ALRH_IBQr4ULG = "_P96qNw8WsJ5ZHE7ALRH_IBQr4ULG";

	public const string riFmT8_ejd = "_riFmT8_ejd";

	public const string wxKCgBrGif = "_wxKCgBrGif";
}
