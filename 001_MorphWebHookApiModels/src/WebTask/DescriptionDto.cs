/*
 * Text content tagged with a text type, and a named supplementary link; each class has an empty
 * constructor beside the one that fills it.
 */
namespace Morph.WebHook.ApiModels.WebTask
{
    public class TextDto
    {
        public TextDto()
        {
        }

        /// <summary>
        /// type defaults to PlainText when only content is given.
        /// </summary>
        public TextDto(string content, TextTypeEnum type = TextTypeEnum.PlainText)
        {
            Content = content;
            Type = type;
        }

        public TextTypeEnum Type { get; set; }
        public string Content { get; set; }
    }
    
    public class SupplementaryURL
    {
        public SupplementaryURL()
        {
        }
        
        public SupplementaryURL(string name, string url)
        {
            Name = name;
            Url = url;
        }
        
        public string Name { get; set; }
        public string Url { get; set; }
    }    
}
