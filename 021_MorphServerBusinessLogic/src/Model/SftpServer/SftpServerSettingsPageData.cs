/*
 * Groups what the SFTP Listener settings page shows: the server state, its settings, the public
 * host-key metadata and the array of enabled spaces.
 */
namespace Morph.Server.BusinessLogic.Model.SftpServer
{
	using System;
	using Morph.Server.FSLogic.Models;

	/// <summary>
	/// Composite business model - page model for SFTP Listener settings page.
	/// </summary>
	public class SftpServerSettingsPageData
	{
		public SftpServerState State { get; set; }
		public SftpServerSettings Settings { get; set; }
		public SftpServerHostKeyMetadata HostKeyData { get; set; }
		public IServerSpace[] EnabledSpaces { get; set; }

		public SftpServerSettingsPageData(
			SftpServerState state,
			SftpServerSettings settings,
			SftpServerHostKeyMetadata hostKeyData,
			IServerSpace[] enabledSpaces)
		{
			// State, settings and the spaces array are required, while HostKeyData alone is
			// accepted as null, so readers of this page model must check it before use.
			if (state == null)
				throw new ArgumentNullException("state");
			if (settings == null)
				throw new ArgumentNullException("settings");
			if (enabledSpaces == null)
				throw new ArgumentNullException("enabledSpaces");

			State = state;
			Settings = settings;
			HostKeyData = hostKeyData;
			EnabledSpaces = enabledSpaces;
		}
	}
}
