namespace Morph.Server.FSLogic.Models.DriveMapping
{
    /// <summary>
    /// A drive of the machine a computing agent runs on. Error holds why the drive could not be
    /// read; a drive that is not ready has no volume label.
    /// </summary>
    public sealed class DriveInfoItem
    {
        public string Name { get; set; }

        public bool IsReady { get; set; }

        public string VolumeLabel { get; set; }

        public string Error { get; set; }
    }
}
