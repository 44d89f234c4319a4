/*
 * Declares the run vocabulary: copy-or-move and rename-or-clone file choices, the modes a run
 * executes in, three handler delegates receiving RunTransformationEventArgs, and a three-way
 * calculation state.
 */
namespace Morph.CSContracts
{
    public enum FileCopyMoveAction
    {
        Copy = 0,
        Move = 1
    }

    public enum FileRenameCloneAction
    {
        Rename = 0,
        Clone = 1
    }

    public enum RunMode
    {
        Manual = 0,
        Background = 1,
        CommandLine = 2,
        Server = 3
    }

    public delegate void RunTransformationCompletedEventHandler(object sender, RunTransformationEventArgs e);

    public delegate void RunTransformationFailedEventHandler(object sender, RunTransformationEventArgs e);

    public delegate void RunTransformationStartedEventHandler(object sender, RunTransformationEventArgs e);

    public enum TransformationState
    {
        /// <summary>
        /// Zero value, so a default TransformationState means not yet calculated.
        /// </summary>
        NotCalculated = 0,
        CalculatedFailure = 1,
        CalculatedSuccess = 2
    }
}
