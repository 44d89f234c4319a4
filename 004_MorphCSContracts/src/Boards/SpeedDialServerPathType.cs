/*
 * Whether a speed dial server path points to a folder or a file; the Description labels use the
 * word Hub.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Boards
{
    public enum SpeedDialServerPathType
    {
        [Description("Hub folder")]
        ServerFolder = 0,

        [Description("Hub file")]
        ServerFile = 1
    }
}
