namespace Morph.Server.Dto.V1.WebAutomation.WebTasks 
{
	/// <summary>
	/// Determines what message will be printed on the Successful completion
	/// page from the Web Task (<see cref="WebTaskDto.SuccessMessage"/>).
	/// </summary>
	public enum WebTaskSuccessMessageTypeDto
	{
		/// <summary>
		/// Default. Use when the Web Task has nothing to display on the Success page
		/// and it was not designed to produce any deliverables to a Web User.
		/// </summary>
		NoMessage = 0,

        /// <summary>
        /// Deliver a predefined success message designated in the <see cref="WebTaskDto.SuccessMessage" /> property. Use when the Web Task is designed to store
        /// it results in a Session State folder, such as automatic emailing (see <see cref="WebTaskResultConfigurationDto"/>) or stored file.
        /// </summary>
		PredefinedSuccessMessage = 1,

		/// <summary>
		/// Use when the Web Task is designed to produce one or more deliverables to the Web User via Relayed Data transfer.
		/// </summary>
		LastStatusMessage = 2
	}
}
