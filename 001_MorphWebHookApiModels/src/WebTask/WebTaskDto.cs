/*
 * WebTask definition: its web space, name, summary, state, visibility, parameter form, ETag and
 * public URL.
 */
namespace Morph.WebHook.ApiModels.WebTask
{
    public class WebTaskDto 
    {
        public string Id { get; set; }

        public string WebSpaceId { get; set; }

        public string Name { get; set; }

        public TextDto Summary { get; set; }

        public WebTaskState WebTaskState { get; set; }

        /// <summary>
        /// A flags role value, so User|Developer gives 3 and one task can target several roles.
        /// </summary>
        public WebSpaceUserRole Visibility { get; set; }

        public ParametersFormDto ParametersForm { get; set; }

        public string ETag { get; set; }

        public string PublicUrl { get; set; }
    }
}
