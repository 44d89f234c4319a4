/// <summary>
/// Accessor of the hidden strings (one member per id, named after it): returns a marker made from the id alone
/// ("#" + id); no text is decoded.
/// </summary>
public static class EC
{
	public static string _14688767 => "#14688767";
	public static string _14688933 => "#14688933";
	public static string _14689154 => "#14689154";
	public static string _14689263 => "#14689263";
	public static string _14689332 => "#14689332";
	public static string _14689396 => "#14689396";
	public static string _14689546 => "#14689546";
	public static string _14689607 => "#14689607";
	public static string _14689632 => "#14689632";
	public static string _14689651 => "#14689651";
	public static string _14689696 => "#14689696";
	public static string _14689718 => "#14689718";
	public static string _14689767 => "#14689767";
	public static string _14689804 => "#14689804";
	public static string _14690142 => "#14690142";
	public static string _14694421 => "#14694421";
	public static string _14694481 => "#14694481";
	public static string _14694789 => "#14694789";
	public static string _14694845 => "#14694845";
	public static string _14694861 => "#14694861";
	public static string _14694898 => "#14694898";
	public static string _14694935 => "#14694935";
	public static string _14694956 => "#14694956";
	public static string _14694982 => "#14694982";
	public static string _14695088 => "#14695088";
	public static string _14695119 => "#14695119";
	public static string _14695146 => "#14695146";
	public static string _14749178 => "#14749178";
	public static string _14761382 => "#14761382";
	public static string _14761433 => "#14761433";
	public static string _14761655 => "#14761655";
	public static string _14762404 => "#14762404";
	public static string _14763074 => "#14763074";
	public static string _14763319 => "#14763319";
	public static string _14764031 => "#14764031";
	public static string _14767654 => "#14767654";
	public static string _14768336 => "#14768336";
}
