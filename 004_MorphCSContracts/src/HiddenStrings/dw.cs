/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("_" + id); no text is decoded.
/// </summary>
public static class dw
{
	public static string alr(int id) => "_" + id;

	public static string alp(int id) => "_" + id;

	public static string _185 => "_185";

	public static string _186 => "_186";

	public static string _187 => "_187";

	public static string _188 => "_188";

	public static string _189 => "_189";

	public static string _190 => "_190";

	public static string _114 => "_114";

	public static string _149 => "_149";

	public static string _150 => "_150";

	public static string _174 => "_174";

	public static string _175 => "_175";

	public static string _193 => "_193";

	public static string _194 => "_194";

	public static string _195 => "_195";

	public static string _196 => "_196";

	public static string _197 => "_197";

	public static string _198 => "_198";

	public static string _199 => "_199";

	public static string _201 => "_201";

	public static string _202 => "_202";

	public static string _203 => "_203";

	public static string _204 => "_204";

	public static string _205 => "_205";

	public static string _206 => "_206";

	public static string _207 => "_207";

	public static string _208 => "_208";

	public static string _209 => "_209";

	public static string _210 => "_210";

	public static string _211 => "_211";

	public static string _212 => "_212";

	public static string _213 => "_213";

	public static string _214 => "_214";
}
