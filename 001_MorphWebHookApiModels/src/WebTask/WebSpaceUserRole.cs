using System;

namespace Morph.WebHook.ApiModels.WebTask
{
    /// <summary>
    /// A user or task may combine roles, for example User | Developer = 3.
    /// </summary>
    [Flags]
    public enum WebSpaceUserRole
    {
        None = 0,
        /// <summary>
        /// Regular user role, can participate in Web Space with any WebTask with this role associated. 
        /// </summary>
        User = 1,
        
        /// <summary>
        /// Developer, in addition to user it can access non-Public WebTasks.
        /// </summary>
        Developer = 2,
        
        /// <summary>
        /// These users have limited functionality. They can only see and execute WebTasks that were shared with them.
        /// They can see WebTask's results but can never see other's people's names since they are all anonymized as "Principal" and "Scholar".
        /// </summary>
        GuestUser = 4
    }
}
