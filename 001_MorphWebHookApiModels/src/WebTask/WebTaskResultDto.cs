namespace Morph.WebHook.ApiModels.WebTask
{
    /// <summary>
    /// Result shown to the user when the execution ends.
    /// </summary>
    public class WebTaskResultDto
    {
        /// <summary>
        /// Could be a link, in that case client should be able to understand it
        /// </summary>
        public string Message { get; set; }
    }
}
