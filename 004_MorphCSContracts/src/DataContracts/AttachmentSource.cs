namespace Morph.CSContracts.DataContracts
{
    /// <summary>
    /// The attachments one fetched e-mail message left in a download folder: the folder's name (the
    /// per-message subfolder name when they are copied into separate folders), the folder, and the
    /// files in it, in the order they were stored.
    /// </summary>
    public sealed class AttachmentSource
    {
        public AttachmentSource(string name, string folder, string[] files)
        {
            Name = name;
            Folder = folder;
            Files = files;
        }

        public string Name { get; }

        public string Folder { get; }

        public string[] Files { get; }
    }
}
