/// <summary>
/// Accessor of the hidden strings: each member is a marker made from its own id alone ("_" + id); no text is decoded.
/// </summary>
public static class Cs
{
	public const string g1 = "_g1";
	public const string g10 = "_g10";
	public const string g10173 = "_g10173";
	public const string g10177 = "_g10177";
	public const string g11 = "_g11";
	public const string g12 = "_g12";
	public const string g13 = "_g13";
	public const string g14 = "_g14";
	public const string g15 = "_g15";
	public const string g17 = "_g17";
	public const string g18 = "_g18";
	public const string g19 = "_g19";
	public const string g1Au = "_g1Au";
	public const string g2 = "_g2";
	public const string g20 = "_g20";
	public const string g21 = "_g21";
	public const string g21649 = "_g21649";
	public const string g21651 = "_g21651";
	public const string g21652 = "_g21652";
	public const string g21655 = "_g21655";
	public const string g21656 = "_g21656";
	public const string g21659 = "_g21659";
	public const string g21660 = "_g21660";
	public const string g21704 = "_g21704";
	public const string g22 = "_g22";
	public const string g23 = "_g23";
	public const string g24 = "_g24";
	public const string g25 = "_g25";
	public const string g26 = "_g26";
	public const string g27 = "_g27";
	public const string g28 = "_g28";
	public const string g29 = "_g29";
	public const string g3 = "_g3";
	public const string g30 = "_g30";
	public const string g31 = "_g31";
	public const string g32 = "_g32";
	public const string g33 = "_g33";
	public const string g4 = "_g4";
	public const string g5 = "_g5";
	public const string g6 = "_g6";
	public const string g6m_ = "_g6m_";
	public const string g7 = "_g7";
	public const string g8 = "_g8";
	public const string g9 = "_g9";
	public const string LookupSelectedColumnName = "_LookupSelectedColumnName";
	public const string LookupTableDependsOnArrivingEarlier = "_LookupTableDependsOnArrivingEarlier";
	public const string SelectedTable = "_SelectedTable";
	public const string TableNotCalculated = "_TableNotCalculated";
}
