/*
 * File format for invitation data: JSON (0) or XLSX (1).
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum TeamworkCloudInvitationFileFormat
    {
        [Description("JSON")]
        Json = 0,
        [Description("XLSX")]
        Xlsx = 1
    }
}
