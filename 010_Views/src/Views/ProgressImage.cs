namespace Views
{
    /// <summary>
    /// The busy indicator that the pages place while they load or compute (the action icon, the OData and Dataverse
    /// import pages, the text find window, the query grid and the custom SQL panel): an animated image (its frames
    /// shown in turn while it runs, as the work area's own run indicator is). The query grid starts and stops it by
    /// StartAnimation and StopAnimation, the custom SQL panel by Run and Stop; the other pages only show and hide it.
    /// </summary>
    internal sealed class ProgressImage : AnimatedImage
    {
        /// <summary>StartAnimation under the name the custom SQL panel calls when a query starts.</summary>
        public void Run() => StartAnimation();

        /// <summary>StopAnimation under the name the custom SQL panel calls when a query ends.</summary>
        public void Stop() => StopAnimation();
    }
}
