namespace Morph.Server.Dto.V1.WebAutomation.Environment
{

	/// <summary>
	/// Defines user permission in a Web Automation Environment.
	/// </summary>
	public enum WebAutomationPermissionDto
	{
		/// <summary>
		/// Allows User to change Environment Users.
		/// </summary>
		ManageExternalUsers = 0,

        /// <summary>
        /// Allows User to view Web Tasks.
        /// </summary>
        WebTasksView = 1,
        
        /// <summary>
        /// Allows User to add Web Tasks.
        /// </summary>
        WebTaskAdd = 2,

        /// <summary>
        /// Allows User to edit Web Tasks.
        /// </summary>
        WebTaskEdit = 3,

        /// <summary>
        /// Allows User to delete Web Tasks.
        /// </summary>
        WebTaskDelete = 4,
        
        /// <summary>
        /// Allows to synchronize Web Tasks.
        /// </summary>
        WebTasksSync = 5,
        
        /// <summary>
        /// Allows user to remove orphan web tasks.
        /// </summary>
        OrphanWebTaskRemove = 6,

        /// <summary>
        /// Allows User to view the dynamic models of the Space.
        /// </summary>
        AllowViewSpaceDynamicModels = 7,

        /// <summary>
        /// Allows User to view a Web Task.
        /// </summary>
        AllowViewTask = 8,

        /// <summary>
        /// Allows User to view a public Web Task.
        /// </summary>
        AllowViewPublicTask = 9,

        /// <summary>
        /// Allows User to edit a Web Task.
        /// </summary>
        AllowEditTask = 10,

        /// <summary>
        /// Allows User to edit a public Web Task.
        /// </summary>
        AllowEditPublicTask = 11,

        /// <summary>
        /// Allows User to view the control of a Web Task.
        /// </summary>
        AllowViewCtl = 12,

        /// <summary>
        /// Allows User to view the page of a public Web Task.
        /// </summary>
        AllowViewPublicTaskPage = 13,
	}

}
