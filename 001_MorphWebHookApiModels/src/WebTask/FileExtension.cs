/*
 * Pairs a title with an extensions string, both publicly settable after construction.
 */
namespace Morph.WebHook.ApiModels.WebTask
{
    public class FileExtension
    {
        /// <summary>
        /// Leaves Title and Extensions null until assigned.
        /// </summary>
        public FileExtension()
        {

        }
        public FileExtension(string extensions,string title)
        {
            this.Extensions = extensions;
            this.Title = title;
        }

        public string Title { get; set; }
        public string Extensions { get; set; }
    }
}
