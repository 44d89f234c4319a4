/// <summary>
/// Accessor of the hidden strings (the web request driver's table, one member per name): each member is a marker
/// made from its own name alone ("_" + name); no text is decoded.
/// </summary>
public static class TLDR
{
	public const string AWSAccessKeyIdOrSecretKey_Invalid_0001 = "_AWSAccessKeyIdOrSecretKey_Invalid_0001";
	public const string AWSProfileNameOrAccessKeyAndSecretKey0003 = "_AWSProfileNameOrAccessKeyAndSecretKey0003";
	public const string AddWebRequestAction_Argument_ValueIsNotDefined = "_AddWebRequestAction_Argument_ValueIsNotDefined";
	public const string Create_Second_example_channel0002F = "_Create_Second_example_channel0002F";
	public const string Create_channel0_002 = "_Create_channel0_002";
	public const string Create_channel0_003 = "_Create_channel0_003";
	public const string Create_channel0_004 = "_Create_channel0_004";
	public const string Create_channel0_005 = "_Create_channel0_005";
	public const string Create_parcont_channel0_001 = "_Create_parcont_channel0_001";
	public const string Project_MSServer = "_Project_MSServer";
}
