namespace Morph
{
    /// <summary>
    /// Lets controls lock the main window around privileged operations without referencing the
    /// concrete window type.
    /// </summary>
    internal interface IAppMainWindow
    {
        /// <summary>
        /// Blocks UI input. It's needed to prevent user interactions while a priviledge method are used
        /// But it doesn't prevent UI refreshing (as needed).
        /// </summary>
        void BlockInput();


        /// <summary>
        /// Unblocks UI input.
        /// </summary>
        void UnblockInput();
    }
}
