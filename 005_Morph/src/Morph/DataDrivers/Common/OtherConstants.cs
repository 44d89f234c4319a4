namespace Morph.DataDrivers.Common
{
	/// <summary>
	/// Texts the database readers put into a cell for a value they cannot keep.
	/// </summary>
	public static class OtherConstants
	{
		/// <summary>
		/// The error a binary (byte array) database value becomes.
		/// </summary>
		public const string ByteArrayColumnTypeNotSupported = "Binary data is not supported";
	}
}
