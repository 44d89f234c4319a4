namespace Morph.CSContracts
{
    using System;
    using Morph.CSContracts.Errors;

    /// <summary>
    /// Event argument carrying one warning raised while a run session is queued or run.
    /// </summary>
    public class WarningOccuredEventArgs : EventArgs
    {
        public WarningOccuredEventArgs(Warning warning)
        {
            this.Warning = warning;
        }

        public Warning Warning { get; }
    }
}
