/*
 * Holds the SFTP port and the obsolete-algorithms flag as read-only values, built either directly
 * or from an SftpServerConfiguration whose Port and AllowObsoleteAlgorithms pass through the
 * second constructor.
 */
namespace Morph.Server.BusinessLogic.Model.SftpServer
{
	using Morph.Server.FSLogic.Models.ServerSettings;

	/// <summary>
	/// Domain (aka Business/ViewModel) model for SFTP server settings.
	/// </summary>
	public class SftpServerSettings
	{
		public int SftpPort { get; }
		public bool AllowObsoleteAlgorithms { get; }

		public SftpServerSettings(SftpServerConfiguration sftpServerConfiguration) : this(
			sftpPort: sftpServerConfiguration.Port,
			allowObsoleteAlgorithms: sftpServerConfiguration.AllowObsoleteAlgorithms)
		{
		}

		public SftpServerSettings(
			int sftpPort,
			bool allowObsoleteAlgorithms)
		{
			SftpPort = sftpPort;
			AllowObsoleteAlgorithms = allowObsoleteAlgorithms;
		}
	}
}
