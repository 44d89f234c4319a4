namespace Morph.CSContracts
{
    ///<summary>
    /// Report Image Render Mode
    ///</summary>
    public enum ReportImageRenderMode
    {
        ///<summary>
        /// Scale
        ///</summary>
        Scale,
        ///<summary>
        /// Clip
        ///</summary>
        Clip
    }
}
