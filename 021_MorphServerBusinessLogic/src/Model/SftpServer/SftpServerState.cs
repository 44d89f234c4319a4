namespace Morph.Server.BusinessLogic.Model.SftpServer
{
	/// <summary>
	/// Domain model for state of SFTP Server.
	/// </summary>
	public class SftpServerState
	{
		/// <summary>
		/// The flags are independent and nothing here keeps them consistent.
		/// </summary>
		public bool IsEnabled { get; set; }
		public bool IsError { get; set; }
		public string StatusMessage { get; set; }
	}
}
