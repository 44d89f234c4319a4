using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Commands
{
    /// <summary>
    /// DTO that contains the response of `Validate Tasks` command
    /// </summary>
    public class ValidateTasksResponseDto
    {
        /// <summary>
        /// Message result of executing the TasksValidateCommand
        /// </summary>
        public string Message { get; set; } = "";

        /// <summary>
        /// A list that contains Ids of the failed tasks(tasks missing a required parameter)
        /// </summary>
        public List<FailedTaskInfo>? FailedTasks { get; set; }

        /// <summary>
        /// Starts FailedTasks as an empty list so the server can add entries without a null check.
        /// The property stays nullable, so a caller or deserializer can still set it to null.
        /// </summary>
        public ValidateTasksResponseDto()
        {
            FailedTasks = new List<FailedTaskInfo>();
        }
    }

    /// <summary>
    /// One task that failed validation, with the parameters it lacks and links to reach it through
    /// the API and the web page.
    /// </summary>
    public class FailedTaskInfo
    {
        /// <summary>
        /// TaskId of the failed task
        /// </summary>
        public string? TaskId { get; set; }

        /// <summary>
        /// Description why is it failed
        /// </summary>
        public List<string>? MissingParameters { get; set; }

        /// <summary>
        /// API path of the task
        /// </summary>
        public string? TaskApiUrl { get; set; }

        /// <summary>
        /// Web page path of the task
        /// </summary>
        public string? TaskWebUrl { get; set; }

        public string? Message { get; set; } 

        public FailedTaskInfo()
        {
            // Starts empty so names can be added straight away; an empty list means no parameter
            // was reported missing.
            MissingParameters = new List<string>();
        }
    }
}
