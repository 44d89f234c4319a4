/*
 * Describes an embedded help topic with a version stamp. CreateNew copies Major, Minor and Build
 * from this assembly's version. It sets the revision to the whole days elapsed since
 * ReferenceDate, so descriptors created on later days get higher versions.
 */
namespace Morph.CSContracts.EmbeddedHelp;

public class EmbeddedHelpDescriptor
{
    private System.String _helpTopic;
    private System.Version _version = new System.Version(0, 0, 0, 0);
    private static readonly System.DateTime ReferenceDate = new System.DateTime(2022, 02, 24);

    public EmbeddedHelpDescriptor()
    {
    }

    public System.String HelpTopic
    {
        get => this._helpTopic;
        set => this._helpTopic = value;
    }

    public System.Version Version
    {
        get => this._version;
        set => this._version = value;
    }

    public static EmbeddedHelpDescriptor CreateNew(System.String topic)
    {
        var thisVersion = typeof(EmbeddedHelpDescriptor).Assembly.GetName().Version;
        System.Version version = new(
            thisVersion.Major,
            thisVersion.Minor,
            thisVersion.Build,
            (System.Int32)System.DateTime.UtcNow.Subtract(ReferenceDate).TotalDays
        );

        return new EmbeddedHelpDescriptor
        {
            HelpTopic = topic,
            Version = version,
        };
    }
}
