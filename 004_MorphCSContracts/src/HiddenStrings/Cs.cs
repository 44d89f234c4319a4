/// <summary>
/// Accessor of the hidden strings: each member is a marker made from its own id alone ("#" + id); no text is decoded.
/// </summary>
public static class Cs
{
	public const string g1 = "#g1";
	public const string g10 = "#g10";
	public const string g10173 = "#g10173";
	public const string g10177 = "#g10177";
	public const string g11 = "#g11";
	public const string g12 = "#g12";
	public const string g13 = "#g13";
	public const string g14 = "#g14";
	public const string g15 = "#g15";
	public const string g17 = "#g17";
	public const string g18 = "#g18";
	public const string g19 = "#g19";
	public const string g1Au = "#g1Au";
	public const string g2 = "#g2";
	public const string g20 = "#g20";
	public const string g21 = "#g21";
	public const string g21649 = "#g21649";
	public const string g21651 = "#g21651";
	public const string g21652 = "#g21652";
	public const string g21655 = "#g21655";
	public const string g21656 = "#g21656";
	public const string g21659 = "#g21659";
	public const string g21660 = "#g21660";
	public const string g21704 = "#g21704";
	public const string g22 = "#g22";
	public const string g23 = "#g23";
	public const string g24 = "#g24";
	public const string g25 = "#g25";
	public const string g26 = "#g26";
	public const string g27 = "#g27";
	public const string g28 = "#g28";
	public const string g29 = "#g29";
	public const string g3 = "#g3";
	public const string g30 = "#g30";
	public const string g31 = "#g31";
	public const string g32 = "#g32";
	public const string g33 = "#g33";
	public const string g4 = "#g4";
	public const string g5 = "#g5";
	public const string g6 = "#g6";
	public const string g6m_ = "#g6m_";
	public const string g7 = "#g7";
	public const string g8 = "#g8";
	public const string g9 = "#g9";
}
