using System;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks
{

	/// <summary>
	/// Defines flag values to enumerate various WebTask segments to be included
	/// in the response for GET requests on WebTasks, WebTasksDetails, WebTasks/{id}, WebTasksDetails/{id} API endpoints.
	/// </summary>
	[Flags]
    public enum WebTaskDataSegment
    {
	    /// <summary>
	    /// No data segment information is requested.
	    /// </summary>
	    None = 0b0000_0000,
		
		/// <summary>
		/// Web Task public URL.
		/// </summary>
	    PublicUrl = 0b0000_0001,

		/// <summary>
		/// Web Task description (texts displayed on Web Task pages).
		/// </summary>
		Description = 0b0000_0010,

	    /// <summary>
	    /// Information about the underlying project.
	    /// </summary>
	    Project = 0b0000_0100,

		/// <summary>
		/// Web Task parameter binding.
		/// </summary>
		Parameters = 0b0000_1000,
		
		/// <summary>
		/// Web Task result configuration.
		/// </summary>
		ResultConfiguration = 0b0001_0000,

		/// <summary>
		/// Web Task synchronization status.
		/// </summary>
		SyncStatus = 0b0010_0000,

		/// <summary>
		/// Web Task performance metrics.
		/// </summary>
		Metrics = 0b0100_0000,

		/// <summary>
		/// Web Task project sharing.
		/// </summary>
		ProjectSharing = 0b1000_0000,
		
		/// <summary>
		/// All available information.
		/// </summary>
		All = 0b1111_1111
	}

}
