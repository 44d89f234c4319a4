using System.IO;

namespace Morph.Engine.Email
{
    /// <summary>The names under which the SMTP sender reads an attachment: its stream and file name.</summary>
    public partial class EmailAttachment
    {
        internal Stream stream => ContentStream;
        internal string name => FileName;
    }
}
