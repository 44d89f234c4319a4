namespace Morph.Server.Dto.V1.Admin.WebHookGateway
{
    /// <summary>
    /// This DTO represents the scheduler task currently bound (or not bound) to the 
    /// webhook endpoint
    /// </summary>
    public sealed class BoundTaskDto
    {
        /// <summary>
        /// Space name. This is used to calculate the fully qualified tasks path
        /// </summary>
        public string SpaceName { get; set; }

        /// <summary>
        /// Task ID
        /// </summary>
        public System.Guid TaskId { get; set; }

        /// <summary>
        /// Task name
        /// </summary>
        public string TaskName { get; set; }

        /// <summary>
        /// Task notes
        /// </summary>
        public string TaskNote { get; set; }

        /// <summary>
        /// Space level error(s). 
        /// </summary>
        /// <example>
        /// Possible errors:
        /// - `Space Not Found`
        /// - `Task Has Not Been Found`
        /// - `Expecting Single Bound Task Found 2`
        /// - `Space Does Not Have Compiled Projects`
        /// - `Space Does Not Have Scheduler Task Triggers`
        /// - `Space Does Not Have Tasks`
        /// </example>
        public string[] SpaceErrors {  get; set; } = System.Array.Empty<string>();
        
        /// <summary>
        /// Task level error(s). 
        /// </summary>
        /// <example>
        /// Possible errors:
        /// - `This scheduler task definition's update is prevented by a project that is under edit in another space`
        /// </example>
        public string[] TaskErrors { get; set; } = System.Array.Empty<string>();
    }
}
