/*
 * A name and content pair; the constants are the names for project-file-hash and generated-on
 * entries.
 */
namespace Morph.CSContracts.Documentation;

public class Meta
{
    public Meta(string name, string content)
    {
        Name = name;
        Content = content;
    }

    public string Name { get; set; } = string.Empty;

    public string Content { get; set; } = string.Empty;

    public const string ProjectFileHash = "project-file-hash";
    public const string GeneratedOn = "generated-on";
}
