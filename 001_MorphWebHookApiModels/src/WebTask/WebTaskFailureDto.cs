/*
 * Failure details as a list of error descriptions; the params constructor wraps each string, so
 * ("a", "b") gives two FailError entries.
 */
using System.Linq;

namespace Morph.WebHook.ApiModels.WebTask
{
    public class WebTaskFailureDto
    {
        public WebTaskFailureDto()
        {
            
        }
        public WebTaskFailureDto(params string[] errors)
        {
            Errors = errors.Select(x => new FailError(){Description = x}).ToArray();
        }

        public FailError[] Errors { get; set; }
    }

    public class FailError
    {
        public string Description { get; set; }
    }
}
