using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Export file type for rendered report
    ///</summary>
    public enum PowerBiRenderedExportFileType
    {
        ///<summary>
        /// PDF
        ///</summary>
        [Description("PDF")]
        Pdf,

        ///<summary>
        /// PPTX
        ///</summary>
        [Description("PPTX")]
        Pptx,

        ///<summary>
        /// PNG
        ///</summary>
        [Description("PNG")]
        Png
    }
}
