/// <summary>
/// Accessor of the hidden strings (one member per id, named after it): returns a marker made from the id alone
/// ("_" + id); no text is decoded.
/// </summary>
public static class EC
{
	public static string _14688767 => "_14688767";
	public static string _14688933 => "_14688933";
	public static string _14689154 => "_14689154";
	public static string _14689263 => "_14689263";
	public static string _14689332 => "_14689332";
	public static string _14689396 => "_14689396";
	public static string _14689546 => "_14689546";
	public static string _14689607 => "_14689607";
	public static string _14689632 => "_14689632";
	public static string _14689651 => "_14689651";
	public static string _14689696 => "_14689696";
	public static string _14689718 => "_14689718";
	public static string _14689767 => "_14689767";
	public static string _14689804 => "_14689804";
	public static string _14690142 => "_14690142";
	public static string _14694421 => "_14694421";
	public static string _14694481 => "_14694481";
	public static string _14694789 => "_14694789";
	public static string _14694845 => "_14694845";
	public static string _14694861 => "_14694861";
	public static string _14694898 => "_14694898";
	public static string _14694935 => "_14694935";
	public static string _14694956 => "_14694956";
	public static string _14694982 => "_14694982";
	public static string _14695088 => "_14695088";
	public static string _14695119 => "_14695119";
	public static string _14695146 => "_14695146";
	public static string _14749178 => "_14749178";
	public static string _14761382 => "_14761382";
	public static string _14761433 => "_14761433";
	public static string _14761655 => "_14761655";
	public static string _14762404 => "_14762404";
	public static string _14763074 => "_14763074";
	public static string _14763319 => "_14763319";
	public static string _14764031 => "_14764031";
	public static string _14767654 => "_14767654";
	public static string _14768336 => "_14768336";
}
