using System;

namespace Morph.Server.Dto.V1.Admin.MappedDrives
{
    /// <summary>The mapped drive to remove: its mapping id and drive letter.</summary>
    public class UnmapDriveRequestDto
    {
        public Guid Guid { get; set; }
        public string Drive { get; set; }
    }

    /// <summary>The removed drive mapping to restore: its mapping id and drive letter.</summary>
    public class UndoDriveRemovalRequestDto
    {
        public Guid Guid { get; set; }
        public string Drive { get; set; }
    }
}
