/// <summary>
/// The accessors of the hidden strings that the desktop calls (<c>ResolveString</c> among them; the decryptor in ResourceStrings.cs stays out of the build): each returns a marker
/// made from the id alone ("_" + id); no text is decoded.
/// </summary>
internal static partial class ResourceStrings
{
	internal static string ResolveString(int id) => "_" + id;

	internal static string Get(int id) => "_" + id;

	internal static string GetString(int id) => "_" + id;

	internal static string Lookup(int id) => "_" + id;

	internal static string aau(int id) => "_" + id;

	internal static string ade(int id) => "_" + id;

	internal static string aqa(int id) => "_" + id;

	internal static string auk(int id) => "_" + id;

	internal static string bcp(int id) => "_" + id;

	internal static string ewf(int id) => "_" + id;

	internal static string fsk(int id) => "_" + id;

	internal static string hfd(int id) => "_" + id;

	internal static string hzz(int id) => "_" + id;
}
