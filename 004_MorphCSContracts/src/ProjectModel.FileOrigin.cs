namespace Morph.CSContracts
{
    public partial class Project
    {
        /// <summary>
        /// The server copy the project was opened from or last saved to (FileOrigin.Linked), or None. It is saved in the
        /// project file (FileOrigin.Name attribute); the desktop's save to a server space reads it to tell whether the
        /// file it replaces is the copy this project came from, and sets it to the uploaded copy.
        /// </summary>
        public FileOrigins.FileOrigin FileOrigin { get; set; } = new FileOrigins.FileOrigin.None();
    }
}
