/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("#" + id); no text is decoded.
/// </summary>
public static class dw
{
	public static string alr(int id) => "#" + id;

	public static string alp(int id) => "#" + id;

	public static string _185 => "#185";

	public static string _186 => "#186";

	public static string _187 => "#187";

	public static string _188 => "#188";

	public static string _189 => "#189";

	public static string _190 => "#190";

	public static string _114 => "#114";

	public static string _149 => "#149";

	public static string _150 => "#150";

	public static string _174 => "#174";

	public static string _175 => "#175";

	public static string _193 => "#193";

	public static string _194 => "#194";

	public static string _195 => "#195";

	public static string _196 => "#196";

	public static string _197 => "#197";

	public static string _198 => "#198";

	public static string _199 => "#199";

	public static string _201 => "#201";

	public static string _202 => "#202";

	public static string _203 => "#203";

	public static string _204 => "#204";

	public static string _205 => "#205";

	public static string _206 => "#206";

	public static string _207 => "#207";

	public static string _208 => "#208";

	public static string _209 => "#209";

	public static string _210 => "#210";

	public static string _211 => "#211";

	public static string _212 => "#212";

	public static string _213 => "#213";

	public static string _214 => "#214";
}
