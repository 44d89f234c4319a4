namespace Morph.Server.Dto.V1.Commands
{
    /// <summary>
    /// DTO that contains meta information for the `Validate Tasks` request
    /// </summary>
    public class ValidateTasksRequestDto
    {
        /// <summary>
        /// Space name whose tasks should be validated
        /// </summary>
        public string SpaceName { get; set; }

        /// <summary>
        /// Project path whose tasks should be validated
        /// </summary>
        public string? ProjectPath { get; set;}
    }
}
