/*
 * Where a file manager section's files come from: a public folder or a remote location.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Boards
{
    public enum FileManagerSectionSource
    {
        [Description("Public folder")]
        PublicFolder = 0,

        [Description("Remote location")]
        RemoteLocation = 1
    }
}
